namespace DisplayInfo.Protocols.Implementations.Samsung.MDC
{
    using System;
    using System.Linq;

    /// <summary>
    /// Conversions between MDC wire values and display values, and the Execute helpers that hand
    /// the bytes of a reply payload to a conversion.
    /// </summary>
    internal static class SamsungHelpers
    {
        /// <summary>
        /// Brightness, contrast and volume travel as 0..100.
        /// </summary>
        private const float LevelRange = 100f;

        /// <summary>
        /// The checksum of a frame is the low byte of the sum of its bytes after the 0xAA header.
        /// </summary>
        public static byte ComputeChecksum(byte[] bytes)
        {
            return (byte) bytes.Sum(b => b);
        }

        /// <summary>
        /// The species byte of the display status reply: 0 PDP, 1 LCD, 2 DLP, 3 LED, 4 CRT, 5 OLED.
        /// </summary>
        public static DisplayType DecodeDisplaySpecies(byte species)
        {
            switch (species)
            {
                case 0x00:
                    return DisplayType.Pdp;
                case 0x01:
                    return DisplayType.Lcd;
                case 0x02:
                    return DisplayType.DisplayCube;
                case 0x03:
                    return DisplayType.Led;
                case 0x04:
                    return DisplayType.Crt;
                case 0x05:
                    return DisplayType.Oled;
                default:
                    throw new ProtocolResponseException($"Unknown display species {species:X}", false);
            }
        }

        /// <summary>
        /// The power byte: 0 off, 1 on.
        /// </summary>
        public static PowerState ToPowerState(byte power)
        {
            switch (power)
            {
                case 0x00:
                    return PowerState.Off;
                case 0x01:
                    return PowerState.On;
                default:
                    throw new ProtocolResponseException($"Unknown power state {power:X}", false);
            }
        }

        public static byte FromPowerState(PowerState powerState)
        {
            return (byte) (powerState == PowerState.On ? 0x01 : 0x00);
        }

        public static float ToLinearBrightness(byte brightness) => ToLinear(brightness);

        public static float ToLinearContrast(byte contrast) => ToLinear(contrast);

        public static float ToLinearVolume(byte volume) => ToLinear(volume);

        public static int FromLinearBrightness(float brightness) => FromLinear(brightness);

        public static int FromLinearContrast(float contrast) => FromLinear(contrast);

        public static int FromLinearVolume(float volume) => FromLinear(volume);

        public static TR Execute<TR>(this byte[] payload, Func<byte, TR> conversion)
        {
            ThrowIfShorterThan(payload, 1);
            return conversion(payload[0]);
        }

        public static TR Execute<TR, T>(this byte[] payload, Func<T, T, T, TR> conversion)
        {
            ThrowIfShorterThan(payload, 3);
            return conversion(To<T>(payload[0]), To<T>(payload[1]), To<T>(payload[2]));
        }

        public static TR Execute<TR>(this byte[] payload, Func<byte, byte, byte, byte, byte, byte, TR> conversion)
        {
            ThrowIfShorterThan(payload, 6);
            return conversion(payload[0], payload[1], payload[2], payload[3], payload[4], payload[5]);
        }

        private static float ToLinear(byte level)
        {
            return Math.Min(level / LevelRange, 1f);
        }

        private static int FromLinear(float level)
        {
            return (int) Math.Round(level * LevelRange);
        }

        private static T To<T>(byte value)
        {
            return (T) Convert.ChangeType(value, typeof(T));
        }

        private static void ThrowIfShorterThan(byte[] payload, int length)
        {
            if (payload.Length < length)
            {
                throw new ProtocolResponseException(
                    $"Reply payload has {payload.Length} bytes, expected {length}",
                    false);
            }
        }
    }
}
