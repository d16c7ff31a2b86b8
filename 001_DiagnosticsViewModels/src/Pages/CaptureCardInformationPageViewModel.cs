using System;
using System.Collections.Generic;
using System.Linq;
using Diagnostics.Model;
using Diagnostics.Sdk.Alarms;
using Diagnostics.Sdk.Validation;
using Diagnostics.Shared.Model.HardwareInformation;
using Diagnostics.Shared.Navigation;
using Diagnostics.ViewModels.Utilities;
using SDK.HWMonitorManaged;

namespace Diagnostics.ViewModels.Pages
{
    /// <summary>
    /// Represents the page view model that appears when users are viewing one capture card and its inputs.
    /// </summary>
    public sealed class CaptureCardInformationPageViewModel : CardDiagnosticsPageViewModel
    {
        /// <summary>
        /// Position of this card in the list built by the parent page, used only for the alarm
        /// source. It is not the slot number.
        /// </summary>
        private readonly int _cardIndex;
        private readonly CaptureCardPageViewModel _parentPage;

        private int? _rawDriverStatus;
        private float? _temperature;

        /// <summary>
        /// Creates an instance of the <see cref="CaptureCardInformationPageViewModel"/> class
        /// with the diagnostics from a particular <see cref="CaptureCardDiagnostics"/> instance.
        /// </summary>
        /// <param name="cardIndex">
        ///  The index of the card within the parent page's list.
        /// </param>
        /// <param name="parentPage">
        ///  The parent page of this page.
        /// </param>
        /// <param name="captureCardDiagnostics">
        ///  The capture card diagnostics that this page will represent.
        /// </param>
        public CaptureCardInformationPageViewModel(int cardIndex, CaptureCardPageViewModel parentPage, CaptureCardDiagnostics captureCardDiagnostics)
            : base(captureCardDiagnostics)
        {
            if (parentPage == null)
            {
                throw new ArgumentNullException("parentPage");
            }

            _cardIndex = cardIndex;
            _parentPage = parentPage;

            Information = captureCardDiagnostics.Information;
            DeviceIdentifier = captureCardDiagnostics.DeviceIdentifier;
            Serial = captureCardDiagnostics.Serial;
            SoftVhdl = captureCardDiagnostics.SoftVhdl;
            HardVhdl = captureCardDiagnostics.HardVhdl;
            FirmwareVersion = captureCardDiagnostics.FirmwareVersion;
            DriverVersion = captureCardDiagnostics.DriverVersion;
            JumperLink = captureCardDiagnostics.JumperLink;

            _rawDriverStatus = captureCardDiagnostics.DriverStatusCode;
            _temperature = captureCardDiagnostics.Temperature;

            // Inputs are built once; updates refresh these pages and never add or remove inputs.
            AllInputs = captureCardDiagnostics.Inputs.OrderBy(input => input.Index)
                                                     .Select(input => new CaptureCardInputInformationPageViewModel(this, input))
                                                     .ToList();
        }

        /// <summary>
        /// The underlying model containing hardware information about the card.
        /// </summary>
        public CaptureCardInformationModel Information { get; }

        public override AlarmSource AlarmSource
        {
            get { return new AlarmSource(AlarmSourceType.CaptureCard, _cardIndex, new AlarmSource(AlarmSourceType.Chassis, ChassisIndex)); }
        }

        public override bool HasValidInformation { get { return true; } }

        public override INavigatableViewModel Parent { get { return _parentPage; } }

        public override IReadOnlyList<INavigatableViewModel> Children { get { return AllInputs; } }

        public override string NavigationName { get { return CardName; } }

        public override string NavigationSubheading { get { return string.Format("(Chassis {0}, Slot {1}, {2} Inputs)", ChassisDisplayIndex, SlotDisplayIndex, AllInputs.Count); } }

        public override bool IsKnownCard { get { return true; } }

        public List<CaptureCardInputInformationPageViewModel> AllInputs { get; }

        public string DeviceIdentifier { get; }

        public string Serial { get; }

        public Version SoftVhdl { get; }

        public Version HardVhdl { get; }

        public Version FirmwareVersion { get; }

        public Version DriverVersion { get; }

        public string JumperLink { get; }

        public int? RawDriverStatus
        {
            get { return _rawDriverStatus; }
            set
            {
                if (ChangeAndNotify(ref _rawDriverStatus, value))
                {
                    OnNamedPropertyChanged("DriverStatus");
                }
            }
        }

        public string DriverStatus
        {
            get { return LanguageHelpers.DriverStatusToHumanString(RawDriverStatus); }
        }

        public bool IsTemperatureValid { get { return Temperature.HasValue; } }

        public float? Temperature
        {
            get { return _temperature; }
            private set
            {
                if (ChangeAndNotify(ref _temperature, value))
                {
                    OnNamedPropertyChanged("IsTemperatureValid");
                }
            }
        }

        public override void OnDiagnosticsUpdated(SystemDiagnostics newDiagnostics)
        {
            // Cards are matched by chassis and slot. If the new snapshot has no such card, the
            // last values stay on screen; the inputs look for their card themselves.
            var captureCardDiagnostics = newDiagnostics.DeviceTree.FindCard<CaptureCardDiagnostics>(ChassisIndex, SlotIndex);
            if (captureCardDiagnostics != null)
            {
                RawDriverStatus = captureCardDiagnostics.DriverStatusCode;
                Temperature = captureCardDiagnostics.Temperature;
            }

            foreach (var input in AllInputs)
            {
                input.OnDiagnosticsUpdated(newDiagnostics);
            }
        }

        protected override void SetupValidationRulesOverride()
        {
            // The inputs are validated as children of the capture cards overview page.
            AddValidatedField("DeviceIdentifier");
            AddValidatedField("Serial");
            AddValidatedField("SoftVhdl");
            AddValidatedField("HardVhdl");
            AddValidatedField("FirmwareVersion");
            AddValidatedField("DriverVersion");
            AddValidatedField("JumperLink");
            AddValidatedField("DriverStatus", () => CreateResultForRule(RawDriverStatus == 0 ? ValidationRule.Pass : ValidationRule.ErrorStatusDescription));
            AddToGroup("DeviceOverview", "DeviceIdentifier", "Serial", "SoftVhdl", "HardVhdl", "FirmwareVersion", "DriverVersion", "JumperLink", "DriverStatus");

            AddValidatedHardwareField("Temperature", VisionParameter.Temperature, Information, () => Temperature);
            AddToGroup("Hardware", "Temperature");
        }
    }
}
