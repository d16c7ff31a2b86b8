using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using JetBrains.Annotations;

namespace DisplayInfo.Controls
{
  /// <summary>
  /// This singleton class holds all localized strings, and is the main translation interface.
  /// </summary>
  [PublicAPI]
  public sealed class TranslationManager
  {
    /// <summary>
    /// This runs on first access to Instance. If no translation resource is found, the
    /// FileNotFoundException surfaces as a TypeInitializationException.
    /// </summary>
    private TranslationManager()
    {
      _cultureInfo = CultureInfo.CurrentUICulture;
      _tranlationMapping = new Dictionary<string, string>();

      // Read the current culture's translations into memory.
      ReadTranslationMappings();
    }

    /// <summary>
    /// Occurs when culture is changed.
    /// </summary>
    public event EventHandler<CultureInfo> CultureChanged;

    /// <summary>
    /// Gets the Singleton TranslationManager instance.
    /// </summary>
    public static TranslationManager Instance { get; } = new TranslationManager();

    /// <summary>
    /// Gets or sets the current culture.
    /// </summary>
    public CultureInfo CurrentCulture
    {
      get
      {
        return _cultureInfo;
      }

      // Mappings are reloaded before CultureChanged is raised, so handlers already get the new
      // strings. If loading throws, the culture has already changed but the previous strings
      // remain, and no event is raised.
      set
      {
        if (value == null)
        {
          throw new ArgumentNullException("value");
        }

        _cultureInfo = value;

        ReadTranslationMappings();

        OnCurrentCultureChanged(_cultureInfo);
      }
    }

    /// <summary>
    /// Indexer for the translation manager
    /// </summary>
    /// <param name="stringName">The string name that should be translated</param>
    /// <returns>The translated string name</returns>
    public string this[string stringName]
    {
      get
      {
        return GetString(stringName);
      }
    }

    /// <summary>
    /// Gets the translated string for the specified string name.
    /// </summary>
    /// <param name="stringName">Name of the string.</param>
    /// <param name="args">The optional format parameters.</param>
    /// <returns>The translated.</returns>
    public string GetString(string stringName, params object[] args)
    {
      string translation;

      // A null stringName makes the dictionary throw ArgumentNullException.
      if (_tranlationMapping.TryGetValue(stringName, out translation))
      {
        // Without args, the text is returned as is, so braces in it need no escaping. With args,
        // string.Format needs "{{" for a literal brace and throws FormatException when a
        // placeholder index is at or beyond args.Length.
        if (args.Length == 0)
        {
          return translation;
        }

        return string.Format(translation, args);
      }

      throw new KeyNotFoundException("Could not find string with key '" + stringName + "'");
    }

    /// <summary>
    /// Gets the string representation of the specified projection type.
    /// </summary>
    /// <param name="projectionType">Type of the projection.</param>
    /// <returns>The string representation.</returns>
    /// <exception cref="System.ArgumentException"></exception>
    public string GetString(ProjectionType projectionType)
    {
      switch (projectionType)
      {
        case ProjectionType.Led:
          return GetString("LedProjectionTypeText");

        case ProjectionType.Lamp:
          return GetString("LampProjectionTypeText");

          case ProjectionType.Laser:
          return GetString("LazerProjectionTypeText");
      }

      // Any value not listed above, including an undefined value cast to the enum, throws.
      throw new ArgumentException("Unknown projection type", "projectionType");
    }

    /// <summary>
    /// Gets the string representation of the specified power state.
    /// </summary>
    /// <param name="powerState">State of the power.</param>
    /// <returns>The string representation.</returns>
    /// <exception cref="System.ArgumentException"></exception>
    public string GetString(PowerState powerState)
    {
      switch (powerState)
      {
        case PowerState.On:
          return GetString("OnPowerTypeText");

        case PowerState.Off:
          return GetString("OffPowerTypeText");

        case PowerState.Standby:
          return GetString("StandbyPowerTypeText");

        case PowerState.StartingUp:
          return GetString("StartingUpPowerTypeText");

        case PowerState.ShuttingDown:
          return GetString("ShuttingDownPowerTypeText");
      }

      throw new ArgumentException("Unknown power state", "powerState");
    }

    /// <summary>
    /// Gets the string representation of the specified power level.
    /// </summary>
    /// <param name="powerLevel">The power level.</param>
    /// <returns>The string representation.</returns>
    /// <exception cref="System.ArgumentException"></exception>
    public string GetString(DisplayPowerLevel powerLevel)
    {
      switch (powerLevel)
      {
        case DisplayPowerLevel.Normal:
          return GetString("NormalPowerLevelText");

        case DisplayPowerLevel.Bright:
          return GetString("BrightPowerLevelText");

        case DisplayPowerLevel.Eco:
          return GetString("EcoPowerLevelText");

        case DisplayPowerLevel.AdvancedEco:
          return GetString("AdvancedEcoPowerLevelText");

        case DisplayPowerLevel.EnergySaving_Off:
          return GetString("EnergySaving_OffPowerLevelText");

        case DisplayPowerLevel.EnergySaving_Minimum:
          return GetString("EnergySaving_MinimumPowerLevelText");

        case DisplayPowerLevel.EnergySaving_Medium:
          return GetString("EnergySaving_MediumPowerLevelText");

        case DisplayPowerLevel.EnergySaving_Maximum:
          return GetString("EnergySaving_MaximumPowerLevelText");

        case DisplayPowerLevel.EnergySaving_Automatic:
          return GetString("EnergySaving_AutomaticEcoPowerLevelText");

        case DisplayPowerLevel.EnergySaving_ScreenOff:
          return GetString("EnergySaving_ScreenOffPowerLevelText");
      }

      throw new ArgumentException("Unknown power level", "powerLevel");
    }

    private void OnCurrentCultureChanged(CultureInfo newCulture)
    {
      CultureChanged?.Invoke(this, newCulture);
    }

    /// <summary>
    /// Reads the translation mappings from the language XML file
    /// </summary>
    private void ReadTranslationMappings()
    {
      // first lookup the specific culture
      var cultureFileName = "Translations_" + _cultureInfo.IetfLanguageTag;

      if (this.TryReadTranslations(cultureFileName))
      {
        return;
      }

      // if that did not work, try the two-letter ISO code (so "de" instead of "de-DE")
      var generalCultureFileName = "Translations_" + _cultureInfo.TwoLetterISOLanguageName;

      if (this.TryReadTranslations(generalCultureFileName))
      {
        return;
      }

      // if that did not work, lookup the default culture (typically english)
      if (this.TryReadTranslations("Translations"))
      {
        return;
      }

      throw new FileNotFoundException("Could not find culture specific or fallback translations file");
    }

    private bool TryReadTranslations(string name)
    {
      var mapping = new Dictionary<string, string>();

      // For example, "Translations_de" is read from the resource
      // "DisplayInfo.Controls.Translations.Translations_de.xml". A null stream means the resource
      // does not exist.
      using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("DisplayInfo.Controls.Translations." + name + ".xml"))
      {
        if (resourceStream == null)
        {
          return false;
        }

        using (var streamReader = new StreamReader(resourceStream))
        {
          var document = XDocument.Parse(streamReader.ReadToEnd());

          // Only the children of a root element named Translations are read, with the element name
          // as key and its text as value. Any other root name yields an empty mapping that still
          // counts as found.
          foreach (var element in document.Elements("Translations"))
          {
            foreach (var translationElement in element.Elements())
            {
              // A duplicate element name throws ArgumentException here, before the live mapping is
              // touched.
              mapping.Add(translationElement.Name.LocalName, translationElement.Value);
            }
          }
        }
      }

      // The new mapping is built in a local dictionary first, so a parse error or duplicate key
      // leaves the previous strings intact.
      _tranlationMapping.Clear();

      foreach (var pair in mapping)
      {
        _tranlationMapping.Add(pair.Key, pair.Value);
      }

      return true;
    }

    private CultureInfo _cultureInfo;

    /// <summary>
    /// The field is readonly, so its contents are replaced in place rather than swapped.
    /// </summary>
    private readonly Dictionary<string, string> _tranlationMapping;
  }
}
