// Stand-in display (stubs/DisplayStandIn): the state of one addressed display, which the
// protocol frames read and change.
namespace DisplayStandIn
{
    public sealed partial class DisplayState
    {
        public bool IsPowerOn = true;

        /// <summary>
        /// Input source in Samsung MDC numbering (0x21 = HDMI 1).
        /// </summary>
        public byte Source = 0x21;

        /// <summary>
        /// The inputs this display has; selecting another is refused.
        /// </summary>
        public byte[] Sources = { 0x14, 0x18, 0x21, 0x23, 0x25 };

        /// <summary>
        /// Levels 0..100.
        /// </summary>
        public int Brightness = 50;
        public int Contrast = 70;
        public int Volume = 10;

        public bool IsMuted;

        /// <summary>
        /// Degrees Celsius, and the flag the display raises when it is too hot.
        /// </summary>
        public int Temperature = 38;
        public bool TemperatureError;

        public string Model = "STANDIN-55";
        public string SerialNumber = "SN0123456789";
        public string SoftwareVersion = "03.10.25";

        public int Language = 3;
        public bool IsOffTimeScheduleEnabled;
        public bool IsWakeOnLanEnabled = true;
    }
}
