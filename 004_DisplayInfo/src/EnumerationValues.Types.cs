using System;

namespace DisplayInfo
{
    /// <summary>
    /// Displays the type of the display.
    /// </summary>
    [Serializable]
    public enum DisplayType : int
    {
        /// <summary>
        /// A CRT display.
        /// </summary>
        Crt = 0,
        /// <summary>
        /// A LCD display.
        /// </summary>
        Lcd = 1,
        /// <summary>
        /// A LED display.
        /// </summary>
        Led = 2,
        /// <summary>
        /// A OLED display.
        /// </summary>
        Oled = 3,
        /// <summary>
        /// A PDP display.
        /// </summary>
        Pdp = 4,

        /// <summary>
        /// A DLP display.
        /// </summary>
        DisplayCube = 5,

        /// <summary>
        /// A Projector display.
        /// </summary>
        Projector = 6,
    }
}
