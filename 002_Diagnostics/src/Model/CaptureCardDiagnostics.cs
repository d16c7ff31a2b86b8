using System;
using System.Collections.Generic;
using Diagnostics.Inspectors.CaptureCards;
using Diagnostics.Shared.Model.HardwareInformation;
using SDK.HWMonitorEasy;

namespace Diagnostics.Model
{
    public sealed class CaptureCardDiagnostics : CardDiagnostics
    {
        public CaptureCardDiagnostics()
        {
            Inputs = new List<InputDiagnostics>();
        }

        public CaptureCardInformationModel Information { get; set; }

        public List<InputDiagnostics> Inputs { get; set; }

        public string DeviceIdentifier { get; set; }

        public string Serial { get; set; }

        public Version SoftVhdl { get; set; }

        public Version HardVhdl { get; set; }

        public Version FirmwareVersion { get; set; }

        public Version DriverVersion { get; set; }

        public string JumperLink { get; set; }

        /// <summary>
        /// Degrees Celsius.
        /// </summary>
        public float? Temperature { get; set; }

        public void ReadHardwareInformation(IHardwareMonitorVision vision)
        {
            Temperature = Read(vision?.Temperature);
        }
    }
}
