using System;

namespace DisplayInfo
{
    /// <summary>
    /// Power state of a display; StartingUp and ShuttingDown are only entered by the display itself.
    /// </summary>
    [Serializable]
    public enum PowerState : int
    {
        On = 0,
        Off = 1,
        Standby = 2,
        StartingUp = 3,
        ShuttingDown = 4,
    }

    /// <summary>
    /// Light source of a projection display.
    /// </summary>
    [Serializable]
    public enum ProjectionType : int
    {
        Led = 0,
        Lamp = 1,
        Laser = 2,
    }

    /// <summary>
    /// Whether the picture is scanned in reverse (flipped).
    /// </summary>
    [Serializable]
    public enum ReverseScan : int
    {
        Off = 0,
        On = 1,
    }

    /// <summary>
    /// On-screen menu language of a display.
    /// </summary>
    [Serializable]
    public enum Language : int
    {
        English = 0,
        German = 1,
        French = 2,
        Spanish = 3,
        Italian = 4,
    }

    /// <summary>
    /// Picture preset of a display.
    /// </summary>
    [Serializable]
    public enum PictureMode : int
    {
        Standard = 0,
        Dynamic = 1,
        Natural = 2,
        Movie = 3,
    }
}
