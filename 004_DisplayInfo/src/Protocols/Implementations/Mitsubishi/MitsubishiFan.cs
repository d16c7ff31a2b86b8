namespace DisplayInfo.Protocols.Implementations.Mitsubishi
{
    /// <summary>
    /// A fan of a Mitsubishi display. The display's self-check only says whether a fan has
    /// failed, so the sensor poll sets the state and there is no speed reading.
    /// </summary>
    internal sealed class MitsubishiFan : IFanSensor
    {
        /// <param name="index">Zero-based position of the fan on the display.</param>
        /// <param name="name">The name of the fan.</param>
        public MitsubishiFan(int index, string name)
        {
            Name = name;
        }

        public string Name { get; }

        public AlarmState AlarmState { get; set; }

        public bool IsSpinning { get; set; }

        public float? Rpm => null;
    }
}
