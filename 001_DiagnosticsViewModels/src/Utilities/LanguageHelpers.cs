using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using Diagnostics.Inspectors.CaptureCards;
using Diagnostics.Inspectors.GraphicsCards;
using SDK.Shared.Rgb;

namespace Diagnostics.ViewModels.Utilities
{
    /// <summary>
    /// Turns the raw values of the diagnostics into the texts that the pages show.
    /// </summary>
    /// <remarks>
    /// The DisplayPort rules compare these texts: an unknown value reads exactly "Unknown" and a
    /// good lane exactly "Okay".
    /// </remarks>
    public static class LanguageHelpers
    {
        /// <summary>
        /// Gives the text of a driver's configuration manager error code (0 when the driver runs).
        /// </summary>
        /// <param name="status">The code, or null when it could not be read.</param>
        /// <param name="isSlaveDevice">The card's driver runs it in slave mode, as part of another card.</param>
        /// <param name="allowLegacyFormat">Whether the code number follows the text of a known code, as Device Manager writes it.</param>
        public static string DriverStatusToHumanString(int? status, bool isSlaveDevice = false, bool allowLegacyFormat = true)
        {
            if (isSlaveDevice)
                return "Running (Slave Mode)";

            if (!status.HasValue)
                return "Unknown";

            string text;
            switch (status.Value)
            {
                case 0: return "Running";
                case 1: text = "Not Configured"; break;
                case 10: text = "Cannot Start"; break;
                case 22: text = "Disabled"; break;
                case 28: text = "Driver Not Installed"; break;
                case 31: text = "Not Working Properly"; break;
                case 43: text = "Stopped After Reporting Problems"; break;
                default: return string.Format("Error (Code {0})", status.Value);
            }

            return allowLegacyFormat ? string.Format("{0} (Code {1})", text, status.Value) : text;
        }

        public static string ToHumanString(this SignalType signalType)
        {
            switch (signalType)
            {
                case SignalType.NONE: return "No Signal";
                case SignalType.ANALOG: return "Analog";
                default: return signalType.ToString();
            }
        }

        public static string ToHumanString(this FirmwareStates firmwareState)
        {
            return Words(firmwareState);
        }

        public static string ToHumanString(SignalEncryption encryption)
        {
            return encryption == SignalEncryption.Hdcp ? "HDCP" : Words(encryption);
        }

        public static string ToHumanString(this HdcpAuthResultCode hdcpStatus)
        {
            return Words(hdcpStatus);
        }

        public static string ToHumanString(this TwinErrorCode? twinStatus)
        {
            return twinStatus.HasValue ? Words(twinStatus.Value) : "Unknown";
        }

        public static string ToHumanString(this OutputPixelFormat? pixelFormat)
        {
            switch (pixelFormat)
            {
                case null: return "Unknown";
                case OutputPixelFormat.Rgb: return "RGB";
                case OutputPixelFormat.YCbCr444: return "YCbCr 4:4:4";
                case OutputPixelFormat.YCbCr422: return "YCbCr 4:2:2";
                default: return Words(pixelFormat.Value);
            }
        }

        public static string ToHumanString(this DisplayPortLinkRate linkRate)
        {
            switch (linkRate)
            {
                case DisplayPortLinkRate.Rbr: return "1.62 Gbps (RBR)";
                case DisplayPortLinkRate.Hbr: return "2.7 Gbps (HBR)";
                case DisplayPortLinkRate.Hbr2: return "5.4 Gbps (HBR2)";
                case DisplayPortLinkRate.Hbr3: return "8.1 Gbps (HBR3)";
                default: return Words(linkRate);
            }
        }

        public static string ToHumanString(this DisplayPortLaneStatus laneStatus)
        {
            return Words(laneStatus);
        }

        public static string ToHumanString(this DisplayPortDriveSwing driveSwing)
        {
            return Words(driveSwing);
        }

        public static string ToHumanString(this DisplayPortPreEmphasis preEmphasis)
        {
            return Words(preEmphasis);
        }

        /// <summary>
        /// Gives the MAC address of the bytes, or <see cref="PhysicalAddress.None"/> when there are none.
        /// </summary>
        public static PhysicalAddress ToPhysicalAddress(this byte[] bytes)
        {
            return bytes == null ? PhysicalAddress.None : new PhysicalAddress(bytes);
        }

        /// <summary>
        /// Splits a value's name into words, so "ClockRecoveryFailed" reads "Clock Recovery Failed"
        /// and "Level0" reads "Level 0".
        /// </summary>
        private static string Words(System.Enum value)
        {
            return Regex.Replace(value.ToString(), "(?<=[a-z])(?=[A-Z0-9])", " ");
        }
    }
}
