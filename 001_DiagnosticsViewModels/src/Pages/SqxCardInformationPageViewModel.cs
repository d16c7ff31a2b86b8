/*
 * Builds the detail page for one SQX card and a nested view model for each of its network ports.
 * The constructor copies the card's fixed identity fields and first readings. After that, the
 * public OnDiagnosticsUpdated finds the same card by chassis and slot in each new snapshot. It
 * pushes the readings through setters that raise change notifications for the value and for any
 * flag derived from it. Two port entries are built from the first two port diagnostics and are
 * updated in place. Validation setup registers the fields, rules, temperatures and port children;
 * each port's Type rule reads the card's HasIpConfiguration, so a port's result depends on both
 * ports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Diagnostics.Inspectors.DecodeCards;
using Diagnostics.Model;
using Diagnostics.Sdk.Alarms;
using Diagnostics.Sdk.Validation;
using Diagnostics.Shared.Model.HardwareInformation;
using Diagnostics.Shared.Navigation;
using Diagnostics.Shared.Validation;
using Diagnostics.ViewModels.Utilities;
using SDK.HWMonitorManaged;

namespace Diagnostics.ViewModels.Pages
{
    /// <summary>
    /// Represents the page view model that appears when users are viewing detailed Melviria SQX card diagnostics.
    /// </summary>
    public sealed class SqxCardInformationPageViewModel : CardDiagnosticsPageViewModel
    {
        /// <summary>
        /// Position of this card in the parent page's list of SQX cards, used as the card number in
        /// AlarmSource.
        /// </summary>
        private readonly int _cardIndex;
        /// <summary>
        /// Exposed as the navigation Parent of this page.
        /// </summary>
        private readonly SqxCardPageViewModel _parentPage;

        /// <summary>
        /// Backing fields are seeded directly in the constructor, so no notifications fire during
        /// construction; later changes go through the property setters.
        /// </summary>
        private int? _rawDriverStatus;
        /// <summary>
        /// Stored as a fraction: a raw diagnostic load of 75 is held as 0.75.
        /// </summary>
        private float _load;

        /// <summary>
        /// Stays null when the diagnostics report no reading; the matching validity flags treat
        /// null as not valid.
        /// </summary>
        private float? _boardTemperature;
        private float? _cpu1Temperature;
        private float? _cpu2Temperature;
        private float? _cpu3Temperature;
        private float? _cpu4Temperature;

        /// <summary>
        /// Creates an instance of the <see cref="SqxCardInformationPageViewModel"/> class
        /// with the diagnostics from a particular <see cref="SqxCardDiagnostics"/> instance.
        /// </summary>
        /// <param name="cardIndex">
        ///  The index of the card within the system.
        /// </param>
        /// <param name="parentPage">
        ///  The parent page of this page.
        /// </param>
        /// <param name="sqxCardDiagnostics">
        ///  The SQX card diagnostics that this page will represent.
        /// </param>
        public SqxCardInformationPageViewModel(int cardIndex, SqxCardPageViewModel parentPage, SqxCardDiagnostics sqxCardDiagnostics)
            : base(sqxCardDiagnostics)
        {
            if (parentPage == null)
            {
                throw new ArgumentNullException("parentPage");
            }
                        
            if (sqxCardDiagnostics == null)
            {
                throw new ArgumentNullException("sqxCardDiagnostics");
            }

            _cardIndex = cardIndex; 
            _parentPage = parentPage;

            Information = sqxCardDiagnostics.Information;
            // Upper-case hexadecimal without a prefix, so a device code of 255 is shown as "FF".
            DeviceCode = sqxCardDiagnostics.DeviceCode.ToString("X");
            DeviceIdentifier = sqxCardDiagnostics.DeviceIdentifier;
            FirmwareVersion = sqxCardDiagnostics.FirmwareVersion;
            DriverVersion = sqxCardDiagnostics.DriverVersion;

            _rawDriverStatus = sqxCardDiagnostics.DriverStatusCode;
            // Same scaling as the update path, so a raw value of 150 becomes 1.5 and later fails
            // the Load rule.
            _load = sqxCardDiagnostics.Load / 100f;

            _boardTemperature = sqxCardDiagnostics.BoardTemperature;
            _cpu1Temperature = sqxCardDiagnostics.Cpu1Temperature;
            _cpu2Temperature = sqxCardDiagnostics.Cpu2Temperature;
            _cpu3Temperature = sqxCardDiagnostics.Cpu3Temperature;
            _cpu4Temperature = sqxCardDiagnostics.Cpu4Temperature;

            // Indexes 0 and 1 directly, so PortDiagnostics must hold at least two entries or this
            // throws; any further entries are ignored.
            IpConfiguration = new List<SqxCardNetworkInformation>
            {
                new SqxCardNetworkInformation(this, sqxCardDiagnostics.PortDiagnostics[0]),
                new SqxCardNetworkInformation(this, sqxCardDiagnostics.PortDiagnostics[1]),
            };
        }

        /// <summary>
        /// The underlying model containing hardware information about the card.
        /// </summary>
        public SQXCardInformationModel Information { get; }

        public override AlarmSource AlarmSource
        {
            get
            {
                // Nests the card source inside its chassis source, so card 2 in chassis 1 is
                // identified as Sqx 2 within Chassis 1.
                return new AlarmSource(AlarmSourceType.Sqx, _cardIndex, new AlarmSource(AlarmSourceType.Chassis, ChassisIndex));
            }
        }

        /// <summary>
        /// Always true, so the page always counts as having data to show.
        /// </summary>
        public override bool HasValidInformation { get { return true; } }

        public override INavigatableViewModel Parent { get { return _parentPage; } }
      
        public override string NavigationName { get { return CardName; } }

        /// <summary>
        /// Load is a fraction, so the P0 format multiplies by 100 and rounds to a whole percent:
        /// 0.756 is shown as 76 percent, with symbol and spacing set by the current culture.
        /// </summary>
        public override string NavigationSubheading { get { return string.Format("(Chassis {0}, Slot {1}, {2:P0} Load)", ChassisDisplayIndex, SlotDisplayIndex, Load); } }

        public override bool IsKnownCard { get { return true; } }

        public string DeviceCode { get; }

        public string DeviceIdentifier { get; }

        public Version FirmwareVersion { get; }

        public Version DriverVersion { get; }

        public int? RawDriverStatus
        {
            get { return _rawDriverStatus; }
            set
            {
                // The result of ChangeAndNotify gates the extra notification, so the computed
                // DriverStatus text refreshes only when the raw code really changes.
                if (ChangeAndNotify(ref _rawDriverStatus, value))
                {
                    OnNamedPropertyChanged("DriverStatus");
                }
            }
        }

        public string DriverStatus
        {
            // Computed on every read from the raw code; it has no backing field of its own.
            get { return LanguageHelpers.DriverStatusToHumanString(RawDriverStatus, allowLegacyFormat: false); }
        }

        /// <summary>
        /// NavigationSubheading embeds Load, so the subheading is re-announced whenever Load
        /// changes.
        /// </summary>
        public float Load { get { return _load; } private set { if (ChangeAndNotify(ref _load, value)) { OnNamedPropertyChanged("NavigationSubheading"); } } }

        /// <summary>
        /// True if at least one of the five temperature readings passes its own validity check.
        /// </summary>
        public bool IsAnyHardwareValid { get { return IsBoardTemperatureValid || IsCpu1TemperatureValid || IsCpu2TemperatureValid || IsCpu3TemperatureValid || IsCpu4TemperatureValid; } }

        /// <summary>
        /// A reading counts only if present and further than 0.01 from zero: null or 0.005 is not
        /// valid, while -5 or 40 is.
        /// </summary>
        public bool IsBoardTemperatureValid { get { return BoardTemperature.HasValue &&  Math.Abs(BoardTemperature.Value) > 0.01f; } }

        public float? BoardTemperature
        {
            get
            {
                return _boardTemperature;
            }
            private set
            {
                // Both derived flags depend on this value, so each is re-announced after a real
                // change; the four CPU readings below follow the same pattern.
                if (ChangeAndNotify(ref _boardTemperature, value))
                {
                    OnNamedPropertyChanged("IsBoardTemperatureValid");
                    OnNamedPropertyChanged("IsAnyHardwareValid");
                }
            }
        }

        public bool IsCpu1TemperatureValid { get { return Cpu1Temperature.HasValue && Math.Abs(Cpu1Temperature.Value) > 0.01f;  } }

        public float? Cpu1Temperature
        {
            get
            {
                return _cpu1Temperature;
            }
            private set
            {
                if (ChangeAndNotify(ref _cpu1Temperature, value))
                {
                    OnNamedPropertyChanged("IsCpu1TemperatureValid");
                    OnNamedPropertyChanged("IsAnyHardwareValid");
                }
            }
        }

        public bool IsCpu2TemperatureValid { get { return Cpu2Temperature.HasValue && Math.Abs(Cpu2Temperature.Value) > 0.01f; } }

        public float? Cpu2Temperature
        {
            get
            {
                return _cpu2Temperature;
            }
            private set
            {
                if (ChangeAndNotify(ref _cpu2Temperature, value))
                {
                    OnNamedPropertyChanged("IsCpu2TemperatureValid");
                    OnNamedPropertyChanged("IsAnyHardwareValid");
                }
            }
        }

        public bool IsCpu3TemperatureValid { get { return Cpu3Temperature.HasValue && Math.Abs(Cpu3Temperature.Value) > 0.01f; } }

        public float? Cpu3Temperature
        {
            get
            {
                return _cpu3Temperature;
            }
            private set
            {
                if (ChangeAndNotify(ref _cpu3Temperature, value))
                {
                    OnNamedPropertyChanged("IsCpu3TemperatureValid");
                    OnNamedPropertyChanged("IsAnyHardwareValid");
                }
            }
        }

        public bool IsCpu4TemperatureValid { get { return Cpu4Temperature.HasValue && Math.Abs(Cpu4Temperature.Value) > 0.01f; } }

        public float? Cpu4Temperature
        {
            get { return _cpu4Temperature; }
            private set
            {
                if (ChangeAndNotify(ref _cpu4Temperature, value))
                {
                    OnNamedPropertyChanged("IsCpu4TemperatureValid");
                    OnNamedPropertyChanged("IsAnyHardwareValid");
                }
            }
        }

        public bool HasIpConfiguration
        {
            get { return IpConfiguration.Any(config => config.IsValid && config.Address != null && !Equals(config.Address, System.Net.IPAddress.Any)); }
        }

        /// <summary>
        /// Fixed two-entry list whose entries are updated in place, never replaced.
        /// </summary>
        public List<SqxCardNetworkInformation> IpConfiguration { get; }

        public override void OnDiagnosticsUpdated(SystemDiagnostics newDiagnostics)
        {
            // Locates this card in the new snapshot by chassis and slot, not by _cardIndex.
            var sqxCardDiagnostics = newDiagnostics.DeviceTree.FindCard<SqxCardDiagnostics>(ChassisIndex, SlotIndex);
            // If the card is absent from the snapshot, the previous readings stay unchanged.
            if (sqxCardDiagnostics != null)
            {
                OnDiagnosticsUpdated(sqxCardDiagnostics);
            }
        }

        protected override void SetupValidationRulesOverride()
        {
            AddValidatedField("DeviceCode");
            AddValidatedField("DeviceIdentifier");
            AddValidatedField("FirmwareVersion");
            AddValidatedField("DriverVersion");
            AddValidatedField("DriverStatus", 
                () =>
                {
                    // Passes only for exactly 0; any other code fails, and so does a missing code,
                    // because null != 0 evaluates to true for a nullable int.
                    if (RawDriverStatus != 0)
                    {
                        return CreateResultForRule(ValidationRule.SqxInvalidDriverStatus);
                    }
                    else
                    {
                        return CreateResultForRule(ValidationRule.Pass);
                    }
                });
            AddToGroup("DeviceOverview", new[] { "DeviceCode", "DeviceIdentifier", "FirmwareVersion", "DriverVersion", "DriverStatus" });

            // Compares the fraction, so raw loads from -100 to 100 pass, while 101 (1.01) or more,
            // or below -100, fail as SqxImpossibleLoad.
            AddValidatedField("Load", 
                () =>
                {
                    if (Math.Abs(Load) > 1f)
                    {
                        return CreateResultForRule(ValidationRule.SqxImpossibleLoad);
                    }
                    else
                    {
                        return CreateResultForRule(ValidationRule.Pass);
                    }
                });
            AddToGroup("Utilisation", new[] { "Load" });

            // Each temperature is registered with its SqxParameter and the card Information, and
            // is read through a lambda so later updates are seen.
            AddValidatedHardwareField("BoardTemperature", SqxParameter.Board, Information, () => BoardTemperature);
            AddValidatedHardwareField("Cpu1Temperature", SqxParameter.Cpu1, Information, () => Cpu1Temperature);
            AddValidatedHardwareField("Cpu2Temperature", SqxParameter.Cpu2, Information, () => Cpu2Temperature);
            AddValidatedHardwareField("Cpu3Temperature", SqxParameter.Cpu3, Information, () => Cpu3Temperature);
            AddValidatedHardwareField("Cpu4Temperature", SqxParameter.Cpu4, Information, () => Cpu4Temperature);
            AddToGroup("Hardware", new[] { "BoardTemperature", "Cpu1Temperature", "Cpu2Temperature", "Cpu3Temperature", "Cpu4Temperature" });

            for (int i = 0; i < IpConfiguration.Count; ++i)
            {
                // Child names are built as IpConfiguration0 and IpConfiguration1.
                AddValidatedChild(string.Format("{0}{1}", "IpConfiguration", i), IpConfiguration[i]);
                AddToGroup("IpConfiguration", string.Format("{0}{1}", "IpConfiguration", i));
            }
        }

        /// <summary>
        /// Private overload taking the located card; the public override forwards here once the
        /// card is found.
        /// </summary>
        private void OnDiagnosticsUpdated(SqxCardDiagnostics sqxCardDiagnostics)
        {
            // Apply new status values to the view-model.
            RawDriverStatus = sqxCardDiagnostics.DriverStatusCode;
            Load = sqxCardDiagnostics.Load / 100f;

            BoardTemperature = sqxCardDiagnostics.BoardTemperature;
            Cpu1Temperature = sqxCardDiagnostics.Cpu1Temperature;
            Cpu2Temperature = sqxCardDiagnostics.Cpu2Temperature;
            Cpu3Temperature = sqxCardDiagnostics.Cpu3Temperature;
            Cpu4Temperature = sqxCardDiagnostics.Cpu4Temperature;

            // Save old IP configuration state.
            var oldHasIpConfiguration = HasIpConfiguration;

            // HasIpConfiguration is computed from the ports and has no backing field, so its value
            // must be read before these calls and compared afterwards; otherwise no change
            // notification could be raised for it.
            IpConfiguration[0].OnDiagnosticsUpdated(sqxCardDiagnostics.PortDiagnostics[0]);
            IpConfiguration[1].OnDiagnosticsUpdated(sqxCardDiagnostics.PortDiagnostics[1]);

            // Fires only when the card switches between having and lacking a usable address, for
            // example when the only usable port changes to 0.0.0.0.
            if (oldHasIpConfiguration != HasIpConfiguration)
            {
                OnNamedPropertyChanged("HasIpConfiguration");
            }
        }

        /// <summary>
        /// Describes a particular network configuration for one of the ports on the SQX card.
        /// </summary>
        public sealed class SqxCardNetworkInformation : ValidatableViewModel
        {
            /// <summary>
            /// Read by the Type rule to judge this port against the whole card.
            /// </summary>
            private readonly SqxCardInformationPageViewModel _parent;
            private bool _isValid;
            private string _type;
            private System.Net.IPAddress _address;
            private System.Net.IPAddress _netmask;
            private System.Net.IPAddress _gateway;
            private System.Net.IPAddress _primaryDns;
            private System.Net.IPAddress _alternateDns;
            private System.Net.NetworkInformation.PhysicalAddress _physicalAddress;

            /// <summary>
            /// Creates an instance of the <see cref="SqxCardNetworkInformation"/> class using 
            /// diagnostics from the <see cref="SqxNetworkPortDiagnostics"/> class.
            /// </summary>
            /// <param name="parent">
            ///  The parent SQX card.
            /// </param>
            /// <param name="portDiagnostics">
            ///  The diagnostics for a port from a SQX card diagnostics instance.
            /// </param>
            public SqxCardNetworkInformation(SqxCardInformationPageViewModel parent, SqxNetworkPortDiagnostics portDiagnostics)
            {
                // Set before the validity check, so the Type rule can reach the card even for an
                // invalid port.
                _parent = parent;

                // Minor hack to prevent 'empty' network information from showing up (i.e. an IP type, but 0.0.0.0 as the address).
                if (!DetermineIfValid(portDiagnostics))
                {
                    _isValid = false;
                    return;
                }

                _isValid = true;
                _type = portDiagnostics.Type;
                _address = portDiagnostics.Address;
                _netmask = portDiagnostics.Netmask;
                _gateway = portDiagnostics.Gateway;
                _primaryDns = portDiagnostics.PrimaryDns;
                _alternateDns = portDiagnostics.AlternateDns;
                _physicalAddress = portDiagnostics.PhysicalAddress.ToPhysicalAddress();
            }

            /// <summary>
            /// Changes only through OnDiagnosticsUpdated after construction.
            /// </summary>
            public bool IsValid { get { return _isValid; } private set { ChangeAndNotify(ref _isValid, value); } }

            public string Type { get { return _type; } private set { ChangeAndNotify(ref _type, value); } }

            public System.Net.IPAddress Address { get { return _address; } private set { ChangeAndNotify(ref _address, value); } }

            public System.Net.IPAddress Netmask { get { return _netmask; } private set { ChangeAndNotify(ref _netmask, value); } }

            public System.Net.IPAddress Gateway { get { return _gateway; } private set { ChangeAndNotify(ref _gateway, value); } }

            public System.Net.IPAddress PrimaryDns { get { return _primaryDns; } private set { ChangeAndNotify(ref _primaryDns, value); } }

            public System.Net.IPAddress AlternateDns { get { return _alternateDns; } private set { ChangeAndNotify(ref _alternateDns, value); } }

            public System.Net.NetworkInformation.PhysicalAddress PhysicalAddress { get { return _physicalAddress; } private set { ChangeAndNotify(ref _physicalAddress, value); } }

            private static bool DetermineIfValid(SqxNetworkPortDiagnostics portDiagnostics)
            {
                if (portDiagnostics?.Type == null || Equals(portDiagnostics.Address, System.Net.IPAddress.Any))
                {
                    return false;
                }

                return true;
            }

            public void OnDiagnosticsUpdated(SqxNetworkPortDiagnostics portDiagnostics)
            {
                if (!DetermineIfValid(portDiagnostics))
                {
                    // Resetting through the setters raises a notification for each field that
                    // actually changes, so the view clears the port's details.
                    IsValid = false;
                    Type = "";
                    Address = System.Net.IPAddress.Any;
                    Netmask = System.Net.IPAddress.Any;
                    Gateway = System.Net.IPAddress.Any;
                    PrimaryDns = System.Net.IPAddress.Any;
                    AlternateDns = System.Net.IPAddress.Any;
                    PhysicalAddress = System.Net.NetworkInformation.PhysicalAddress.None;
                    return;
                }

                IsValid = true;
                Type = portDiagnostics.Type;
                Address = portDiagnostics.Address;
                Netmask = portDiagnostics.Netmask;
                Gateway = portDiagnostics.Gateway;
                PrimaryDns = portDiagnostics.PrimaryDns;
                AlternateDns = portDiagnostics.AlternateDns;
                PhysicalAddress = portDiagnostics.PhysicalAddress.ToPhysicalAddress();
            }

            protected override void SetupValidationRulesOverride()
            {
                AddValidatedField("Type",
                                  () =>
                                  {
                                      // If the card has a usable address, this port passes even
                                      // when it is itself invalid. If this port is valid but the
                                      // card has no usable address (for example, a null Address),
                                      // it yields NoIpConfigurationOnCard. If neither holds, it
                                      // yields InvalidIp.
                                      if (IsValid || _parent.HasIpConfiguration)
                                      {
                                          if (!_parent.HasIpConfiguration)
                                          {
                                              return CreateResultForRule(ValidationRule.NoIpConfigurationOnCard);
                                          }

                                          return CreateResultForRule(ValidationRule.Pass);
                                      }

                                      return CreateResultForRule(ValidationRule.InvalidIp);
                                  });

                // The remaining port fields are registered without a rule of their own.
                AddValidatedField("Address");
                AddValidatedField("Netmask");
                AddValidatedField("Gateway");
                AddValidatedField("PrimaryDns");
                AddValidatedField("AlternateDns");
                AddValidatedField("PhysicalAddress");
            }
        }
    }
}
