using System;
using System.Collections.Generic;
using System.Linq;
using DisplayInfo.Resources;

namespace DisplayInfo.Controls.ViewModels.Properties
{
    /// <summary>
    /// Provides a ViewModel for the Test Pattern property of a display
    /// </summary>
    [DisplayPropertyViewModel(typeof(IDisplayHasReadOnlyTestPatterns), typeof(IDisplayHasTestPatterns))]
    public sealed class DisplayTestPatternViewModel : DisplayPropertyViewModel
    {
        private readonly IDisplayHasTestPatterns _displayTestPatterns;
        private readonly IDisplayHasReadOnlyTestPatterns _displayReadOnlyTestPatterns;
        private string _currentTestPattern;

        /// <summary>
        /// Initializes a new instance of <see cref="DisplayTestPatternViewModel"/>
        /// </summary>
        /// <param name="display">The <see cref="IDisplayHasTestPatterns"/> instance</param>
        /// <param name="propertyChangedCallback">The callback that is invoked when <see cref="CurrentTestPattern"/> changes</param>
        public DisplayTestPatternViewModel(IDisplayHasTestPatterns display, Action<DisplayPropertyViewModel> propertyChangedCallback) : base(TranslationManager.Instance.GetString("TestPatternPropertyTitle"), propertyChangedCallback)
        {
            if (display == null)
                throw new ArgumentNullException(nameof(display));

            // Both fields point to the same display; reads use the read-only field and writes use
            // the writable one.
            _displayTestPatterns = display;
            _displayReadOnlyTestPatterns = display;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="DisplayTestPatternViewModel"/>
        /// </summary>
        /// <param name="display">The <see cref="IDisplayHasReadOnlyTestPatterns"/> instance</param>
        /// <param name="propertyChangedCallback">The callback that is invoked when <see cref="CurrentTestPattern"/> changes</param>
        public DisplayTestPatternViewModel(IDisplayHasReadOnlyTestPatterns display, Action<DisplayPropertyViewModel> propertyChangedCallback) : base(TranslationManager.Instance.GetString("TestPatternPropertyTitle"), propertyChangedCallback)
        {
            if (display == null)
                throw new ArgumentNullException(nameof(display));

            // The writable field stays null, which makes IsReadOnly true.
            _displayReadOnlyTestPatterns = display;
        }

        /// <summary>
        /// Gets whether or not the property can be modified
        /// </summary>
        public override bool IsReadOnly => _displayTestPatterns == null;

        /// <summary>
        /// Gets or sets whether or not the display is using a test pattern (instead of its source material)
        /// </summary>
        public bool IsUsingTestPattern
        {
            get
            {
                return CurrentTestPattern != null;
            }

            set
            {
                // Turning test patterns on picks the first available pattern; an empty list throws
                // from First().
                if (value)
                    CurrentTestPattern = AvailableTestPatterns.First();
                else
                    CurrentTestPattern = null; // Null means no test pattern at all
            }
        }

        /// <summary>
        /// Gets or sets the current test pattern (e.g. Color Bars, White, Black, etc.)
        /// </summary>
        public string CurrentTestPattern
        {
            get { return _currentTestPattern; }
            set
            {
                // The callback fires only on a real change, but IsUsingTestPattern is raised
                // either way.
                if (ChangeAndNotify(ref _currentTestPattern, value))
                {
                    InvokePropertyChangedCallback();
                }

                // Just to make sure we update IsUsingTestPattern all the time
                OnNamedPropertyChanged(nameof(IsUsingTestPattern));
            }
        }

        /// <summary>
        /// Gets the list of the display's avaiable test patterns
        /// </summary>
        public IReadOnlyList<string> AvailableTestPatterns => _displayReadOnlyTestPatterns.AvailableTestPatterns;

        public override void DisplayPropertyChanged(string propertyName)
        {
            if (IsAutoUpdate)
            {
                // A null property name means every property may have changed, so it also triggers
                // a re-read.
                if (propertyName == null || propertyName == nameof(_displayReadOnlyTestPatterns.TestPattern))
                {
                    ReadFromDisplayInternal();
                }
            }
        }

        ///<inheritdoc cref="DisplayPropertyViewModel.ReadFromDisplayInternal"/>
        protected override void ReadFromDisplayInternal()
        {
            // The backing field is set directly so a value read from the display never fires the
            // property-changed callback, which is meant for the user's own edits.
            _currentTestPattern = _displayReadOnlyTestPatterns.TestPattern;

            OnNamedPropertyChanged(nameof(CurrentTestPattern));
            OnNamedPropertyChanged(nameof(IsUsingTestPattern));
        }

        ///<inheritdoc cref="DisplayPropertyViewModel.WriteToDisplayInternal"/>
        protected override void WriteToDisplayInternal()
        {
            // The display is written only when its value differs, so no redundant command is sent.
            if (_displayReadOnlyTestPatterns.TestPattern != CurrentTestPattern)
                _displayTestPatterns.TestPattern = CurrentTestPattern;
        }
    }
}
