using System;
using Diagnostics.Shared.Validation.Rules;

namespace Diagnostics.Shared.Services
{
    /// <summary>
    /// Keeps the application settings.
    /// </summary>
    public interface ISettingsService
    {
        /// <summary>
        /// Gets the time between refreshes of the diagnostics.
        /// </summary>
        TimeSpan GetRefreshDelay();

        void SetRefreshDelay(TimeSpan newRefreshDelay);

        /// <summary>
        /// Gets the validation rules in force.
        /// </summary>
        ValidationRuleBase GetValidationRuleBase();

        /// <summary>
        /// Sets and saves the validation rules.
        /// </summary>
        void SetValidationRuleBase(ValidationRuleBase newRuleBase);
    }
}
