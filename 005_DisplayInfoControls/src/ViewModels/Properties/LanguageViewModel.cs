using System;
using System.Collections.Generic;
using DisplayInfo.Resources;

namespace DisplayInfo.Controls.ViewModels.Properties
{
    /// <summary>
    /// A <see cref="DisplayPropertyViewModel"/> for controlling the current language state of a display
    /// </summary>
    [DisplayPropertyViewModel(typeof(IDisplayHasReadOnlyLanguage), typeof(IDisplayHasLanguage))]
    public sealed class LanguageViewModel : DisplaySelectablePropertyViewModel<Language>
    {
        private readonly IDisplayHasLanguage _displayHasLanguage;
        private readonly IDisplayHasReadOnlyLanguage _displayHasReadOnlyLanguage;

        /// <summary>
        /// Initializes a new instance of <see cref="LanguageViewModel"/>
        /// </summary>
        /// <param name="display">The display instance</param>
        /// <param name="propertyChangedCallback">The callback invoked when our value changes</param>
        public LanguageViewModel(IDisplayHasLanguage display, Action<DisplayPropertyViewModel> propertyChangedCallback) : base(TranslationManager.Instance.GetString("LanguagePropertyTitle"), propertyChangedCallback)
        {
            if (display == null)
                throw new ArgumentNullException("display");

            // Both fields point to the same display; reads go through the read-only one and writes
            // through the writable one.
            _displayHasLanguage = display;
            _displayHasReadOnlyLanguage = display;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="LanguageViewModel"/>
        /// </summary>
        /// <param name="display">The display instance</param>
        /// <param name="propertyChangedCallback">The callback invoked when our value changes</param>
        public LanguageViewModel(IDisplayHasReadOnlyLanguage display, Action<DisplayPropertyViewModel> propertyChangedCallback) : base(TranslationManager.Instance.GetString("LanguagePropertyTitle"), propertyChangedCallback)
        {
            if (display == null)
                throw new ArgumentNullException("display");

            // _displayHasLanguage stays null here, so IsReadOnly is true.
            _displayHasReadOnlyLanguage = display;
        }

        public override bool IsReadOnly => _displayHasLanguage == null;

        ///<inheritdoc cref="DisplaySelectablePropertyViewModel{T}"/>
        public override IReadOnlyList<Language> AvailableValues => _displayHasReadOnlyLanguage.DefinedLanguages;

        public override void DisplayPropertyChanged(string propertyName)
        {
            if (IsAutoUpdate)
            {
                // A null name means any property may have changed; a matching name limits re-reads
                // to the language.
                if (propertyName == null || propertyName == nameof(_displayHasReadOnlyLanguage.Language))
                {
                    ReadFromDisplayInternal();
                }
            }
        }

        ///<inheritdoc cref="DisplayPropertyViewModel.ReadFromDisplayInternal"/>
        protected override void ReadFromDisplayInternal()
        {
            // Reads always use the read-only interface, which is set by both constructors.
            SetValue(_displayHasReadOnlyLanguage.Language);
        }

        ///<inheritdoc cref="DisplayPropertyViewModel.WriteToDisplayInternal"/>
        protected override void WriteToDisplayInternal()
        {
            // object.Equals compares the two values and treats two nulls as equal; the display is
            // written only when they differ.
            if (!object.Equals(_displayHasLanguage.Language, Value))
                _displayHasLanguage.Language = Value;
        }
    }
}
