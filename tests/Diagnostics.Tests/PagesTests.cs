using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Diagnostics.Inspectors.CaptureCards;
using Diagnostics.Inspectors.DecodeCards;
using Diagnostics.Inspectors.Edid;
using Diagnostics.Inspectors.Shared;
using Diagnostics.Model;
using Diagnostics.Sdk.Alarms;
using Diagnostics.Sdk.Validation;
using Diagnostics.Services.Implementations;
using Diagnostics.Shared.Model.HardwareInformation;
using Diagnostics.Shared.Alarms;
using Diagnostics.Shared.Validation;
using Diagnostics.Shared.Validation.Rules;
using Diagnostics.ViewModels.Pages;
using SDK.Shared.Rgb;
using Xunit;

namespace Diagnostics.Tests
{
    /// <summary>
    /// Pages built from a model as SystemDiagnosticsViewModel builds them. The chassis, graphics
    /// and main window view models hold WPF-typed fields and do not load under Mono; the limits
    /// of the chassis readings are checked by the engine that the SQX card's temperatures take.
    /// </summary>
    public sealed class PagesTests
    {
        private readonly SystemDiagnostics _diagnostics = new SystemDiagnostics { DeviceTree = new SystemDeviceTreeDiagnostics() };
        private readonly ChassisDiagnostics _chassis = new ChassisDiagnostics { Index = 1, Name = "Chassis 2" };

        [Fact]
        public void CaptureInputRaisesItsSignalRulesAndTheMissingEdidOnceItsEdidGoes()
        {
            var input = new InputDiagnostics
            {
                SignalType = SignalType.NONE,
                ShouldHaveEdid = true,
                Edid = new DisplayEdid { SupportedModes = new List<DisplayMode>() },
                IsHdcpSupported = true,
                IsHdcpEnabled = false,
                IsFirmwareRunning = true,
                FirmwareState = FirmwareStates.Code5,
                CaptureChannels = new List<CaptureChannelDiagnostics> { new CaptureChannelDiagnostics { IsTimedOut = false, IsRunning = true } },
                SignalHistory = new List<CaptureSignalHistory> { new CaptureSignalHistory { SignalType = "No Signal" } }
            };
            AddCard(new CaptureCardDiagnostics { Inputs = { input } });
            var page = Validated(new CaptureCardPageViewModel(_diagnostics.DeviceTree));
            var source = page.AllInputs.Single().AlarmSource;

            Assert.Equal(new[] { ValidationRule.CaptureSignalHistoryReportsNoSignal, ValidationRule.CaptureSignalTypeUnsupported }, Alarms(page, source));

            input.SignalType = SignalType.ANALOG;
            input.Edid = null;
            input.SignalHistory = new List<CaptureSignalHistory> { new CaptureSignalHistory { SignalType = "Analog" } };
            page.OnDiagnosticsUpdated(_diagnostics);
            page.Revalidate();

            Assert.Equal(new[] { ValidationRule.CaptureSignalEdidMissing, ValidationRule.CaptureSignalTypeUnsupported }, Alarms(page, source));
        }

        [Fact]
        public void SqxCardRaisesItsNetworkRulesAndItsTemperatureAboveTheXmlLimitUntilMended()
        {
            var card = new SqxCardDiagnostics { Information = new SQXCardInformationModel { Name = "SQX card" }, BoardTemperature = 90 };
            card.PortDiagnostics[0].Type = "DHCP";
            AddCard(card);
            var page = Validated(new SqxCardPageViewModel(_diagnostics.DeviceTree));
            var source = page.AllSqxCards.Single().AlarmSource;

            // The configured port has no address; the other one is not configured at all. The
            // board is above the 85 degrees the limits XML gives the "SQX card".
            Assert.Equal(new[] { ValidationRule.InvalidIp, ValidationRule.NoIpConfigurationOnCard, ValidationRule.SqxTemperatureRule }, Alarms(page, source));

            card.PortDiagnostics[0].Address = IPAddress.Parse("10.0.0.5");
            card.BoardTemperature = 60;
            page.OnDiagnosticsUpdated(_diagnostics);
            page.Revalidate();

            Assert.Empty(Alarms(page, source));
        }

        [Fact]
        public void EventLogPageTakesNewEntriesNewestFirst()
        {
            var start = new DateTime(2026, 1, 1, 10, 1, 0);
            var page = new EventLogPageViewModel(new Dictionary<string, List<SystemDiagnostics.EventLogEntry>> { { "System", Entries(start, 0) } });

            _diagnostics.EventLogs = new Dictionary<string, List<SystemDiagnostics.EventLogEntry>> { { "System", Entries(start, 2, 1, 0) } };
            page.OnDiagnosticsUpdated(_diagnostics);

            Assert.Equal(Entries(start, 2, 1, 0).Select(entry => entry.DateTime), page.EventLogs["System"].Select(entry => entry.DateTime));
        }

        private static List<SystemDiagnostics.EventLogEntry> Entries(DateTime start, params int[] minutes)
        {
            return minutes.Select(minute => new SystemDiagnostics.EventLogEntry { DateTime = start.AddMinutes(minute) }).ToList();
        }

        private void AddCard(CardDiagnostics card)
        {
            card.CardName = "Card";
            card.Chassis = _chassis;
            card.SlotIndex = 3;
            card.DriverStatusCode = 0;
            _diagnostics.DeviceTree.Cards.Add(card);
        }

        /// <summary>
        /// Sets up and runs the rules as SystemDiagnosticsViewModel does for its pages.
        /// </summary>
        internal static T Validated<T>(T page) where T : ValidatableViewModel
        {
            page.SetRuleDatabase(ValidationRuleBase.CreateDefaults());
            page.SetupValidationRules(EmbeddedXmlHardwareInformationService.Create());
            page.Revalidate();
            return page;
        }

        internal static ValidationRule[] Alarms(ValidatableViewModel page, AlarmSource source)
        {
            IReadOnlyList<Alarm> alarms;
            return new AlarmService().Process(page.ValidationResult).TryGetValue(source, out alarms)
                ? alarms.Select(alarm => alarm.ValidationRule).OrderBy(rule => rule.ToString()).ToArray()
                : new ValidationRule[0];
        }
    }
}
