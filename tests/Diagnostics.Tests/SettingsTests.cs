using System;
using System.IO;
using System.Linq;
using Diagnostics.Sdk.Validation;
using Diagnostics.Services.Implementations;
using Diagnostics.Shared.Validation.Rules;
using Xunit;

namespace Diagnostics.Tests
{
    public sealed class SettingsTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "DiagnosticsTests_" + Guid.NewGuid().ToString("N"));

        public SettingsTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string SettingsFile => Path.Combine(_folder, "SettingsDatabase.xml");

        [Fact]
        public void SavedRulesAreReloadedAtTheNextStart()
        {
            var service = new DiskSettingsService(SettingsFile);
            var database = service.GetValidationRuleBase().CreateDatabase();
            var disabled = database.Rules.Single(template => template.Rule == ValidationRule.CaptureTimeOutPresent);
            disabled.IsEnabled = false;
            database.Rules.Single(template => template.Rule == ValidationRule.OemNameMissing).Status = ValidationStatus.Error;
            service.SetValidationRuleBase(new ValidationRuleBase(database));

            var reloaded = new DiskSettingsService(SettingsFile).GetValidationRuleBase();

            Assert.Equal(
                database.Rules.Select(t => Tuple.Create(t.Rule, t.Status, t.Message, t.IsEnabled)),
                reloaded.CreateDatabase().Rules.Select(t => Tuple.Create(t.Rule, t.Status, t.Message, t.IsEnabled)));
            Assert.Equal(ValidationStatus.Okay, reloaded.CreateResult(ValidationRule.CaptureTimeOutPresent).Status);
            Assert.Equal(ValidationStatus.Error, reloaded.CreateResult(ValidationRule.OemNameMissing).Status);
            // Every "no problem" name is the one Okay result.
            Assert.Equal(ValidationStatus.Okay, reloaded.CreateResult(ValidationRule.NoChecksNeeded).Status);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("<ValidationRuleDatabase><Rules><ValidationResultTemplate><Rule>NoSuchRule</Rule>")]
        public void AMissingOrBrokenFileGivesTheDefaultRules(string content)
        {
            if (content != null)
            {
                File.WriteAllText(SettingsFile, content);
            }

            var rules = new DiskSettingsService(SettingsFile).GetValidationRuleBase();

            var defaults = ValidationRuleBase.CreateDefaults();
            Assert.Equal(Enum.GetValues(typeof(ValidationRule)).Cast<ValidationRule>().Distinct(), rules.ValidationResultsMap.Keys);
            Assert.Equal(defaults.ValidationResultsMap.Values.Select(t => t.Status), rules.ValidationResultsMap.Values.Select(t => t.Status));
            Assert.True(rules.ValidationResultsMap.Values.All(t => t.IsEnabled));
        }
    }
}
