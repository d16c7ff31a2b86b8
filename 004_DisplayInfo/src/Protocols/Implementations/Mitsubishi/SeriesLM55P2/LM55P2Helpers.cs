using System;
using System.Text;

namespace DisplayInfo.Protocols.Implementations.Mitsubishi.SeriesLM55P2
{
    /// <summary>
    /// Faults reported by the self-check command.
    /// </summary>
    [Flags]
    internal enum LM55P2StatusFlags
    {
        Normal = 0,
        Fan1 = 1,
        Fan2 = 2,
        Backlight = 4
    }

    internal static class LM55P2Helpers
    {
        /// <summary>
        /// Decodes ASCII hex characters, for example "00D6" gives 0xD6.
        /// </summary>
        public static int DecodeHex(byte[] asciiHex)
        {
            return Convert.ToInt32(Encoding.ASCII.GetString(asciiHex), 16);
        }

        /// <summary>
        /// The power mode read from the display: 1 is on; 2 (stand-by), 3 (suspend) and 4 (off by
        /// the control interface) all leave the display answering in stand-by.
        /// </summary>
        public static PowerState DecodePowerState(int value)
        {
            switch (value)
            {
                case 1:
                    return PowerState.On;
                case 2:
                case 3:
                case 4:
                    return PowerState.Standby;
                default:
                    throw new ProtocolResponseException(String.Format("Unknown power mode {0}", value), false);
            }
        }

        /// <summary>
        /// The power mode written to the display: 1 turns it on, 4 puts it in stand-by.
        /// </summary>
        public static int EncodePowerState(PowerState powerState)
        {
            switch (powerState)
            {
                case PowerState.On:
                    return 1;
                case PowerState.Standby:
                    return 4;
                default:
                    throw new ArgumentException(String.Format("Power state {0} cannot be set", powerState), "powerState");
            }
        }
    }
}
