/*
 * Splits display capabilities into small opt-in interfaces, each extending IDisplay, so a caller
 * finds out whether a display has a feature with a type check. Many features come in pairs: a
 * read-only interface with a getter, and a writable one that inherits it and redeclares the member
 * with new and a setter. Settable members carry DisplayProperty, either with 0 to 1 bounds for
 * float levels or with a ValueSource string naming the sibling property that lists the allowed
 * values.
 */
using System;
using System.Collections.Generic;

namespace DisplayInfo
{
    public interface IDisplayHasAspectRatio
        : IDisplayHasReadOnlyAspectRatio, IDisplay
    {
        /// <summary>
        /// ValueSource is matched by name, so renaming DefinedAspectRatios means updating this
        /// string as well.
        /// </summary>
        [DisplayProperty(ValueSource = "DefinedAspectRatios")]
        AspectRatio AspectRatio { get; set; }
    }

    public interface IDisplayHasBacklightBrightness
        : IDisplayHasReadOnlyBacklightBrightness, IDisplay
    {
        /// <summary>
        /// The attribute bounds the value to the 0 to 1 range, so levels are fractions rather than
        /// device units.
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

    /// <summary>
    /// It carries the attribute without bounds or a value source and has no setter, so it can be
    /// shown but not changed.
    /// </summary>
    public interface IDisplayHasIsLightSourceLit
        : IDisplay
    {
        [DisplayProperty]
        bool IsLightSourceLit { get; }
    }

    public interface IDisplayHasManufacturer
        : IDisplay
    {
        string Manufacturer { get; }
    }

    public interface IDisplayHasModel
        : IDisplay
    {
        string Model { get; }
    }

    public interface IDisplayHasSerialNumber
        : IDisplay
    {
        string SerialNumber { get; }
    }

    public interface IDisplayHasReadOnlyPowerState
        : IDisplay
    {
        PowerState PowerState { get; }
    }

    /// <summary>
    /// The new property hides the inherited getter-only PowerState; a single public PowerState
    /// property on an implementing class satisfies both declarations.
    /// </summary>
    public interface IDisplayHasPowerState
        : IDisplayHasReadOnlyPowerState, IDisplay
    {
        [DisplayProperty(ValueSource = "ValidPowerStates")]
        new PowerState PowerState { get; set; }

        /// <summary>
        /// This is the list that the PowerState attribute's ValueSource names.
        /// </summary>
        IReadOnlyList<PowerState> ValidPowerStates { get; }
    }

    /// <summary>
    /// Unlike most features here, power level has no read-only partner interface, and its allowed
    /// values come from DefinedPowerLevels.
    /// </summary>
    public interface IDisplayHasPowerLevel
        : IDisplay
    {
        [DisplayProperty(ValueSource = "DefinedPowerLevels")]
        DisplayPowerLevel PowerLevel { get; set; }

        IReadOnlyList<DisplayPowerLevel> DefinedPowerLevels { get; }
    }

    public interface IDisplayHasTotalRunningTime
        : IDisplay
    {
        TimeSpan TotalRunningTime { get; }
    }

    public interface IDisplayHasLampTotalRunTime
        : IDisplay
    {
        TimeSpan LampTotalRunTime { get; }
    }

    public interface IDisplayHasProjectionType
        : IDisplay
    {
        ProjectionType ProjectionType { get; }
    }

    /// <summary>
    /// Signal sources are plain strings, and a valid value is one of the entries in
    /// AvailableSignalSources.
    /// </summary>
    public interface IDisplayHasSignalSource
        : IDisplay
    {
        [DisplayProperty(ValueSource = "AvailableSignalSources")]
        string SignalSource { get; set; }

        IReadOnlyList<string> AvailableSignalSources { get; }
    }

    public interface IDisplayHasReadOnlyTestPatterns
        : IDisplay
    {
        /// <summary>
        /// Null while no test pattern is shown.
        /// </summary>
        string TestPattern { get; }

        /// <summary>
        /// This is the list that the writable TestPattern names as its value source.
        /// </summary>
        IReadOnlyList<string> AvailableTestPatterns { get; }
    }

    public interface IDisplayHasTestPatterns
        : IDisplayHasReadOnlyTestPatterns, IDisplay
    {
        /// <summary>
        /// Valid values come from AvailableTestPatterns; the getter still follows the inherited
        /// rule of being null while no pattern is shown.
        /// </summary>
        [DisplayProperty(ValueSource = "AvailableTestPatterns")]
        new string TestPattern { get; set; }
    }

    public interface IDisplayHasVolume
        : IDisplay
    {
        [DisplayProperty(0f, 1f)]
        float Volume { get; set; }
    }

    public interface IDisplayHasReadOnlyVolumeMute
        : IDisplay
    {
        bool IsVolumeMuted { get; }
    }

    public interface IDisplayHasVolumeMute
        : IDisplayHasReadOnlyVolumeMute, IDisplay
    {
        /// <summary>
        /// Unlike the other writable members in this file, this property has no DisplayProperty
        /// attribute.
        /// </summary>
        new bool IsVolumeMuted { get; set; }
    }

    public interface IDisplayHasWriteAllInfo
        : IDisplay
    {
        /// <summary>
        /// Writes everything known about the display to a text file.
        /// </summary>
        void WriteAllInfo(string filename);
    }

    public interface IDisplayHasReadOnlyBacklightBrightness
        : IDisplay
    {
        float BacklightBrightness { get; }
    }

    public interface IDisplayHasReadOnlyBrightness
        : IDisplay
    {
        float Brightness { get; }
    }

    public interface IDisplayHasReadOnlyContrast
        : IDisplay
    {
        float Contrast { get; }
    }

    /// <summary>
    /// The read-only form already exposes DefinedAspectRatios, so the writable
    /// IDisplayHasAspectRatio adds only the setter.
    /// </summary>
    public interface IDisplayHasReadOnlyAspectRatio
        : IDisplay
    {
        AspectRatio AspectRatio { get; }

        IReadOnlyList<AspectRatio> DefinedAspectRatios { get; }
    }

    /// <summary>
    /// Memory slots are strings, and a valid value is one of the entries in
    /// AvailableDisplayMemorySlots.
    /// </summary>
    public interface IDisplayHasMitsubishiDisplayMemory
        : IDisplay
    {
        [DisplayProperty(ValueSource = "AvailableDisplayMemorySlots")]
        string DisplayMemory { get; set; }

        IReadOnlyList<string> AvailableDisplayMemorySlots { get; }
    }

    public interface IDisplayHasSaveFunction
        : IDisplay
    {
        /// <summary>
        /// Makes the display keep its current settings.
        /// </summary>
        void Save();
    }

    public interface IDisplayHasSafeDefaults
        : IDisplay
    {
        void SetDisplayDefaults();
    }

    public interface IDisplayHasReadOnlyReverseScan
        : IDisplay
    {
        ReverseScan ReverseScan { get; }
    }

    /// <summary>
    /// The new property hides the read-only ReverseScan, and ValidReverseScanStates supplies the
    /// allowed values.
    /// </summary>
    public interface IDisplayHasReverseScan
        : IDisplayHasReadOnlyReverseScan, IDisplay
    {
        [DisplayProperty(ValueSource = "ValidReverseScanStates")]
        new ReverseScan ReverseScan { get; set; }

        IReadOnlyList<ReverseScan> ValidReverseScanStates { get; }
    }

    public interface IDisplayHasReadOnlyLanguage
        : IDisplay
    {
        Language Language { get; }

        IReadOnlyList<Language> DefinedLanguages { get; }
    }

    /// <summary>
    /// The list of allowed languages is inherited from the read-only interface and named in
    /// ValueSource.
    /// </summary>
    public interface IDisplayHasLanguage
        : IDisplayHasReadOnlyLanguage, IDisplay
    {
        [DisplayProperty(ValueSource = "DefinedLanguages")]
        new Language Language { get; set; }
    }

    public interface IDisplayHasReadOnlyPictureMode
        : IDisplay
    {
        PictureMode PictureMode { get; }

        IReadOnlyList<PictureMode> DefinedPictureModes { get; }
    }

    /// <summary>
    /// The writable picture mode relies on the inherited DefinedPictureModes for its allowed
    /// values.
    /// </summary>
    public interface IDisplayHasPictureMode
        : IDisplayHasReadOnlyPictureMode, IDisplay
    {
        [DisplayProperty(ValueSource = "DefinedPictureModes")]
        new PictureMode PictureMode { get; set; }
    }
}
