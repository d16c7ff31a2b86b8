namespace DisplayInfo.Protocols.Implementations.Mitsubishi
{
    /// <summary>
    /// The backlight of a Mitsubishi display, as the display's self-check reports it; the sensor
    /// poll sets the state.
    /// </summary>
    internal sealed class MitsubishiBacklightSensor : IBacklightSensor
    {
        public MitsubishiBacklightSensor(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public AlarmState AlarmState { get; set; }

        public bool IsIlluminated { get; set; }
    }
}
