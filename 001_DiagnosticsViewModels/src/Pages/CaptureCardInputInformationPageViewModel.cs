/*
 * Presents the diagnostics of one capture card input and turns them into validation results. The
 * input covers signal, HDCP, firmware, EDID, per-channel and signal-history values. The
 * constructor copies an InputDiagnostics snapshot into fields and builds nested channel and
 * history view models. Later snapshots arrive through the public OnDiagnosticsUpdated, which finds
 * this input in the device tree by the parent page's chassis and slot indices and this input's
 * Index. It then pushes the new values through private setters that call ChangeAndNotify.
 * SetupValidationRulesOverride registers a rule per field, groups them, and registers the EDID and
 * each channel as validated children. Channels read this page's IsHdcpEnabled when they validate,
 * so the two share that state.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Diagnostics.Inspectors.CaptureCards;
using Diagnostics.Inspectors.Shared;
using Diagnostics.Model;
using Diagnostics.Sdk.Alarms;
using Diagnostics.Sdk.Validation;
using Diagnostics.Shared.Alarms;
using Diagnostics.Shared.Navigation;
using Diagnostics.Shared.Validation;
using DisplayInfo.Controls.ViewModels;
using Diagnostics.ViewModels.Components;
using Diagnostics.ViewModels.Utilities;
using SDK.Shared.Rgb;

namespace Diagnostics.ViewModels.Pages
{
    /// <summary>
    /// The <see cref="DiagnosticsPageViewModel"/> used for reporting capture card input diagnostics.
    /// </summary>
    public sealed class CaptureCardInputInformationPageViewModel : DiagnosticsPageViewModel
    {
        /// <summary>
        /// One capture channel of the input. Its alarm source nests under the input page's alarm
        /// source, and its secure-target rule depends on the parent input's IsHdcpEnabled.
        /// </summary>
        public sealed class CaptureCardInputChannelViewModel : ValidatableViewModel, IAlarmSource
        {
            /// <summary>
            /// A null in any of these nullable fields means the value was not reported; the
            /// validation rules below map that case to the "Missing" rules.
            /// </summary>
            private bool? _isTimedOut = null;
            private bool? _isRunning = null;
            private float _frameRate = 0.0f;
            private bool? _isSecureTarget = null;

            public CaptureCardInputChannelViewModel(CaptureCardInputInformationPageViewModel parent, CaptureChannelDiagnostics channelDiagnostics)
            {
                this.Parent = parent;

                this.Index = channelDiagnostics.Index;
                this._isTimedOut = channelDiagnostics.IsTimedOut;
                this._isRunning = channelDiagnostics.IsRunning;
                // A null frame rate is stored as 0.0f, the same value as a reported rate of zero.
                this._frameRate = channelDiagnostics.FrameRate ?? 0.0f;
                this._isSecureTarget = channelDiagnostics.IsSecureTarget;
            }

            public CaptureCardInputInformationPageViewModel Parent { get; }

            public AlarmSource AlarmSource
            {
                get
                {
                    // A new AlarmSource is built on every read, combining the channel source type,
                    // this channel's Index and the parent input's AlarmSource, so the channel is
                    // identified beneath its input.
                    return new AlarmSource(AlarmSourceType.CaptureChannel, this.Index, this.Parent.AlarmSource);
                }
            }

            #region Properties

            public int Index { get; }

            /// <summary>
            /// One-based index for display; for example, Index 0 is shown as 1.
            /// </summary>
            public int DisplayedIndex { get { return this.Index + 1; } }

            public bool? IsTimedOut
            {
                get
                {
                    return this._isTimedOut;
                }
                private set
                {
                    this.ChangeAndNotify(ref this._isTimedOut, value);
                }
            }

            public bool? IsRunning
            {
                get
                {
                    return this._isRunning;
                }
                private set
                {
                    this.ChangeAndNotify(ref this._isRunning, value);
                }
            }

            public float FrameRate
            {
                get
                {
                    return this._frameRate;
                }
                private set
                {
                    this.ChangeAndNotify(ref this._frameRate, value);
                }
            }

            public bool? IsSecureTarget
            {
                get
                {
                    return this._isSecureTarget;
                }
                private set
                {
                    this.ChangeAndNotify(ref this._isSecureTarget, value);
                }
            }

            #endregion

            /// <summary>
            /// Applies a newer snapshot through the private setters, so ChangeAndNotify handles
            /// each property; FrameRate again falls back to 0.0f when unreported.
            /// </summary>
            public void OnDiagnosticsUpdated(CaptureChannelDiagnostics channelDiagnostics)
            {
                this.IsTimedOut = channelDiagnostics.IsTimedOut;
                this.IsRunning = channelDiagnostics.IsRunning;
                this.FrameRate = channelDiagnostics.FrameRate ?? 0.0f;
                this.IsSecureTarget = channelDiagnostics.IsSecureTarget;
            }

            protected override void SetupValidationRulesOverride()
            {
                // Null gives CaptureTimeOutMissing, true gives CaptureTimeOutPresent, and false
                // passes with None.
                this.AddValidatedField("IsTimedOut", () =>
                {
                    if (!this.IsTimedOut.HasValue)
                    {
                        return this.CreateResultForRule(ValidationRule.CaptureTimeOutMissing);
                    }
                    else if (this.IsTimedOut.Value == true)
                    {
                        return this.CreateResultForRule(ValidationRule.CaptureTimeOutPresent);
                    }
                    else
                    {
                        return this.CreateResultForRule(ValidationRule.None);
                    }
                });

                // Only a missing value is flagged; a channel that reports it is not running still
                // passes.
                this.AddValidatedField("IsRunning", () =>
                {
                    if (!this.IsRunning.HasValue)
                    {
                        return this.CreateResultForRule(ValidationRule.CaptureIsRunningMissing);
                    }
                    else
                    {
                        return this.CreateResultForRule(ValidationRule.None);
                    }
                });

                // CaptureNotSecure is reported only when the channel runs, reports a non-secure
                // target, and the parent input reports HDCP enabled as true. For example,
                // IsRunning true, IsSecureTarget false and IsHdcpEnabled null give None, and an
                // unreported IsSecureTarget also gives None.
                this.AddValidatedField("IsSecureTarget", () =>
                {
                    if (!this.IsRunning.HasValue || this.IsRunning.Value == false)
                    {
                        return this.CreateResultForRule(ValidationRule.None);
                    }
                    else if (!this.IsSecureTarget.HasValue)
                    {
                        return this.CreateResultForRule(ValidationRule.None);
                    }
                    else if (this.IsSecureTarget.Value == false)
                    {
                        if (this.Parent.IsHdcpEnabled.HasValue && this.Parent.IsHdcpEnabled.Value == true)
                        {
                            return this.CreateResultForRule(ValidationRule.CaptureNotSecure);
                        }
                        else
                        {
                            return this.CreateResultForRule(ValidationRule.None);
                        }
                    }
                    else
                    {
                        return this.CreateResultForRule(ValidationRule.None);
                    }
                });

                // FrameRate is registered without a rule delegate, so this class applies no check
                // to it.
                this.AddValidatedField("FrameRate");
            }
        }
        
        /// <summary>
        /// Snapshot of one signal history record with get-only properties; entries are replaced,
        /// not updated, when new diagnostics arrive.
        /// </summary>
        public sealed class CaptureCardInputHistoryEntryViewModel : ViewModel
        {
            public CaptureCardInputHistoryEntryViewModel(CaptureSignalHistory signalHistory)
            {
                this.Type = signalHistory.SignalType;
                this.Time = signalHistory.Time;
                this.HorizontalActive = signalHistory.HorizontalActive;
                this.VerticalActive = signalHistory.VerticalActive;
                this.HorizontalFrequency = signalHistory.HorizontalFrequency;
                this.VerticalFrequency = signalHistory.VerticalFrequency;
                this.IsHSyncPositive = signalHistory.IsHSyncPositive;
                this.IsVSyncPositive = signalHistory.IsVSyncPositive;
                this.IsInterlaced = signalHistory.IsInterlaced;
                // Encryption is kept as readable text produced by LanguageHelpers.ToHumanString
                // rather than as the raw value.
                this.Encryption = LanguageHelpers.ToHumanString(signalHistory.Encryption);
            }

            public string Type { get; }
            public DateTime Time { get; }
            public int HorizontalActive { get; }
            public int VerticalActive { get; }
            public float HorizontalFrequency { get; }
            public float VerticalFrequency { get; }
            public bool IsHSyncPositive { get; }
            public bool IsVSyncPositive { get; }
            public bool IsInterlaced { get; }
            public string Encryption { get; }
        }
        
        /// <summary>
        /// The owning card page; its ChassisIndex and SlotIndex locate this input in new
        /// diagnostics, and its AlarmSource is the parent of this input's.
        /// </summary>
        private readonly CaptureCardInformationPageViewModel _parentPage;
        private SignalType _rawSignalType;

        private DisplayMode _signalMode;

        private bool? _isHdcpSupported;

        private bool? _isHdcpEnabled;

        private bool? _isFirmwareRunning;
        private FirmwareStates _rawFirmwareState;

        /// <summary>
        /// Decides whether a missing EDID is reported as an error; the missing-EDID rule reads it
        /// at validation time.
        /// </summary>
        private bool _shouldHaveEdid;
        /// <summary>
        /// Null when the snapshot carried no EDID; OnDiagnosticsUpdated replaces or clears it as
        /// EDIDs appear and disappear.
        /// </summary>
        private DisplayEdidViewModel _edid;
        
        public CaptureCardInputInformationPageViewModel(CaptureCardInformationPageViewModel parentPage, InputDiagnostics inputDiagnostics)
        {
            if (parentPage == null)
            {
                throw new ArgumentNullException(nameof(parentPage));
            }
            if (inputDiagnostics == null)
            {
                throw new ArgumentNullException(nameof(inputDiagnostics));
            }

            // Both arguments are checked for null above before any of their members are read.
            this._parentPage = parentPage;

            this.Index = inputDiagnostics.Index;

            this._rawSignalType = inputDiagnostics.SignalType;

            this._signalMode = inputDiagnostics.CurrentSignal;

            this._shouldHaveEdid = inputDiagnostics.ShouldHaveEdid;

            this._edid = inputDiagnostics.Edid == null ? null : new DisplayEdidViewModel(inputDiagnostics.Edid);

            this._isHdcpSupported = inputDiagnostics.IsHdcpSupported;

            this._isHdcpEnabled = inputDiagnostics.IsHdcpEnabled;

            this._isFirmwareRunning = inputDiagnostics.IsFirmwareRunning;
            this._rawFirmwareState = inputDiagnostics.FirmwareState;

            // Channels keep the order of the snapshot's CaptureChannels, and later updates match
            // them to incoming channels by position, not by Index.
            this.Channels = new ObservableCollection<CaptureCardInputChannelViewModel>(from channel in inputDiagnostics.CaptureChannels
                                                                                       select new CaptureCardInputChannelViewModel(this, channel));

            // History entries also keep snapshot order; the SignalHistory rule inspects the first
            // entry.
            this.SignalHistory = new ObservableCollection<CaptureCardInputHistoryEntryViewModel>(from history in inputDiagnostics.SignalHistory
                                                                                                 select new CaptureCardInputHistoryEntryViewModel(history));
            
        }

        public override AlarmSource AlarmSource
        {
            get
            {
                // Identifies this input by its Index beneath the card page's alarm source.
                return new AlarmSource(AlarmSourceType.CaptureInput, this.Index, this._parentPage.AlarmSource);
            }
        }

        #region Diagnostics

        public override bool HasValidInformation
        {
            get
            {
                // An input page always reports valid information; problems surface only through
                // its validation rules.
                return true;
            }
        }

        public override INavigatableViewModel Parent
        {
            get
            {
                return this._parentPage;
            }
        }

        #endregion
        
        #region Properties

        public override string NavigationName
        {
            get
            {
                // Uses the one-based index; for example, Index 2 gives "Input 3".
                return $"Input {this.DisplayedIndex}";
            }
        }
        public override string NavigationSubheading
        {
            get
            {
                return $"({this.SignalType})";
            }
        }

        public int Index { get; }

        public int DisplayedIndex { get { return this.Index + 1; } }

        public bool HasSignal
        {
            get
            {
                // Any signal type other than NONE, including ANALOG, counts as having a signal.
                return this.RawSignalType != SDK.Shared.Rgb.SignalType.NONE;
            }
        }

        public SignalType RawSignalType
        {
            get
            {
                return this._rawSignalType;
            }
            private set
            {
                // NavigationSubheading, SignalType and HasSignal are all computed from
                // RawSignalType, so they are notified only when the raw value actually changes.
                if (this.ChangeAndNotify(ref this._rawSignalType, value))
                {
                    this.OnNamedPropertyChanged(nameof(this.NavigationSubheading));
                    this.OnNamedPropertyChanged(nameof(this.SignalType));
                    this.OnNamedPropertyChanged(nameof(this.HasSignal));
                }
            }
        }
        /// <summary>
        /// Readable text for the raw type, computed on every read rather than stored.
        /// </summary>
        public string SignalType { get { return this.RawSignalType.ToHumanString(); } }
          
        public DisplayMode SignalMode
        {
            get
            {
                return this._signalMode;
            }
            private set
            {
                this.ChangeAndNotify(ref this._signalMode, value);
            }
        }

        public bool? IsHdcpSupported
        {
            get
            {
                return this._isHdcpSupported;
            }
            private set
            {
                this.ChangeAndNotify(ref this._isHdcpSupported, value);
            }
        }

        public bool? IsHdcpEnabled
        {
            get
            {
                return this._isHdcpEnabled;
            }
            private set
            {
                this.ChangeAndNotify(ref this._isHdcpEnabled, value);
            }
        }

        public bool? IsFirmwareRunning
        {
            get
            {
                return this._isFirmwareRunning;
            }
            private set
            {
                this.ChangeAndNotify(ref this._isFirmwareRunning, value);
            }
        }

        public FirmwareStates RawFirmwareState
        {
            get
            {
                return this._rawFirmwareState;
            }
            private set
            {
                // FirmwareState is derived from the raw state, so it is notified only on an actual
                // change.
                if (this.ChangeAndNotify(ref this._rawFirmwareState, value))
                {
                    this.OnNamedPropertyChanged(nameof(this.FirmwareState));
                }
            }
        }
        public string FirmwareState { get { return this.RawFirmwareState.ToHumanString(); } }

        public bool ShouldHaveEdid
        {
            get
            {
                return this._shouldHaveEdid;
            }
            private set
            {
                this.ChangeAndNotify(ref this._shouldHaveEdid, value);
            }
        }
        public DisplayEdidViewModel Edid
        {
            get
            {
                return this._edid;
            }
            private set
            {
                this.ChangeAndNotify(ref this._edid, value);
            }
        }

        public ObservableCollection<CaptureCardInputChannelViewModel> Channels { get; }

        public ObservableCollection<CaptureCardInputHistoryEntryViewModel> SignalHistory { get; }
        #endregion

        /// <summary>
        /// Finds this input's card by chassis and slot, then the input by Index. If the card or the
        /// input is absent, nothing is updated and the previous values stay.
        /// </summary>
        public override void OnDiagnosticsUpdated(SystemDiagnostics newDiagnostics)
        {
            CaptureCardDiagnostics card = newDiagnostics.DeviceTree.FindCard<CaptureCardDiagnostics>(this._parentPage.ChassisIndex, this._parentPage.SlotIndex);
            // The null-conditional yields null when no card matches, which the check below treats
            // the same as a missing input.
            InputDiagnostics input = card?.Inputs.FirstOrDefault(candidate => candidate.Index == this.Index);
            if (input != null)
            {
                this.OnDiagnosticsUpdated(input);
            }
        }

        protected override void SetupValidationRulesOverride()
        {
            // HasSignal has no rule of its own; it is registered so it can join the CurrentSignal
            // group.
            this.AddValidatedField("HasSignal"); // No validation

            // Only a present, non-analog signal passes. Both NONE and ANALOG give
            // CaptureSignalTypeUnsupported.
            this.AddValidatedField("SignalType", () =>
            {
                if (this.HasSignal)
                {
                    if (this.RawSignalType != SDK.Shared.Rgb.SignalType.ANALOG)
                    {
                        return this.CreateResultForRule(ValidationRule.None);
                    }
                    else
                    {
                        return this.CreateResultForRule(ValidationRule.CaptureSignalTypeUnsupported);
                    }
                }
                else
                {
                    return this.CreateResultForRule(ValidationRule.CaptureSignalTypeUnsupported);
                }
            });

            // Checked only when there is both a signal and an EDID. The current mode passes if any
            // EDID-supported mode is equal to it under Equals with the argument 0.5f, and fails
            // with CaptureSignalEdidMismatch otherwise.
            this.AddValidatedField("SignalMode", () =>
            {
                if (this.HasSignal && this.Edid != null)
                {
                    if (this.Edid.SupportedModes.Any(mode => mode.Equals(this.SignalMode, 0.5f)))
                    {
                        return this.CreateResultForRule(ValidationRule.None);
                    }
                    else
                    {
                        return this.CreateResultForRule(ValidationRule.CaptureSignalEdidMismatch);
                    }
                }
                else
                {
                    return this.CreateResultForRule(ValidationRule.None);
                }
            });

            this.AddToGroup("CurrentSignal", nameof(this.HasSignal), nameof(this.SignalType), nameof(this.SignalMode));

            // The HDCP rules below flag only unreported values; false is accepted for both
            // supported and enabled.
            this.AddValidatedField("IsHdcpSupported", () =>
            {
                if (!this.IsHdcpSupported.HasValue)
                {
                    return this.CreateResultForRule(ValidationRule.CaptureIsHdcpSupportedMissing);
                }
                else
                {
                    return this.CreateResultForRule(ValidationRule.None);
                }
            });

            this.AddValidatedField("IsHdcpEnabled", () =>
            {
                if (!this.IsHdcpEnabled.HasValue)
                {
                    return this.CreateResultForRule(ValidationRule.CaptureIsHdcpEnabledMissing);
                }
                else
                {
                    return this.CreateResultForRule(ValidationRule.None);
                }
            });

            // Null gives the missing rule, false gives CaptureIsFirmwareRunningFalse, and only
            // true passes.
            this.AddValidatedField("IsFirmwareRunning", () =>
            {
                if (!this.IsFirmwareRunning.HasValue)
                {
                    return this.CreateResultForRule(ValidationRule.CaptureIsFirmwareRunningMissing);
                }
                else if (this.IsFirmwareRunning.Value == false)
                {
                    return this.CreateResultForRule(ValidationRule.CaptureIsFirmwareRunningFalse);
                }
                else
                {
                    return this.CreateResultForRule(ValidationRule.None);
                }
            });

            // FirmwareStates.Code5 is the only state that passes; every other state gives
            // CaptureFirmwareStateNot5.
            this.AddValidatedField("FirmwareState", () =>
            {
                if (this.RawFirmwareState == FirmwareStates.Code5)
                {
                    return this.CreateResultForRule(ValidationRule.None);
                }
                else
                {
                    return this.CreateResultForRule(ValidationRule.CaptureFirmwareStateNot5);
                }
            });

            this.AddToGroup("Diagnostics", nameof(this.IsHdcpSupported), nameof(this.IsHdcpEnabled), nameof(this.IsFirmwareRunning), nameof(this.FirmwareState));

            // The name "Edid" holds either the EDID child or the missing-EDID rule, depending on
            // the state at setup. OnDiagnosticsUpdated later swaps between the two under the same
            // name.
            if (this.Edid == null)
            {
                this.AddMissingEdidField();
            }
            else
            {
                this.AddValidatedChild(nameof(this.Edid), this.Edid);
            }


            // With no channels, one field always reports CaptureChannelsMissing. Otherwise each
            // channel becomes a child named "Channels0", "Channels1" and so on, grouped under
            // "Channels". This set is fixed at setup, and updates do not register new channels.
            if (this.Channels.Count == 0)
            {
                this.AddValidatedField(nameof(this.Channels), () => this.CreateResultForRule(ValidationRule.CaptureChannelsMissing));
            }
            else
            {
                for (int i = 0; i < this.Channels.Count; i++)
                {
                    this.AddValidatedChild($"{nameof(this.Channels)}{i}", this.Channels[i]);
                    this.AddToGroup(nameof(this.Channels), $"{nameof(this.Channels)}{i}");
                }
            }

            // A signal with an empty history gives CaptureSignalHistoryMissing. A first entry
            // whose Type is exactly "No Signal" gives CaptureSignalHistoryReportsNoSignal. For
            // example, no signal and an empty history pass with None.
            this.AddValidatedField(nameof(this.SignalHistory), () =>
            {
                CaptureCardInputHistoryEntryViewModel first = this.SignalHistory.FirstOrDefault();

                if (this.HasSignal && first == null)
                {
                    return this.CreateResultForRule(ValidationRule.CaptureSignalHistoryMissing);
                }
                else if (this.SignalHistory.Any() && this.SignalHistory.First().Type == "No Signal")
                {
                    return this.CreateResultForRule(ValidationRule.CaptureSignalHistoryReportsNoSignal);
                }
                else
                {
                    return this.CreateResultForRule(ValidationRule.None);
                }
            });
        }

        /// <summary>
        /// Registers the rule under the name "Edid". Because ShouldHaveEdid is read inside the
        /// delegate, later updates to it change the result without re-registering.
        /// </summary>
        private void AddMissingEdidField()
        {
            this.AddValidatedField(nameof(this.Edid), () =>
            {
                if (this.ShouldHaveEdid)
                {
                    return this.CreateResultForRule(ValidationRule.CaptureSignalEdidMissing);
                }
                else
                {
                    return this.CreateResultForRule(ValidationRule.None);
                }
            });
        }

        /// <summary>
        /// Applies one InputDiagnostics snapshot to this page, its EDID entry, its channels and its
        /// history.
        /// </summary>
        private void OnDiagnosticsUpdated(InputDiagnostics inputDiagnostics)
        {
            this.RawSignalType = inputDiagnostics.SignalType;

            this.SignalMode = inputDiagnostics.CurrentSignal;

            this.ShouldHaveEdid = inputDiagnostics.ShouldHaveEdid;

            // Covers the EDID appearing, disappearing or persisting. Nothing changes when it stays
            // absent, because the missing-EDID field is already registered.
            if (inputDiagnostics.Edid == null)
            {
                if (this.Edid != null)
                {
                    // The child entry is removed before the child is cleared and the field with
                    // the EDID-missing rule takes its name again.
                    this.RemoveValidatable(nameof(this.Edid));
                    this.Edid = null;
                    this.AddMissingEdidField();
                }
            }
            else
            {
                // An existing EDID is updated in place, so its child registration remains valid.
                if (this.Edid != null)
                {
                    this.Edid.OnDiagnosticsUpdated(inputDiagnostics.Edid);
                }
                else
                {
                    // The missing-EDID field is removed first so the new child can be registered
                    // under the same "Edid" name.
                    this.RemoveValidatable(nameof(this.Edid));
                    this.Edid = new DisplayEdidViewModel(inputDiagnostics.Edid);
                    this.AddValidatedChild(nameof(this.Edid), this.Edid);
                }
            }

            this.IsHdcpSupported = inputDiagnostics.IsHdcpSupported;

            this.IsHdcpEnabled = inputDiagnostics.IsHdcpEnabled;

            this.IsFirmwareRunning = inputDiagnostics.IsFirmwareRunning;
            this.RawFirmwareState = inputDiagnostics.FirmwareState;

            // The loop is bounded by the incoming channel count and indexes Channels by position.
            // Channels must therefore hold at least that many entries, or indexing throws
            // ArgumentOutOfRangeException.
            for (int i = 0; i < inputDiagnostics.CaptureChannels.Count; i++)
            {
                this.Channels[i].OnDiagnosticsUpdated(inputDiagnostics.CaptureChannels[i]);
            }
            // The history is rebuilt rather than merged, so observers see the clear followed by
            // one add per incoming entry.
            this.SignalHistory.Clear();
            foreach (CaptureSignalHistory history in inputDiagnostics.SignalHistory)
            {
                this.SignalHistory.Add(new CaptureCardInputHistoryEntryViewModel(history));
            }
        }
    }
}
