using System.Collections.Generic;
using Diagnostics.Sdk.Alarms;

namespace Diagnostics.Shared.Alarms
{
    /// <summary>
    /// Receives the alarms of each validation pass.
    /// </summary>
    public interface IAlarmSink
    {
        /// <summary>
        /// Takes the alarms that are now active.
        /// </summary>
        void Publish(IReadOnlyList<Alarm> alarms);
    }
}
