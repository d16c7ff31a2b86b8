/*
 * Presents driver identification, an OEM name and four version numbers, for binding and
 * validation. It takes the values from a DriverDiagnostics at construction and again on each
 * OnDiagnosticsUpdated call. Alarm attribution is forwarded to the parent source passed in.
 * Validation gives only the OEM name a custom rule; the four versions are registered without one.
 */
using System;
using static Diagnostics.Model.SystemSoftwareDiagnostics;
using Diagnostics.Sdk.Validation;
using Diagnostics.Shared.Alarms;
using Diagnostics.Shared.Validation;

namespace Diagnostics.ViewModels.Components
{
    public sealed class DriverDiagnosticsViewModel
        : ValidatableViewModel, IAlarmSource
    {
        /// <summary>
        /// Optional, since the constructor does not reject null. AlarmSource then yields null
        /// instead of throwing.
        /// </summary>
        private readonly IAlarmSource __parentAlarmSource;
        private string __oem;
        private Version __diVersion;
        private Version __ddVersion;
        private Version __visVersion;
        private Version __sqxVersion;

        public DriverDiagnosticsViewModel(IAlarmSource parentAlarmSource, DriverDiagnostics driverDiagnostics)
        {
            if (driverDiagnostics == null)
                throw new ArgumentNullException(nameof(driverDiagnostics));

            // Fields are assigned directly, so no setter and no ChangeAndNotify call runs during
            // construction.
            __parentAlarmSource = parentAlarmSource;
            __oem = driverDiagnostics.Oem;
            __diVersion = driverDiagnostics.DriverInstallVersion;
            __ddVersion = driverDiagnostics.DisplayDriverVersion;
            __visVersion = driverDiagnostics.VisionVersion;
            __sqxVersion = driverDiagnostics.SqxVersion;
        }

        #region IAlarmSource

        public Sdk.Alarms.AlarmSource AlarmSource
            => __parentAlarmSource?.AlarmSource;

        #endregion

        public string Oem
        {
            get { return __oem; }
            set { ChangeAndNotify(ref __oem, value); }
        }

        public Version DriverInstallVersion
        {
            get { return __diVersion; }
            set { ChangeAndNotify(ref __diVersion, value); }
        }

        public Version DisplayDriverVersion
        {
            get { return __ddVersion; }
            set { ChangeAndNotify(ref __ddVersion, value); }
        }

        public Version VisionVersion
        {
            get { return __visVersion; }
            set { ChangeAndNotify(ref __visVersion, value); }
        }

        public Version SqxVersion
        {
            get { return __sqxVersion; }
            set { ChangeAndNotify(ref __sqxVersion, value); }
        }

        /// <summary>
        /// Each value is routed through its public setter, so ChangeAndNotify runs for all five.
        /// </summary>
        public void OnDiagnosticsUpdated(DriverDiagnostics driverDiagnostics)
        {
            Oem = driverDiagnostics.Oem;
            DriverInstallVersion = driverDiagnostics.DriverInstallVersion;
            DisplayDriverVersion = driverDiagnostics.DisplayDriverVersion;
            VisionVersion = driverDiagnostics.VisionVersion;
            SqxVersion = driverDiagnostics.SqxVersion;
        }

        #region Validation Setup

        protected override void SetupValidationRulesOverride()
        {
            // Only null counts as missing. Any non-null OEM string yields ValidationRule.None.
            AddValidatedField(nameof(Oem),
                () => Oem != null 
                    ? CreateResultForRule(ValidationRule.None)
                    : CreateResultForRule(ValidationRule.OemNameMissing));
            AddValidatedField(nameof(DriverInstallVersion));
            AddValidatedField(nameof(DisplayDriverVersion));
            AddValidatedField(nameof(VisionVersion));
            AddValidatedField(nameof(SqxVersion));
        }

        #endregion
    }
}
