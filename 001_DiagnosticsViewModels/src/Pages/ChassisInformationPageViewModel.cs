/*
 * Builds the page for one chassis: its fan speeds, temperatures, power supply readings, and the
 * cards fitted in it. The constructor seeds the readings from one ChassisDiagnostics snapshot.
 * Later, the public OnDiagnosticsUpdated finds the chassis with the same Index in each new system
 * snapshot and pushes its values through private setters. Those setters raise notifications for
 * the dependent validity flags. Power supply readings of zero are stored as null, so they count as
 * absent. The card list is rebuilt on each read from the shared system view model, filtered to
 * this chassis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Diagnostics.Model;
using Diagnostics.Shared.Model;
using Diagnostics.Shared.Model.HardwareInformation;
using Diagnostics.Shared.Validation;
using Diagnostics.Sdk.Alarms;
using SDK.HWMonitorManaged;

namespace Diagnostics.ViewModels.Pages
{
    public sealed class ChassisInformationPageViewModel : DiagnosticsPageViewModel
    {
        /// <summary>
        /// Used only when the validation rules are set up. Unlike the other two references, the
        /// constructor does not null-check it.
        /// </summary>
        private readonly MotherboardInformation _motherboardInformation;
        /// <summary>
        /// Shared source of the graphics, capture and sqx card lists that AllCards filters by
        /// chassis.
        /// </summary>
        private readonly SystemDiagnosticsViewModel _systemDiagnosticsViewModel;
        /// <summary>
        /// Returned as Parent, so navigation leads back to the chassis list page that created this
        /// one.
        /// </summary>
        private readonly ChassisPageViewModel _parentPage;

        /// <summary>
        /// Backing fields for the readings. Null means no reading is available, and every validity
        /// flag below tests for that.
        /// </summary>
        private float? _leftFanSpeed;
        private float? _middleFanSpeed;
        private float? _rightFanSpeed;
        private float? _leftTemperature;
        private float? _middleTemperature;
        private float? _rightTemperature;
        private float? _psuTemperature;
        private float? _psuVoltagePlus12;
        private float? _psuVoltagePlus33;
        private float? _psuVoltage5Vsb;
        private float? _psuVoltagePlus5;
        private float? _psuVoltagePlus18;

        public ChassisInformationPageViewModel(SystemDiagnosticsViewModel systemDiagnosticsViewModel, 
                                               ChassisPageViewModel parentPage, 
                                               MotherboardInformation motherboardInformation, 
                                               ChassisDiagnostics diagnostics)
        {
            if (systemDiagnosticsViewModel == null)
            {
                throw new ArgumentNullException("systemDiagnosticsViewModel");
            }

            if (parentPage == null)
            {
                throw new ArgumentNullException("parentPage");
            }

            if (diagnostics == null)
            {
                throw new ArgumentNullException("diagnostics");
            }
            
            _motherboardInformation = motherboardInformation;
            _systemDiagnosticsViewModel = systemDiagnosticsViewModel;
            _parentPage = parentPage;

            // NavigationName and ChassisName are both taken from diagnostics.Name and never change
            // after construction.
            this.NavigationName = diagnostics.Name;
            this.Information = diagnostics.Information;
            this.ChassisName = diagnostics.Name;
            this.Index = diagnostics.Index;

            _leftFanSpeed = diagnostics.LeftFanSpeed;
            _middleFanSpeed = diagnostics.MiddleFanSpeed;
            _rightFanSpeed = diagnostics.RightFanSpeed;

            _leftTemperature = diagnostics.LeftTemperature;
            _middleTemperature = diagnostics.MiddleTemperature;
            _rightTemperature = diagnostics.RightTemperature;

            // A zero reading is treated as absent. With a PowerSupply Temperature of 0 the result
            // is null; with 41.5 it is 41.5. With no PowerSupply at all, the ?. yields null, null
            // == 0 is false, and the fallback branch also yields null. Fan and chassis temperature
            // values above are copied without this zero check.
            _psuTemperature = (diagnostics.PowerSupply?.Temperature == 0) ? null : diagnostics.PowerSupply?.Temperature;
            _psuVoltagePlus12 = (diagnostics.PowerSupply?.VoltagePlus12 == 0) ? null : diagnostics.PowerSupply?.VoltagePlus12;
            _psuVoltagePlus33 = (diagnostics.PowerSupply?.VoltagePlus3_3 == 0) ? null : diagnostics.PowerSupply?.VoltagePlus3_3;
            _psuVoltage5Vsb = (diagnostics.PowerSupply?.Voltage5VSB == 0) ? null : diagnostics.PowerSupply?.Voltage5VSB;
            _psuVoltagePlus5 = (diagnostics.PowerSupply?.VoltagePlus5 == 0) ? null : diagnostics.PowerSupply?.VoltagePlus5;
            _psuVoltagePlus18 = (diagnostics.PowerSupply?.VoltagePlus1_8 == 0) ? null : diagnostics.PowerSupply?.VoltagePlus1_8;
        }

        #region DiagnosticsPageViewModel Implementation

        public override AlarmSource AlarmSource
        {
            // A new AlarmSource is created on each read, tagged with this chassis's Index so
            // alarms can be tied to the right chassis.
            get { return new AlarmSource(AlarmSourceType.ChassisInformation, Index); }
        }

        public override bool HasValidInformation
        {
            get { return true; } // This should be valid all the time if it exists at all.
        }

        public override Shared.Navigation.INavigatableViewModel Parent
        {
            get { return _parentPage; }
        }

        public override string NavigationName { get; }
        public override string NavigationSubheading
        {
            // Produces text such as "(3 Cards)". Each read recomputes CardCount, which in turn
            // rebuilds AllCards.
            get { return string.Format("({0} Cards)", CardCount); }
        }

        #endregion

        #region Public Properties

        public BackplaneInformationModel Information { get; }
        public string ChassisName { get; }
        public int Index { get; }
        public int DisplayedIndex
        {
            // Converts the zero-based Index into a one-based number for display, so Index 0 shows
            // as 1.
            get { return Index + 1; }
        }

        public int CardCount
        {
            get
            {
                // Counts every card except a graphics card whose Information.Name equals this
                // backplane's name. For example, three cards, one of them a graphics card named
                // like the backplane, give 2. When Information is null, the comparison is against
                // null, so a graphics card is left out only if its own name is also null.
                return
                    AllCards.Count(card =>
                        (card as GraphicsCardInformationPageViewModel == null) ||
                        (((GraphicsCardInformationPageViewModel) card).Information.Name != Information?.Name));
            }
        }

        public List<CardDiagnosticsPageViewModel> AllCards
        {
            get
            {
                // The list is built fresh on every read and is never cached. Callers that need it
                // repeatedly should hold on to the result.
                var graphicsCards = _systemDiagnosticsViewModel.GraphicsCards.AllGraphicsCards
                    .Where(gpu => gpu.ChassisIndex == Index)
                    .Cast<CardDiagnosticsPageViewModel>();
                var captureCards = _systemDiagnosticsViewModel.CaptureCards.AllCaptureCards
                    .Where(captureCard => captureCard.ChassisIndex == Index)
                    .Cast<CardDiagnosticsPageViewModel>();
                var sqxCards = _systemDiagnosticsViewModel.SqxCards.AllSqxCards
                    .Where(sqxCard => sqxCard.ChassisIndex == Index)
                    .Cast<CardDiagnosticsPageViewModel>();

                // LINQ OrderBy is a stable sort. Cards sharing a SlotIndex therefore keep the
                // concatenation order: graphics, then capture, then sqx.
                return
                    graphicsCards.Concat(captureCards).Concat(sqxCards)
                        .OrderBy(card => card.SlotIndex)
                        .ToList();
            }
        }

        // A simple flag to indicate if any temperatures are valid or not.
        public bool HasValidTemperatures
        {
            // Because each temperature setter raises HasValidTemperatures whenever its value
            // changes, bindings to this flag stay current.
            get
            {
                return IsLeftTemperatureValid || IsMiddleTemperatureValid || IsRightTemperatureValid;
            }
        }

        public bool IsLeftTemperatureValid
        {
            get { return LeftTemperature.HasValue;}
        }
        public float? LeftTemperature
        {
            get { return _leftTemperature; }
            // ChangeAndNotify's result guards the extra notifications, so the dependent flags are
            // raised only when it reports a change. Zero is stored as a real reading here, unlike
            // the power supply setters.
            private set
            {
                if (ChangeAndNotify(ref _leftTemperature, value, "LeftTemperature"))
                {
                    OnNamedPropertyChanged("IsLeftTemperatureValid");
                    OnNamedPropertyChanged("HasValidTemperatures");
                }
            }
        }

        public bool IsMiddleTemperatureValid
        {
            get { return MiddleTemperature.HasValue; }
        }
        public float? MiddleTemperature
        {
            get { return _middleTemperature; }
            private set
            {
                if (ChangeAndNotify(ref _middleTemperature, value, "MiddleTemperature"))
                {
                    OnNamedPropertyChanged("IsMiddleTemperatureValid");
                    OnNamedPropertyChanged("HasValidTemperatures");
                }
            }
        }

        public bool IsRightTemperatureValid
        {
            get { return RightTemperature.HasValue; }
        }
        public float? RightTemperature
        {
            get { return _rightTemperature; }
            private set
            {
                if (ChangeAndNotify(ref _rightTemperature, value, "RightTemperature"))
                {
                    OnNamedPropertyChanged("IsRightTemperatureValid");
                    OnNamedPropertyChanged("HasValidTemperatures");
                }
            }
        }

        // A simple flag to indicate if any fan speeds are valid or not.
        public bool HasValidFanSpeeds
        {
            // True as soon as any one of the three fan readings is non-null. Each fan setter
            // raises a notification for it.
            get
            {
                return IsLeftFanSpeedValid || IsMiddleFanSpeedValid || IsRightFanSpeedValid;
            }
        }

        public bool IsLeftFanSpeedValid
        {
            get { return LeftFanSpeed.HasValue; }
        }
        public float? LeftFanSpeed
        {
            get { return _leftFanSpeed; }
            private set
            {
                if (ChangeAndNotify(ref _leftFanSpeed, value, "LeftFanSpeed"))
                {
                    OnNamedPropertyChanged("IsLeftFanSpeedValid");
                    OnNamedPropertyChanged("HasValidFanSpeeds");
                }
            }
        }

        public bool IsMiddleFanSpeedValid
        {
            get { return MiddleFanSpeed.HasValue; }
        }
        public float? MiddleFanSpeed
        {
            get { return _middleFanSpeed; }
            private set
            {
                if (ChangeAndNotify(ref _middleFanSpeed, value, "MiddleFanSpeed"))
                {
                    OnNamedPropertyChanged("IsMiddleFanSpeedValid");
                    OnNamedPropertyChanged("HasValidFanSpeeds");
                }
            }
        }
        public bool IsRightFanSpeedValid
        {
            get { return RightFanSpeed.HasValue; }
        }

        public float? RightFanSpeed
        {
            get { return _rightFanSpeed; }
            private set
            {
                if (ChangeAndNotify(ref _rightFanSpeed, value, "RightFanSpeed"))
                {
                    OnNamedPropertyChanged("IsRightFanSpeedValid");
                    OnNamedPropertyChanged("HasValidFanSpeeds");
                }
            }
        }

        // A simple flag to indicate if the power supply temperature is valid or not.
        public bool HasValidPsuInformation
        {
            // Only PsuTemperature decides this flag. The voltages are covered separately by
            // HasValidPsuVoltages.
            get { return PsuTemperature.HasValue; }
        }

        public float? PsuTemperature
        {
            get { return _psuTemperature; }
            // The setter repeats the constructor's rule: an incoming 0 becomes null before
            // comparison. A value of 0 followed by null therefore produces no change notification.
            private set
            {
                float? currentValue = value == 0f ? null : value;
                if (ChangeAndNotify(ref _psuTemperature, currentValue, "PsuTemperature"))
                {
                    OnNamedPropertyChanged("HasValidPsuInformation");
                }
            }
        }
        
        public bool HasValidPsuVoltages
        {
           get
           {
              // All five voltages must be present and non-zero. A single missing rail, say 5VSB,
              // makes the whole flag false even when the other four have readings.
              return PsuVoltagePlus12.HasValue && (PsuVoltagePlus12 != 0) &&
                 PsuVoltagePlus3_3.HasValue && (PsuVoltagePlus3_3 != 0) &&
                 PsuVoltage5VSB.HasValue && (PsuVoltage5VSB != 0) &&
                 PsuVoltagePlus5.HasValue && (PsuVoltagePlus5 != 0) &&
                 PsuVoltagePlus1_8.HasValue && (PsuVoltagePlus1_8 != 0);
           }
        }

        public float? PsuVoltagePlus12
        {
            get { return _psuVoltagePlus12; }
            // Like the other voltage setters, this maps 0 to null and, on a change, raises only
            // HasValidPsuVoltages, since that is the one flag built from the voltages.
            private set
            {
                float? currentValue = value == 0f ? null : value;
                if (ChangeAndNotify(ref _psuVoltagePlus12, currentValue, "PsuVoltagePlus12"))
                {
                    OnNamedPropertyChanged("HasValidPsuVoltages");
                }
            }
        }

        public float? PsuVoltagePlus3_3
        {
            get { return _psuVoltagePlus33; }
            private set
            {
                float? currentValue = value == 0f ? null : value;
                if (ChangeAndNotify(ref _psuVoltagePlus33, currentValue, "PsuVoltagePlus3_3"))
                {
                    OnNamedPropertyChanged("HasValidPsuVoltages");
                }
            }
        }
        
        public float? PsuVoltage5VSB
        {
            get { return _psuVoltage5Vsb; }
            private set
            {
                float? currentValue = value == 0f ? null : value;
                if (ChangeAndNotify(ref _psuVoltage5Vsb, currentValue, "PsuVoltage5VSB"))
                {
                    OnNamedPropertyChanged("HasValidPsuVoltages");
                }
            }
        }

        public float? PsuVoltagePlus5
        {
            get { return _psuVoltagePlus5; }
            private set
            {
                float? currentValue = value == 0f ? null : value;
                if (ChangeAndNotify(ref _psuVoltagePlus5, currentValue, "PsuVoltagePlus5"))
                {
                    OnNamedPropertyChanged("HasValidPsuVoltages");
                }
            }
        }
        
        public float? PsuVoltagePlus1_8
        {
            get { return _psuVoltagePlus18; }
            private set
            {
                float? currentValue = value == 0f ? null : value;
                if (ChangeAndNotify(ref _psuVoltagePlus18, currentValue, "PsuVoltagePlus1_8"))
                {
                    OnNamedPropertyChanged("HasValidPsuVoltages");
                }
            }
        }
        #endregion

        /// <summary>
        /// If the new snapshot has no chassis with this Index, nothing is assigned and the page
        /// keeps its last readings.
        /// </summary>
        public override void OnDiagnosticsUpdated(SystemDiagnostics newDiagnostics)
        {
            var chassisDiagnostics =
                newDiagnostics.DeviceTree.Chassis.FirstOrDefault(chassis => chassis.Index == Index);

            if (chassisDiagnostics != null)
            {
                OnDiagnosticsUpdated(chassisDiagnostics);
            }
        }

        /// <summary>
        /// The names passed to the Add calls must match the property names exactly, since they are
        /// the same strings the setters notify with. Each lambda reads the property when it is
        /// invoked, not the value held at registration.
        /// </summary>
        protected override void SetupValidationRulesOverride()
        {
            AddValidatedField("Information");

            // Chassis readings pass both the backplane Information and the motherboard information
            // along with their hardware parameter.
            AddValidatedHardwareField("LeftTemperature",
                ChassisParameter.TemperatureLeft, Information, _motherboardInformation,
                () => LeftTemperature);
            AddValidatedHardwareField("MiddleTemperature",
                ChassisParameter.TemperatureMiddle, Information, _motherboardInformation,
                () => MiddleTemperature);
            AddValidatedHardwareField("RightTemperature",
                ChassisParameter.TemperatureRight, Information, _motherboardInformation,
                () => RightTemperature);
            AddToGroup("Temperatures", "LeftTemperature", "MiddleTemperature", "RightTemperature");

            AddValidatedHardwareField("LeftFanSpeed",
                ChassisParameter.FanSpeedLeft, Information, _motherboardInformation,
                () => LeftFanSpeed);
            AddValidatedHardwareField("MiddleFanSpeed",
                ChassisParameter.FanSpeedMiddle, Information, _motherboardInformation,
                () => MiddleFanSpeed);
            AddValidatedHardwareField("RightFanSpeed",
                ChassisParameter.FanSpeedRight, Information, _motherboardInformation,
                () => RightFanSpeed);
            AddToGroup("FanSpeeds", "LeftFanSpeed", "MiddleFanSpeed", "RightFanSpeed");

            // Power supply readings are registered with only the motherboard information, not the
            // backplane Information.
            AddValidatedHardwareField("PsuTemperature",
                ChassisPsuParameter.Temperature, _motherboardInformation,
                () => PsuTemperature);
            AddValidatedHardwareField("PsuVoltagePlus12",
                ChassisPsuParameter.VoltagePlus12, _motherboardInformation,
                () => PsuVoltagePlus12);
            AddValidatedHardwareField("PsuVoltagePlus3_3",
                ChassisPsuParameter.VoltagePlus3_3, _motherboardInformation,
                () => PsuVoltagePlus3_3);
            AddValidatedHardwareField("PsuVoltage5VSB",
                ChassisPsuParameter.Voltage5VSB, _motherboardInformation,
                () => PsuVoltage5VSB);
            AddValidatedHardwareField("PsuVoltagePlus5",
                ChassisPsuParameter.VoltagePlus5, _motherboardInformation,
                () => PsuVoltagePlus5);
            AddValidatedHardwareField("PsuVoltagePlus1_8",
                ChassisPsuParameter.VoltagePlus1_8, _motherboardInformation,
                () => PsuVoltagePlus1_8);
            AddToGroup("PowerSupply", "PsuTemperature", "PsuVoltagePlus12", "PsuVoltagePlus3_3", "PsuVoltage5VSB",
                "PsuVoltagePlus5", "PsuVoltagePlus1_8");
        }

        /// <summary>
        /// Every value goes through its property setter rather than its field, so change
        /// notifications and the zero-to-null rule for power supply readings apply. A missing
        /// PowerSupply sets all six power supply properties to null.
        /// </summary>
        private void OnDiagnosticsUpdated(ChassisDiagnostics chassisDiagnostics)
        {
            LeftFanSpeed = chassisDiagnostics.LeftFanSpeed;
            MiddleFanSpeed = chassisDiagnostics.MiddleFanSpeed;
            RightFanSpeed = chassisDiagnostics.RightFanSpeed;

            LeftTemperature = chassisDiagnostics.LeftTemperature;
            MiddleTemperature = chassisDiagnostics.MiddleTemperature;
            RightTemperature = chassisDiagnostics.RightTemperature;

            PsuTemperature = chassisDiagnostics.PowerSupply?.Temperature;
            PsuVoltagePlus12 = chassisDiagnostics.PowerSupply?.VoltagePlus12;
            PsuVoltagePlus3_3 = chassisDiagnostics.PowerSupply?.VoltagePlus3_3;
            PsuVoltage5VSB = chassisDiagnostics.PowerSupply?.Voltage5VSB;
            PsuVoltagePlus5 = chassisDiagnostics.PowerSupply?.VoltagePlus5;
            PsuVoltagePlus1_8 = chassisDiagnostics.PowerSupply?.VoltagePlus1_8;
        }
    }
}
