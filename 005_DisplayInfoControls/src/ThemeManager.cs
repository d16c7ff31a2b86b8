using System.Windows;
using DisplayInfo.Utilities;
using JetBrains.Annotations;

namespace DisplayInfo.Controls
{
  /// <summary>
  /// Managers the theme for the controls in this library.
  /// </summary>
  [PublicAPI]
  public sealed class ThemeManager : Notifiable
  {
    /// <summary>
    /// Only Instance exists. All styles start as null, which is also what ResetAll restores.
    /// </summary>
    private ThemeManager()
    {
    }

    private Style _labelTextBlockStyle;
    private Style _textBlockStyle;
    private Style _textBoxStyle;
    private Style _comboBoxStyle;
    private Style _sliderStyle;
    private Style _checkBoxStyle;
    private Style _toggleButtonStyle;
    private Style _positiveActionButtonStyle;
    private Style _actionButtonStyle;

    /// <summary>
    /// Gets the default setting for the text blocks, when used in combination with a label.
    /// </summary>
    public Style LabelTextBlockStyle
    {
      get
      {
        return _labelTextBlockStyle;
      }

      set
      {
        ChangeAndNotify(ref _labelTextBlockStyle, value);
      }
    }

    /// <summary>
    /// Gets the default setting for the text block.
    /// </summary>
    public Style TextBlockStyle
    {
      get
      {
        return _textBlockStyle;
      }

      set
      {
        ChangeAndNotify(ref _textBlockStyle, value);
      }
    }

    /// <summary>
    /// Gets the default setting for the text box.
    /// </summary>
    public Style TextBoxStyle
    {
      get
      {
        return _textBoxStyle;
      }

      set
      {
        ChangeAndNotify(ref _textBoxStyle, value);
      }
    }

    /// <summary>
    /// Gets the default setting for the combo boxes.
    /// </summary>
    public Style ComboBoxStyle
    {
      get
      {
        return _comboBoxStyle;
      }

      set
      {
        ChangeAndNotify(ref _comboBoxStyle, value);
      }
    }

    /// <summary>
    /// Gets the style for sliders.
    /// </summary>
    public Style SliderStyle
    {
      get
      {
        return _sliderStyle;
      }

      set
      {
        ChangeAndNotify(ref _sliderStyle, value);
      }
    }

    /// <summary>
    /// Gets or sets the check box style.
    /// </summary>
    public Style CheckBoxStyle
    {
      get
      {
        return _checkBoxStyle;
      }

      set
      {
        ChangeAndNotify(ref _checkBoxStyle, value);
      }
    }

    /// <summary>
    /// Gets the style of the toggle button.
    /// </summary>
    public Style ToggleButtonStyle
    {
      get
      {
        return _toggleButtonStyle;
      }

      set
      {
        ChangeAndNotify(ref _toggleButtonStyle, value);
      }
    }

    /// <summary>
    /// Gets the style of the button with the positive action (like 'save' or 'apply')
    /// </summary>
    public Style PositiveActionButtonStyle
    {
      get
      {
        return this._positiveActionButtonStyle;
      }

      set
      {
        ChangeAndNotify(ref _positiveActionButtonStyle, value);
      }
    }

    /// <summary>
    /// Gets the style of the button with an action (like 'present' or 'verify')
    /// </summary>
    public Style ActionButtonStyle
    {
      get
      {
        return this._actionButtonStyle;
      }

      set
      {
        ChangeAndNotify(ref _actionButtonStyle, value);
      }
    }

    /// <summary>
    /// Resets all styles to null.
    /// </summary>
    public void ResetAll()
    {
      // Each assignment goes through its setter, so every style is changed through ChangeAndNotify
      // one at a time.
      LabelTextBlockStyle = null;
      TextBlockStyle = null;
      TextBoxStyle = null;
      ComboBoxStyle = null;
      SliderStyle = null;
      CheckBoxStyle = null;
      ToggleButtonStyle = null;
      PositiveActionButtonStyle = null;
      ActionButtonStyle = null;
    }

    /// <summary>
    /// Gets an instance of the ThemeManager class.
    /// </summary>
    public static ThemeManager Instance { get; } = new ThemeManager();
  }
}
