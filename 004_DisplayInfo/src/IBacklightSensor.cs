/*
 * Extends the general sensor contract with a flag telling whether the backlight is lit.
 */
namespace DisplayInfo
{
    public interface IBacklightSensor
        : ISensor
    {
        bool IsIlluminated { get; }
    }
}
