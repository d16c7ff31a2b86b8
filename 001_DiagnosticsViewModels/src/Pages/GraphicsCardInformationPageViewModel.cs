/*
 * A page view model for one graphics card. At construction it copies the card's diagnostics into
 * fields and builds one child view model per output. The public overload of OnDiagnosticsUpdated
 * looks up the same card by chassis and slot in a new snapshot and refreshes driver status and
 * sensor readings through setters that also notify the flags derived from them. It then passes the
 * snapshot on to every output. Navigation exposes the parent page, and only the active outputs
 * appear as children. SetupValidationRulesOverride registers the outputs, device fields and sensor
 * fields into named validation groups.
 */
namespace Diagnostics.ViewModels.Pages {
    using Diagnostics.Inspectors.GraphicsCards;
    using Diagnostics.Model;
    using Diagnostics.Model.CableTest;
    using Diagnostics.Model.Edid;
    using static Diagnostics.Model.SystemDiagnostics;
    using Diagnostics.Sdk;
    using Diagnostics.Sdk.Alarms;
    using Diagnostics.Sdk.Logging;
    using Diagnostics.Sdk.Validation;
    using Diagnostics.Services;
    using Diagnostics.Shared.Model.HardwareInformation;
    using Diagnostics.Shared.Navigation;
    using Diagnostics.Shared.Services;
    using Diagnostics.Shared.Validation;
    using Diagnostics.Shared.Validation.Rules;
    using Diagnostics.ViewModels;
    using Diagnostics.ViewModels.Utilities;
    using Diagnostics.ViewModels.Validation;
    using SDK.HWMonitorManaged;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Page view model which displays the information of a single graphics card.
    /// </summary>
    public sealed class GraphicsCardInformationPageViewModel : CardDiagnosticsPageViewModel {
        /// <summary>
        /// The device code of a card which is integrated within the chassis
        /// </summary>
        private const int INTEGRATED_DEVICE_CODE = 400;

        /// <summary>
        /// Used only to build AlarmSource. Finding this card in later snapshots uses the inherited
        /// ChassisIndex and SlotIndex instead.
        /// </summary>
        private readonly int _cardIndex;
        private readonly GraphicsCardPageViewModel _parentPage;
        /// <summary>
        /// These fields are seeded by the constructor. Afterwards they change only through the
        /// property setters, so bindings get notified.
        /// </summary>
        private int? _rawDriverStatus;
        private bool _isSlaveDevice;
        private string _serial;
        private float? _temperature;
        private float? _fanSpeed;
        private float? _coreVoltage;
        private string _biosVersion;

        /// <summary>
        /// Throws ArgumentNullException for any null reference argument. cardIndex is a value type
        /// and is stored without checks.
        /// </summary>
        public GraphicsCardInformationPageViewModel( IDiagnosticsService diagnosticsService, IApplicationService applicationService,
                                                     SystemDiagnosticsViewModel systemDiagnosticsViewModel, int cardIndex, GraphicsCardPageViewModel parentPage,
                                                     GraphicsCardDiagnostics graphicsCardDiagnostics )
            : base( graphicsCardDiagnostics ) {
            if ( diagnosticsService == null ) {
                throw new ArgumentNullException( nameof( diagnosticsService ) );
            }

            if ( applicationService == null ) {
                throw new ArgumentNullException( nameof( applicationService ) );
            }

            if ( systemDiagnosticsViewModel == null ) {
                throw new ArgumentNullException( nameof( systemDiagnosticsViewModel ) );
            }

            if ( parentPage == null ) {
                throw new ArgumentNullException( nameof( parentPage ) );
            }

            if ( graphicsCardDiagnostics == null ) {
                throw new ArgumentNullException( nameof( graphicsCardDiagnostics ) );
            }

            _cardIndex = cardIndex;
            _parentPage = parentPage;

            Information = graphicsCardDiagnostics.Information;

            // Each output view model gets this page as its parent. ToList materializes the outputs
            // once, so AllOutputs keeps the same instances for the page's lifetime, and updates
            // reach those same objects.
            AllOutputs = graphicsCardDiagnostics.Outputs.Select( diags => {
                return new GraphicsCardOutputInformationPageViewModel( diagnosticsService, applicationService,
                                                                       systemDiagnosticsViewModel, this, diags );
            } ).ToList();

            DeviceCode = graphicsCardDiagnostics.DeviceCode;
            _serial = graphicsCardDiagnostics.Serial;

            // Try to extract a clean version number from the card's BIOS string
            if ( !String.IsNullOrEmpty( graphicsCardDiagnostics.BiosVersion ) ) {
                // The first match is taken. It needs digits with at least one dot group, so "BIOS
                // 1.2.3 rev" gives "1.2.3". A string like "v7" does not match and leaves
                // _biosVersion null, which makes IsBiosVersionValid false.
                Regex versionRegex = new Regex( @"\d+(\.\d+)+" );
                var versionMatch = versionRegex.Match( graphicsCardDiagnostics.BiosVersion );
                if ( versionMatch.Success ) {
                    _biosVersion = versionMatch.Value;
                }
            }

            _rawDriverStatus = graphicsCardDiagnostics.DriverStatusCode;
            _isSlaveDevice = graphicsCardDiagnostics.IsDriverInSlaveMode;
            _temperature = graphicsCardDiagnostics.Temperature;
            // The reading is scaled by 1000, and a null reading stays null through lifted
            // multiplication; for example, 0.75 becomes 750. The update method applies the same
            // scaling, so both paths must change together.
            _fanSpeed = graphicsCardDiagnostics.FanSpeed * 1000;
            _coreVoltage = graphicsCardDiagnostics.CoreVoltage;
        }

        public DisplayCardInformationModel Information { get; }

        public override bool IsKnownCard => true;

        /// <summary>
        /// A new AlarmSource is built on each access, nesting this card's index under its chassis.
        /// </summary>
        public override AlarmSource AlarmSource => new AlarmSource( AlarmSourceType.Card, _cardIndex, new AlarmSource( AlarmSourceType.Chassis, ChassisIndex ) );
        public override bool HasValidInformation => true;

        public override INavigatableViewModel Parent => _parentPage;
        /// <summary>
        /// ActiveOutputs is recomputed on every access, so outputs that go inactive drop out of
        /// navigation.
        /// </summary>
        public override IReadOnlyList<INavigatableViewModel> Children => ActiveOutputs;
        public override string NavigationName => CardName;
        public override string NavigationSubheading {
            get {
                // If our card is integrated within the chassis, we don't show a slot number
                if ( Information?.DeviceCode == INTEGRATED_DEVICE_CODE ) {
                    return AllOutputs.Count == 0 ? $"(Chassis {ChassisDisplayIndex})" : $"(Chassis {ChassisDisplayIndex}, {AllOutputs.Count} Outputs, {AllOutputs.Count( o => o.IsActive )} Active)";
                }

                return AllOutputs.Count == 0 ? $"(Chassis {ChassisDisplayIndex}, Slot {SlotDisplayIndex})" : $"(Chassis {ChassisDisplayIndex}, Slot {SlotDisplayIndex}, {AllOutputs.Count} Outputs, {AllOutputs.Count( o => o.IsActive )} Active)";
            }
        }

        public string PageTitle {
            get {
                // Same integrated-card rule as NavigationSubheading: no slot number for integrated
                // cards.
                if ( Information?.DeviceCode == INTEGRATED_DEVICE_CODE ) {
                    return $"{CardName} (Chassis {ChassisDisplayIndex})";
                }

                return $"{CardName} (Chassis {ChassisDisplayIndex}, Slot {SlotDisplayIndex})";
            }
        }

        public List<GraphicsCardOutputInformationPageViewModel> AllOutputs { get; }
        /// <summary>
        /// Returns a new filtered list on each call, so callers cannot change AllOutputs through
        /// it.
        /// </summary>
        public List<GraphicsCardOutputInformationPageViewModel> ActiveOutputs => AllOutputs.Where( output => output.IsActive ).ToList();

        public string DeviceCode { get; }
        public int? RawDriverStatus {
            get {
                return _rawDriverStatus;
            }

            set {
                // ChangeAndNotify reports whether the value changed. DriverStatus is derived from
                // this value, so it has to be notified explicitly.
                if ( ChangeAndNotify( ref _rawDriverStatus, value, nameof( RawDriverStatus ) ) ) {
                    OnNamedPropertyChanged( nameof( DriverStatus ) );
                }
            }
        }

        public bool IsSlaveDevice {
            get {
                return _isSlaveDevice;
            }

            set {
                // DriverStatus also depends on slave mode, so it is notified here too.
                if ( ChangeAndNotify( ref _isSlaveDevice, value, nameof( IsSlaveDevice ) ) ) {
                    OnNamedPropertyChanged( nameof( DriverStatus ) );
                }
            }
        }

        /// <summary>
        /// Computed on each read from both RawDriverStatus and IsSlaveDevice.
        /// </summary>
        public string DriverStatus => LanguageHelpers.DriverStatusToHumanString( RawDriverStatus, IsSlaveDevice );

        public bool IsSerialValid => !String.IsNullOrEmpty( Serial );
        public string Serial {
            get {
                return _serial;
            }

            private set {
                if ( ChangeAndNotify( ref _serial, value, nameof( Serial ) ) ) {
                    OnNamedPropertyChanged( nameof( IsSerialValid ) );
                }
            }
        }

        public bool IsBiosVersionValid => !String.IsNullOrEmpty( BiosVersion );
        public string BiosVersion {
            get {
                return _biosVersion;
            }

            private set {
                if ( ChangeAndNotify( ref _biosVersion, value, nameof( BiosVersion ) ) ) {
                    OnNamedPropertyChanged( nameof( IsBiosVersionValid ) );
                }
            }
        }

        /// <summary>
        /// True when at least one of the three sensors has a reading. Each sensor setter therefore
        /// notifies this flag as well as its own.
        /// </summary>
        public bool IsHardwareValid => Temperature.HasValue || FanSpeed.HasValue || CoreVoltage.HasValue;
        public bool IsTemperatureValid => Temperature.HasValue;
        public float? Temperature {
            get {
                return _temperature;
            }

            private set {
                if ( ChangeAndNotify( ref _temperature, value, nameof( Temperature ) ) ) {
                    OnNamedPropertyChanged( nameof( IsHardwareValid ) );
                    OnNamedPropertyChanged( nameof( IsTemperatureValid ) );
                }
            }
        }

        public bool IsFanSpeedValid => FanSpeed.HasValue;
        public float? FanSpeed {
            get {
                return _fanSpeed;
            }

            private set {
                if ( ChangeAndNotify( ref _fanSpeed, value, nameof( FanSpeed ) ) ) {
                    OnNamedPropertyChanged( nameof( IsHardwareValid ) );
                    OnNamedPropertyChanged( nameof( IsFanSpeedValid ) );
                }
            }
        }

        public bool IsCoreVoltageValid => CoreVoltage.HasValue;
        public float? CoreVoltage {
            get {
                return _coreVoltage;
            }

            private set {
                if ( ChangeAndNotify( ref _coreVoltage, value, nameof( CoreVoltage ) ) ) {
                    OnNamedPropertyChanged( nameof( IsHardwareValid ) );
                    OnNamedPropertyChanged( nameof( IsCoreVoltageValid ) );
                }
            }
        }

        public override void OnDiagnosticsUpdated( SystemDiagnostics newDiagnostics ) {
            // If the card is missing from the new snapshot, its own values stay as they were, but
            // the outputs are still updated.
            var newCard = newDiagnostics.DeviceTree.FindCard<GraphicsCardDiagnostics>( ChassisIndex, SlotIndex );
            if ( newCard != null ) {
                OnDiagnosticsUpdated( newCard );
            }

            // Output view models look up their own data in the full snapshot, so they receive
            // newDiagnostics rather than newCard.
            foreach ( var output in AllOutputs ) {
                output.OnDiagnosticsUpdated( newDiagnostics );
            }
        }

        protected override void SetupValidationRulesOverride() {
            // Setup validation for both our child outputs and ourself
            if ( AllOutputs.Count == 0 ) {
                AddValidatedField( nameof( AllOutputs ) );
            } else {
                for ( int i = 0; i < AllOutputs.Count; i++ ) {
                    AddValidatedChild( nameof( AllOutputs ) + i, AllOutputs[i] );
                    AddToGroup( nameof( AllOutputs ), nameof( AllOutputs ) + i );
                }
            }

            AddValidatedField( nameof( DeviceCode ) );
            AddValidatedField( nameof( Serial ) );
            AddValidatedField( nameof( BiosVersion ) );
            // Valid when the raw code is 0 or the driver is in slave mode. A null code is not 0,
            // so it counts as an error unless the card is in slave mode.
            AddValidatedField( nameof( DriverStatus ),
                               () => ( RawDriverStatus == 0 || IsSlaveDevice ) ? CreateResultForRule( ValidationRule.Valid ) : CreateResultForRule( ValidationRule.ErrorStatusDescription ) );

            // Provide some information about our device
            AddToGroup( "DeviceOverview", nameof( DeviceCode ), nameof( Serial ), nameof( BiosVersion ), nameof( DriverStatus ) );

            // Provide information about our device's sensors, if we are able to read our hardware's information
            AddValidatedHardwareField(
                nameof( Temperature ),
                GpuParameter.Temperature,
                Information,
                () => Temperature );

            AddValidatedHardwareField(
                nameof( FanSpeed ),
                GpuParameter.FanSpeed,
                Information,
                () => FanSpeed );

            AddValidatedHardwareField(
                nameof( CoreVoltage ),
                GpuParameter.CoreVoltage,
                Information,
                () => CoreVoltage );

            // Groups the three sensor fields registered just above.
            AddToGroup( "Hardware", nameof( Temperature ), nameof( FanSpeed ), nameof( CoreVoltage ) );
        }

        /// <summary>
        /// Refreshes only the driver status and sensor readings. DeviceCode, Serial, BiosVersion
        /// and outputs keep their values from construction. Setting RawDriverStatus and then
        /// IsSlaveDevice can raise DriverStatus twice when both change.
        /// </summary>
        private void OnDiagnosticsUpdated( GraphicsCardDiagnostics graphicsCardDiagnostics ) {
            RawDriverStatus = graphicsCardDiagnostics.DriverStatusCode;
            IsSlaveDevice = graphicsCardDiagnostics.IsDriverInSlaveMode;
            Temperature = graphicsCardDiagnostics.Temperature;
            FanSpeed = graphicsCardDiagnostics.FanSpeed * 1000;
            CoreVoltage = graphicsCardDiagnostics.CoreVoltage;
        }
    }
}
