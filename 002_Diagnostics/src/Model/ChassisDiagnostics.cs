using System.Runtime.Serialization;
using Diagnostics.Shared.Model.HardwareInformation;
using SDK.HWMonitorEasy;
using SDK.HWMonitorManaged;

namespace Diagnostics.Model
{
    /// <summary>
    /// A chassis and its sensors. Cards refer to it, so it is serialised by reference.
    /// </summary>
    [DataContract(IsReference = true)]
    public sealed class ChassisDiagnostics
    {
        [DataMember]
        public int Index { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public BackplaneInformationModel Information { get; set; }

        /// <summary>
        /// Revolutions per minute.
        /// </summary>
        [DataMember]
        public float? LeftFanSpeed { get; set; }

        [DataMember]
        public float? MiddleFanSpeed { get; set; }

        [DataMember]
        public float? RightFanSpeed { get; set; }

        /// <summary>
        /// Degrees Celsius.
        /// </summary>
        [DataMember]
        public float? LeftTemperature { get; set; }

        [DataMember]
        public float? MiddleTemperature { get; set; }

        [DataMember]
        public float? RightTemperature { get; set; }

        /// <summary>
        /// Null when the chassis has no power supply readings.
        /// </summary>
        [DataMember]
        public PowerSupplyDiagnostics PowerSupply { get; set; }

        public void ReadHardwareInformation(IHardwareMonitorChassis chassis)
        {
            LeftFanSpeed = CardDiagnostics.Read(chassis?.FanspeedLeft, 1f);
            MiddleFanSpeed = CardDiagnostics.Read(chassis?.FanspeedMiddle, 1f);
            RightFanSpeed = CardDiagnostics.Read(chassis?.FanspeedRight, 1f);
            LeftTemperature = CardDiagnostics.Read(chassis?.TemperatureLeft);
            MiddleTemperature = CardDiagnostics.Read(chassis?.TemperatureMiddle);
            RightTemperature = CardDiagnostics.Read(chassis?.TemperatureRight);

            ChassisPsuInformation psu = null;
            try
            {
                psu = chassis?.PSUInformation;
            }
            catch (HardwareMonitorException)
            {
            }

            PowerSupply = psu == null ? null : new PowerSupplyDiagnostics
            {
                Temperature = psu.Temperature / 1000f,
                VoltagePlus12 = psu.VoltagePlus12 / 1000f,
                VoltagePlus3_3 = psu.VoltagePlus3_3 / 1000f,
                Voltage5VSB = psu.Voltage5VSB / 1000f,
                VoltagePlus5 = psu.VoltagePlus5 / 1000f,
                VoltagePlus1_8 = psu.VoltagePlus1_8 / 1000f
            };
        }

        /// <summary>
        /// Power supply readings in degrees Celsius and volts; 0 is no reading.
        /// </summary>
        public sealed class PowerSupplyDiagnostics
        {
            public float Temperature { get; set; }
            public float VoltagePlus12 { get; set; }
            public float VoltagePlus3_3 { get; set; }
            public float Voltage5VSB { get; set; }
            public float VoltagePlus5 { get; set; }
            public float VoltagePlus1_8 { get; set; }
        }
    }
}
