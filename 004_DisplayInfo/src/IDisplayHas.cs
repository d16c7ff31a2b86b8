namespace DisplayInfo
{
    public interface IDisplayHasAspectRatio
        : IDisplayHasReadOnlyAspectRatio, IDisplay
    {
        /// <summary>
        /// Allowed values come from the member named DefinedAspectRatios.
        /// </summary>
        [DisplayProperty(ValueSource = "DefinedAspectRatios")]
        AspectRatio AspectRatio { get; set; }
    }

    public interface IDisplayHasBacklightBrightness
        : IDisplayHasReadOnlyBacklightBrightness, IDisplay
    {
        /// <summary>
        /// Range from 0 to 1 inclusive, a fraction of the full level.
        /// </summary>
        [DisplayProperty(0f, 1f)]
        float BacklightBrightness { get; set; }
    }

    public interface IDisplayHasBrightness
        : IDisplayHasReadOnlyBrightness, IDisplay
    {
        [DisplayProperty(0f, 1f)]
        float Brightness { get; set; }
    }

    public interface IDisplayHasContrast
        : IDisplayHasReadOnlyContrast, IDisplay
    {
        [DisplayProperty(0f, 1f)]
        float Contrast { get; set; }
    }

    public interface IDisplayHasIsLightSourceLit
        : IDisplay
    {
        [DisplayProperty]
        bool IsLightSourceLit { get; }
    }
}
