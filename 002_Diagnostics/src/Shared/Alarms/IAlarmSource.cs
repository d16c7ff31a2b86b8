namespace Diagnostics.Shared.Alarms
{
    /// <summary>
    /// A view model whose problems are raised as alarms on a source.
    /// </summary>
    public interface IAlarmSource
    {
        /// <summary>
        /// Gets the source of this view model's alarms, or null to use the source above it.
        /// </summary>
        Sdk.Alarms.AlarmSource AlarmSource { get; }
    }
}
