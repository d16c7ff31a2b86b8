using System.Collections.Generic;
using Diagnostics.Model;
using Diagnostics.Sdk;
using Diagnostics.Sdk.Alarms;
using Diagnostics.Shared.Validation;

namespace Diagnostics.ViewModels
{
    /// <summary>
    /// Base class for all view models that comprise part of the diagnostics tool.
    /// </summary>
    public abstract class DiagnosticsViewModel : ValidatableViewModel
    {
        #region DiagnosticsUpdated

        /// <summary>
        /// Called when the diagnostics have been updated.
        /// </summary>
        /// <param name="newDiagnostics">The new diagnostics.</param>
        public virtual void OnDiagnosticsUpdated(SystemDiagnostics newDiagnostics)
        {
        }

        #endregion

        #region AlarmsProcessed

        /// <summary>
        /// Called when revalidation and alarm generation have been performed on the view model.
        /// </summary>
        /// <param name="alarms">The alarms that have been generated for each alarm source.</param>
        public virtual void OnAlarmsProcessed(IReadOnlyDictionary<AlarmSource, IReadOnlyList<Alarm>> alarms)
        {
        }

        #endregion
    }
}
