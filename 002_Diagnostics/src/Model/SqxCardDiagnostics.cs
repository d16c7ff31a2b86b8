using System;
using Diagnostics.Inspectors.DecodeCards;
using Diagnostics.Shared.Model.HardwareInformation;
using SDK.HWMonitorEasy;

namespace Diagnostics.Model
{
    public sealed class SqxCardDiagnostics : CardDiagnostics
    {
        /// <summary>
        /// A new card has two empty network ports, the least its page shows.
        /// </summary>
        public SqxCardDiagnostics()
        {
            PortDiagnostics = new[] { new SqxNetworkPortDiagnostics(), new SqxNetworkPortDiagnostics() };
        }

        public SQXCardInformationModel Information { get; set; }

        public int DeviceCode { get; set; }

        public string DeviceIdentifier { get; set; }

        public Version FirmwareVersion { get; set; }

        public Version DriverVersion { get; set; }

        /// <summary>
        /// Percent.
        /// </summary>
        public int Load { get; set; }

        public float? BoardTemperature { get; set; }

        public float? Cpu1Temperature { get; set; }

        public float? Cpu2Temperature { get; set; }

        public float? Cpu3Temperature { get; set; }

        public float? Cpu4Temperature { get; set; }

        public SqxNetworkPortDiagnostics[] PortDiagnostics { get; set; }

        public void ReadHardwareInformation(IHardwareMonitorSQX sqx)
        {
            BoardTemperature = Read(sqx?.BoardTemperature);
            Cpu1Temperature = Read(sqx?.Cpu1Temperature);
            Cpu2Temperature = Read(sqx?.Cpu2Temperature);
            Cpu3Temperature = Read(sqx?.Cpu3Temperature);
            Cpu4Temperature = Read(sqx?.Cpu4Temperature);
        }
    }
}
