using System.Collections.Generic;
using Diagnostics.Sdk.Alarms;
using Diagnostics.Sdk.Validation;

namespace Diagnostics.Shared.Services
{
    /// <summary>
    /// Turns validation results into alarms.
    /// </summary>
    public interface IAlarmsService
    {
        /// <summary>
        /// Makes an alarm of every failed result below <paramref name="validationResult"/>, and
        /// returns them by source.
        /// </summary>
        IReadOnlyDictionary<AlarmSource, IReadOnlyList<Alarm>> Process(ValidationResult validationResult);
    }
}
