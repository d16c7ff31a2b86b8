namespace DisplayInfo.Protocols.Implementations.Samsung.MDC
{
    /// <summary>
    /// Holds the last reading pushed by the poll loop. Its values stay null or at their defaults
    /// until the first status poll.
    /// </summary>
    internal sealed class SamsungMdcTemperatureSensor : ITemperatureSensor
    {
        public SamsungMdcTemperatureSensor(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public AlarmState AlarmState { get; private set; }

        public float? CurrentTemperature { get; private set; }

        public float? MaximumTemperature => null;

        public float? MinimumTemperature => null;

        public void UpdateTemperature(int temperature, bool isError)
        {
            CurrentTemperature = temperature;
            // The display gives only an error flag, so the alarm is either Danger or Safe,
            // never a level in between.
            AlarmState = isError ? AlarmState.Danger : AlarmState.Safe;
        }
    }
}
