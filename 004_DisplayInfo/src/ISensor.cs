namespace DisplayInfo
{
    public interface ISensor
    {
        string Name { get; }

        AlarmState AlarmState { get; }
    }

    public interface ITemperatureSensor
        : ISensor
    {
        /// <summary>
        /// Degrees Celsius; null while there is no reading.
        /// </summary>
        float? CurrentTemperature { get; }

        float? MaximumTemperature { get; }

        float? MinimumTemperature { get; }
    }

    public interface IFanSensor
        : ISensor
    {
        bool IsSpinning { get; }

        float? Rpm { get; }
    }
}
