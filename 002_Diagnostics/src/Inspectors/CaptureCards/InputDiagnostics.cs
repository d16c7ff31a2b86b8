using System;
using System.Collections.Generic;
using Diagnostics.Inspectors.Edid;
using Diagnostics.Inspectors.Shared;
using SDK.Shared.Rgb;

namespace Diagnostics.Inspectors.CaptureCards
{
    /// <summary>
    /// One input of a capture card.
    /// </summary>
    public sealed class InputDiagnostics
    {
        public int Index { get; set; }

        public SignalType SignalType { get; set; }

        public DisplayMode CurrentSignal { get; set; }

        public bool ShouldHaveEdid { get; set; }

        public DisplayEdid Edid { get; set; }

        public bool? IsHdcpSupported { get; set; }

        public bool? IsHdcpEnabled { get; set; }

        public bool? IsFirmwareRunning { get; set; }

        public FirmwareStates FirmwareState { get; set; }

        public List<CaptureChannelDiagnostics> CaptureChannels { get; set; }

        /// <summary>
        /// Newest first.
        /// </summary>
        public List<CaptureSignalHistory> SignalHistory { get; set; }
    }

    /// <summary>
    /// One capture of an input's signal.
    /// </summary>
    public sealed class CaptureChannelDiagnostics
    {
        public int Index { get; set; }

        public bool? IsTimedOut { get; set; }

        public bool? IsRunning { get; set; }

        public float? FrameRate { get; set; }

        public bool? IsSecureTarget { get; set; }
    }

    /// <summary>
    /// A signal an input has seen; <see cref="SignalType"/> is "No Signal" when it had none.
    /// </summary>
    public sealed class CaptureSignalHistory
    {
        public string SignalType { get; set; }
        public DateTime Time { get; set; }
        public int HorizontalActive { get; set; }
        public int VerticalActive { get; set; }
        public float HorizontalFrequency { get; set; }
        public float VerticalFrequency { get; set; }
        public bool IsHSyncPositive { get; set; }
        public bool IsVSyncPositive { get; set; }
        public bool IsInterlaced { get; set; }
        public SignalEncryption Encryption { get; set; }
    }

    /// <summary>
    /// State of an input's firmware; <see cref="Code5"/> is the running state.
    /// </summary>
    public enum FirmwareStates
    {
        Unknown,
        Code1,
        Code2,
        Code3,
        Code4,
        Code5
    }

    public enum SignalEncryption
    {
        None,
        Hdcp
    }
}
