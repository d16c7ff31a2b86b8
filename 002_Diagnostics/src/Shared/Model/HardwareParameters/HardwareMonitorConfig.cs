using System.Collections.Generic;
using System.Xml.Serialization;
using SDK.HWMonitorManaged;

namespace Diagnostics.Shared.Model.HardwareParameters
{
    /// <summary>
    /// The monitoring limits (Files.HardwareParams, or the file at FilePaths.HardwareParamsFile):
    /// per kind of device, the devices by name and the range of each of their parameters.
    /// </summary>
    public sealed class HardwareMonitorConfig
    {
        public List<HardwareMonitorDeviceConfig> SbcDevices { get; set; }

        public List<HardwareMonitorDeviceConfig> BackplaneDevices { get; set; }

        public List<HardwareMonitorDeviceConfig> ChassisPsuDevices { get; set; }

        public List<HardwareMonitorDeviceConfig> CpuDevices { get; set; }

        public List<HardwareMonitorDeviceConfig> GraphicsCardDevices { get; set; }

        public List<HardwareMonitorDeviceConfig> CaptureCardDevices { get; set; }

        public List<HardwareMonitorDeviceConfig> SqxCardDevices { get; set; }

        /// <summary>
        /// The single-board computer measures its own temperature and the voltages; the backplane
        /// measures the chassis fans and temperatures.
        /// </summary>
        public static bool IsSbcParameter(ChassisParameter param)
        {
            switch (param)
            {
                case ChassisParameter.FanSpeedLeft:
                case ChassisParameter.FanSpeedMiddle:
                case ChassisParameter.FanSpeedRight:
                case ChassisParameter.TemperatureLeft:
                case ChassisParameter.TemperatureMiddle:
                case ChassisParameter.TemperatureRight:
                    return false;
                default:
                    return true;
            }
        }

        public static string GetNodeName(ChassisParameter param) { return param.ToString(); }

        public static string GetNodeName(ChassisPsuParameter param) { return param.ToString(); }

        public static string GetNodeName(CpuParameter param) { return param.ToString(); }

        public static string GetNodeName(GpuParameter param) { return param.ToString(); }

        public static string GetNodeName(VisionParameter param) { return param.ToString(); }

        public static string GetNodeName(SqxParameter param) { return param.ToString(); }
    }

    public sealed class HardwareMonitorDeviceConfig
    {
        [XmlAttribute]
        public string Name { get; set; }

        public List<HardwareMonitorRangeConfig> Parameters { get; set; }
    }

    /// <summary>
    /// The allowed range of one parameter, in the units the diagnostics hold (degrees Celsius,
    /// volts, revolutions per minute).
    /// </summary>
    public sealed class HardwareMonitorRangeConfig
    {
        [XmlAttribute]
        public string NodeName { get; set; }

        [XmlAttribute]
        public float Minimum { get; set; }

        [XmlAttribute]
        public float Maximum { get; set; }
    }
}
