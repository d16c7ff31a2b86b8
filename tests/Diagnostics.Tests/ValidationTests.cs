using System;
using System.Linq;
using Diagnostics.Model;
using Diagnostics.Sdk.Alarms;
using Diagnostics.Sdk.Validation;
using Diagnostics.Shared.Alarms;
using Diagnostics.Shared.Validation.Rules;
using Diagnostics.ViewModels.Pages;
using Xunit;

namespace Diagnostics.Tests
{
    public sealed class ValidationTests
    {
        [Fact]
        public void AFailedRuleBecomesAnAlarmOfItsPageUntilItIsMendedOrDisabled()
        {
            var page = new SystemPageViewModel(
                new SystemSoftwareDiagnostics.OperatingSystemDiagnostics { Name = "Windows", Version = new Version(10, 0) },
                new SystemHardwareDiagnostics.MachineDiagnostics { ComputerName = "PC", Processors = new string[0] },
                new SystemSoftwareDiagnostics.DriverDiagnostics());
            // As SystemDiagnosticsViewModel sets up its pages.
            page.SetRuleDatabase(ValidationRuleBase.CreateDefaults());
            page.SetupValidationRules(null);
            page.Revalidate();

            var alarm = new AlarmService().Process(page.ValidationResult)[new AlarmSource(AlarmSourceType.OverviewReport, 0)].Single();
            Assert.Equal(ValidationRule.OemNameMissing, alarm.ValidationRule);
            Assert.Equal(ValidationStatus.Warning, alarm.ValidationStatus);

            // A changed property is validated again at once.
            page.Driver.Oem = "OEM";
            Assert.Equal(ValidationStatus.Okay, page.ValidationResult.Status);
            page.Driver.Oem = null;
            Assert.Equal(ValidationStatus.Warning, page.ValidationResult.Status);

            // As the settings pane saves a rule disabled from an alarm.
            var database = ValidationRuleBase.CreateDefaults().CreateDatabase();
            database.Rules.Single(template => template.Rule == ValidationRule.OemNameMissing).IsEnabled = false;
            page.SetRuleDatabase(new ValidationRuleBase(database));
            page.Revalidate();

            Assert.Equal(ValidationStatus.Okay, page.ValidationResult.Status);
            Assert.Empty(new AlarmService().Process(page.ValidationResult));
        }
    }
}
