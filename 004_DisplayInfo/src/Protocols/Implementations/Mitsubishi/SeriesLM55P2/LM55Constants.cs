/*
 * Holds the fixed values for the LM55 series as static members of an abstract class: pairs of
 * numbers that identify display parameters, and ASCII command codes together with the reply codes
 * expected back. Most reply codes are text, meant to be compared with the start of a reply body.
 * The power-state and self-check replies are Int32 values, meant to be compared with a decoded
 * number.
 */
using System;

namespace DisplayInfo.Protocols.Implementations.Mitsubishi.SeriesLM55P2
{
    internal abstract class LM55Constants
    {
        /// <summary>
        /// A const, unlike the static fields below, is copied into every assembly that uses it at
        /// compile time, so a change only takes effect after those assemblies are rebuilt.
        /// </summary>
        public const int HeaderSize = 7;

        public static Tuple<int, int> BacklightParameter = Tuple.Create(0x00, 0x10);
        public static Tuple<int, int> BrightnessParameter = Tuple.Create(0x00, 0x92);
        public static Tuple<int, int> ContrastParameter = Tuple.Create(0x00, 0x12);

        /// <summary>
        /// Both temperature entries share the first number 0x02, as the multi-angle pair shares
        /// 0x03.
        /// </summary>
        public static Tuple<int, int> SelectedTemperatureSensorParameter = Tuple.Create(0x02, 0x78);
        public static Tuple<int, int> TemperatureValueParameter = Tuple.Create(0x02, 0x79);

        public static Tuple<int, int> ScanInversionParameter = Tuple.Create(0x03, 0x14);

        public static Tuple<int, int> MultiAngleEnabledParameter = Tuple.Create(0x03, 0x15);
        public static Tuple<int, int> MultiAngleValueParameter = Tuple.Create(0x03, 0x16);

        public static Tuple<int, int> StandbyModeParameter = Tuple.Create(0x03, 0x23);

        public static readonly String ReadModelCommand = "C217";
        public static readonly String ReadModelCommandReply = "C317";

        public static readonly String ReadSerialNumberCommand = "C216";
        public static readonly String ReadSerialNumberCommandReply = "C316";

        public static readonly String GetPowerStateCommand = "01D6";
        public static readonly Int32 GetPowerStateCommandReply = 0xD6;

        public static readonly String SetPowerStateCommand = "C203D6";

        public static readonly String GetSelfCheckStatusCommand = "B1";
        public static readonly Int32 GetSelfCheckStatusCommandReply = 0xA1;
    }
}
