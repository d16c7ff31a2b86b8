namespace Diagnostics.Sdk.Alarms
{
    /// <summary>
    /// The kind of page or part of the system that an alarm is raised on.
    /// </summary>
    /// <remarks>
    /// The pages build their sources under one name and the main window finds pages under another;
    /// each such pair is one value, so a source built by a page is found again by its name.
    /// </remarks>
    public enum AlarmSourceType
    {
        /// <summary>A top-level overview page; the index is its position (0 system, 1 host machine, 2 graphics cards, 3 SQX cards, 4 alarms).</summary>
        OverviewReport,
        Category = OverviewReport,

        /// <summary>The host machine.</summary>
        MachineOverview,

        /// <summary>The chassis overview page.</summary>
        Chassis,

        /// <summary>One chassis; the index is its position.</summary>
        ChassisDetails,
        ChassisInformation = ChassisDetails,

        /// <summary>One graphics card; the index is its position.</summary>
        GraphicsCard,
        Card = GraphicsCard,

        /// <summary>One graphics card output; the index is the output's index.</summary>
        GraphicsOutput,
        GraphicsCardOutput = GraphicsOutput,

        /// <summary>The capture cards overview page.</summary>
        CaptureCards,

        /// <summary>One capture card; the index is its position.</summary>
        CaptureCard,

        /// <summary>One capture input; the index is the input's index.</summary>
        CaptureInput,

        /// <summary>One channel of a capture input; the parent is the input.</summary>
        InputChannel,
        CaptureChannel = InputChannel,

        /// <summary>One SQX card; the index is its position.</summary>
        SqxCard,
        Sqx = SqxCard
    }
}
