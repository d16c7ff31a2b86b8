namespace SDK.HWMonitorEasy
{
	/// <summary>
	/// Settings of a <see cref="HardwareMonitor" />; the monitor reads none yet.
	/// </summary>
	public class HardwareMonitorSettings
	{
	}
}
