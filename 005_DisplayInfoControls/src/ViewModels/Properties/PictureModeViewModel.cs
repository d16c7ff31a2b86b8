using System;
using System.Collections.Generic;
using DisplayInfo.Resources;

namespace DisplayInfo.Controls.ViewModels.Properties
{
    /// <summary>
    /// A <see cref="DisplayPropertyViewModel"/> for controlling the current picture mode of a display
    /// </summary>
    [DisplayPropertyViewModel(typeof(IDisplayHasReadOnlyPictureMode), typeof(IDisplayHasPictureMode))]
    public sealed class PictureModeViewModel : DisplaySelectablePropertyViewModel<PictureMode>
    {
        private readonly IDisplayHasPictureMode _displayHasPictureMode;
        private readonly IDisplayHasReadOnlyPictureMode _displayHasReadOnlyPictureMode;

        /// <summary>
        /// Initializes a new instance of <see cref="PictureModeViewModel"/>
        /// </summary>
        /// <param name="display">The display instance</param>
        /// <param name="propertyChangedCallback">The callback invoked when our value changes</param>
        public PictureModeViewModel(IDisplayHasPictureMode display, Action<DisplayPropertyViewModel> propertyChangedCallback) : base(TranslationManager.Instance.GetString("PictureModePropertyTitle"), propertyChangedCallback)
        {
            if (display == null)
                throw new ArgumentNullException("display");

            _displayHasPictureMode = display;
            _displayHasReadOnlyPictureMode = display;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PictureModeViewModel"/>
        /// </summary>
        /// <param name="display">The display instance</param>
        /// <param name="propertyChangedCallback">The callback invoked when our value changes</param>
        public PictureModeViewModel(IDisplayHasReadOnlyPictureMode display, Action<DisplayPropertyViewModel> propertyChangedCallback) : base(TranslationManager.Instance.GetString("PictureModePropertyTitle"), propertyChangedCallback)
        {
            if (display == null)
                throw new ArgumentNullException("display");

            _displayHasReadOnlyPictureMode = display;
        }

        public override bool IsReadOnly => _displayHasPictureMode == null;

        ///<inheritdoc cref="DisplaySelectablePropertyViewModel{T}"/>
        public override IReadOnlyList<PictureMode> AvailableValues => _displayHasReadOnlyPictureMode.DefinedPictureModes;

        public override void DisplayPropertyChanged(string propertyName)
        {
            if (IsAutoUpdate)
            {
                if (propertyName == null || propertyName == nameof(_displayHasReadOnlyPictureMode.PictureMode))
                {
                    ReadFromDisplayInternal();
                }
            }
        }

        ///<inheritdoc cref="DisplayPropertyViewModel.ReadFromDisplayInternal"/>
        protected override void ReadFromDisplayInternal()
        {
            SetValue(_displayHasReadOnlyPictureMode.PictureMode);
        }

        ///<inheritdoc cref="DisplayPropertyViewModel.WriteToDisplayInternal"/>
        protected override void WriteToDisplayInternal()
        {
            if (!object.Equals(_displayHasPictureMode.PictureMode, Value))
                _displayHasPictureMode.PictureMode = Value;
        }
    }
}
