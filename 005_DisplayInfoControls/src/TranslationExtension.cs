using System;
using System.Windows.Markup;

namespace DisplayInfo.Controls
{
  /// <summary>
  /// Translation extension
  /// </summary>
  public sealed class TranslationExtension : MarkupExtension
  {
    /// <summary>
    /// Initializes a new instance of the TranslationExtension class.
    /// </summary>
    public TranslationExtension()
    {
    }

    /// <summary>
    /// Initializes a new instance of the TranslationExtension class.
    /// </summary>
    /// <param name="key">The key in the translation repository.</param>
    public TranslationExtension(string key)
    {
      // This lets the key be passed positionally in markup.
      Key = key;
    }

    /// <summary>
    /// Gets or sets the translation key
    /// </summary>
    public string Key { get; set; }

    /// <summary>
    /// Provides the transated string.
    /// </summary>
    /// <param name="serviceProvider">Provided by the XAML framework</param>
    /// <returns>Translated string</returns>
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      // The lookup happens once, when the markup is loaded, so a later culture change does not
      // update the value. A null key or an unknown key throws during loading.
      return TranslationManager.Instance.GetString(Key);
    }
  }
}
