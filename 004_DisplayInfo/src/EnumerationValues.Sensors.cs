using System;

namespace DisplayInfo
{
    /// <summary>
    /// Stores display power level
    /// </summary>
    public enum DisplayPowerLevel : int
    {
        /// <summary>
        /// Values are stored and compared as these integers, so existing numbers must not change.
        /// </summary>
        Normal = 0,
        Eco = 1,
        Bright = 2,
        AdvancedEco = 3,
        EnergySaving_Off = 4,
        EnergySaving_Minimum = 5,
        EnergySaving_Medium = 6,
        EnergySaving_Maximum = 7,
        EnergySaving_Automatic = 8,
        EnergySaving_ScreenOff = 9,
    }

    /// <summary>
    /// Alarm related values are obtained from the protocols, using their own values. 
    /// This enumeration was created to standarize.
    /// </summary>
    [Serializable]
    public enum AlarmState : int
    {
        /// <summary>
        /// No Risk
        /// </summary>
        None = 0,
        /// <summary>
        /// Standard levels that protocol-specific alarm values are mapped onto.
        /// </summary>
        Safe = 1,
        Warning = 2,
        Danger = 3
    }

}
