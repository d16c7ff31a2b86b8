using System;

namespace DisplayInfo.Controls.ViewModels.Properties
{
    /// <summary>
    /// Display property for a level from 0 to 1 inclusive, a fraction of the full level (brightness, contrast, volume, etc.)
    /// </summary>
    public abstract class DisplayLevelViewModel : DisplayRangedPropertyViewModel<float>
    {
        private readonly string _displayPropertyName;
        private readonly Func<float> _readLevel;
        private readonly Action<float> _writeLevel;

        /// <summary>
        /// Initializes a new instance of <see cref="DisplayLevelViewModel"/>
        /// </summary>
        /// <param name="propertyName">The name that shows up as the form label for this property</param>
        /// <param name="displayPropertyName">The name of the display's property, as the display reports its changes</param>
        /// <param name="readLevel">Reads the level from the display</param>
        /// <param name="writeLevel">Writes the level to the display; null for a read-only display</param>
        /// <param name="propertyChangedCallback">The callback invoked when our value changes</param>
        protected DisplayLevelViewModel(string propertyName, string displayPropertyName, Func<float> readLevel, Action<float> writeLevel,
            Action<DisplayPropertyViewModel> propertyChangedCallback) : base(propertyName, propertyChangedCallback)
        {
            _displayPropertyName = displayPropertyName;
            _readLevel = readLevel;
            _writeLevel = writeLevel;
        }

        public override float MaxValue => 1f;

        public override float MinValue => 0f;

        public override bool IsReadOnly => _writeLevel == null;

        public override void DisplayPropertyChanged(string propertyName)
        {
            if (IsAutoUpdate)
            {
                if (propertyName == null || propertyName == _displayPropertyName)
                {
                    ReadFromDisplayInternal();
                }
            }
        }

        ///<inheritdoc cref="DisplayPropertyViewModel.ReadFromDisplayInternal"/>
        protected override void ReadFromDisplayInternal()
        {
            SetValue(_readLevel());
        }

        ///<inheritdoc cref="DisplayPropertyViewModel.WriteToDisplayInternal"/>
        protected override void WriteToDisplayInternal()
        {
            if (_readLevel() != Value)
                _writeLevel(Value);
        }
    }
}
