using System.Collections.Generic;
using Diagnostics.Inspectors.GraphicsCards;
using Diagnostics.Shared.Model.HardwareInformation;
using SDK.HWMonitorEasy;

namespace Diagnostics.Model
{
    public sealed class GraphicsCardDiagnostics : CardDiagnostics
    {
        public GraphicsCardDiagnostics()
        {
            Outputs = new List<OutputDiagnostics>();
        }

        public DisplayCardInformationModel Information { get; set; }

        public List<OutputDiagnostics> Outputs { get; set; }

        public string DeviceCode { get; set; }

        public string Serial { get; set; }

        /// <summary>
        /// The video BIOS version as the card reports it, such as "VER 86.04.1A.00".
        /// </summary>
        public string BiosVersion { get; set; }

        public bool IsDriverInSlaveMode { get; set; }

        /// <summary>
        /// Degrees Celsius.
        /// </summary>
        public float? Temperature { get; set; }

        /// <summary>
        /// Thousands of revolutions per minute.
        /// </summary>
        public float? FanSpeed { get; set; }

        /// <summary>
        /// Volts.
        /// </summary>
        public float? CoreVoltage { get; set; }

        public void ReadHardwareInformation(IHardwareMonitorGPU gpu)
        {
            Temperature = Read(gpu?.Temperature);
            FanSpeed = Read(gpu?.FanSpeed);
            CoreVoltage = Read(gpu?.CoreVoltage);
        }
    }
}
