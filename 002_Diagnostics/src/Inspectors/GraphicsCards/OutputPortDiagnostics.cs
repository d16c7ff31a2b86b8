using System.Runtime.Serialization;
using Diagnostics.Inspectors.Shared;

namespace Diagnostics.Inspectors.GraphicsCards
{
    /// <summary>
    /// Diagnostics particular to the kind of an output's port.
    /// </summary>
    [KnownType(typeof(DisplayPortOutputPortDiagnostics))]
    [KnownType(typeof(HdmiOutputPortDiagnostics))]
    [KnownType(typeof(FpagSplitterOutputPortDiagnostics))]
    public abstract class OutputPortDiagnostics
    {
    }

    /// <summary>
    /// Link state and AUX channel counters of a DisplayPort output.
    /// </summary>
    public sealed class DisplayPortOutputPortDiagnostics : OutputPortDiagnostics
    {
        public int LinkCount { get; set; }
        public DisplayPortLinkRate LinkRate { get; set; }
        public DisplayPortLaneStatus Lane1Status { get; set; }
        public DisplayPortLaneStatus Lane2Status { get; set; }
        public DisplayPortLaneStatus Lane3Status { get; set; }
        public DisplayPortLaneStatus Lane4Status { get; set; }
        public int DeviceCount { get; set; }
        public DisplayPortDriveSwing DriveSwing { get; set; }
        public DisplayPortPreEmphasis PreEmphasisLevel { get; set; }
        public int TrainingCycleCount { get; set; }
        public int WriteBusyCounter { get; set; }
        public int WriteTimeoutCounter { get; set; }
        public int WriteNACKCounter { get; set; }
        public int WriteCommsErrorCounter { get; set; }
        public int WriteACKErrorCounter { get; set; }
        public int WriteDeferCounter { get; set; }
        public int WriteMaxRetriesExceededCounter { get; set; }
        public int ReadBusyCounter { get; set; }
        public int ReadTimeoutCounter { get; set; }
        public int ReadNACKCounter { get; set; }
        public int ReadCommsErrorCounter { get; set; }
        public int ReadACKErrorCounter { get; set; }
        public int ReadDeferCounter { get; set; }
        public int ReadMaxRetriesExceededCounter { get; set; }
        public int ReadShortCounter { get; set; }
    }

    public sealed class HdmiOutputPortDiagnostics : OutputPortDiagnostics
    {
    }

    /// <summary>
    /// An output that feeds an FPGA splitter.
    /// </summary>
    public sealed class FpagSplitterOutputPortDiagnostics : OutputPortDiagnostics
    {
        public DatedVersion RomVersion { get; set; }
    }
}
