namespace DisplayInfo.Protocols.Implementations.Mitsubishi
{
    /// <summary>
    /// A temperature sensor of a Mitsubishi display. The display reports only the current value,
    /// which the sensor poll pushes in; it gives no alarm for temperatures.
    /// </summary>
    internal sealed class MitsubishiTemperatureSensor : ITemperatureSensor
    {
        /// <param name="index">Zero-based position of the sensor on the display.</param>
        /// <param name="name">The name of the sensor.</param>
        public MitsubishiTemperatureSensor(int index, string name)
        {
            Name = name;
        }

        public string Name { get; }

        public AlarmState AlarmState => AlarmState.None;

        public float? CurrentTemperature { get; private set; }

        public float? MaximumTemperature => null;

        public float? MinimumTemperature => null;

        /// <summary>
        /// Stores a reading in degrees Celsius.
        /// </summary>
        public void UpdateValue(int temperature)
        {
            CurrentTemperature = temperature;
        }

        /// <summary>
        /// Clears the reading, for when the display cannot give one.
        /// </summary>
        public void UpdateValue()
        {
            CurrentTemperature = null;
        }
    }
}
