using System;
using DisplayInfo.Resources;

namespace DisplayInfo.Controls.ViewModels.Properties
{
    /// <summary>
    /// <see cref="DisplayPropertyViewModel"/> for determining the read-only total running time of a display's lamp
    /// </summary>
    [DisplayPropertyViewModel(typeof(IDisplayHasLampTotalRunTime))]
    public sealed class DisplayLampTotalRunningTime : DisplayPropertyViewModel<TimeSpan>
    {
        private readonly IDisplayHasLampTotalRunTime _displayHasLampTotalRunTime;

        /// <summary>
        /// Initializes a new instance of <see cref="DisplayLampTotalRunningTime"/>
        /// </summary>
        /// <param name="displayHasLampTotalRunTime">The display instance</param>
        /// <param name="propertyChangedCallback">The callback invoked when our value changes</param>
        public DisplayLampTotalRunningTime(IDisplayHasLampTotalRunTime displayHasLampTotalRunTime, Action<DisplayPropertyViewModel> propertyChangedCallback) : base(TranslationManager.Instance.GetString("TotalLampRunningTimePropertyTitle"), propertyChangedCallback)
        {
            if (displayHasLampTotalRunTime == null)
                throw new ArgumentNullException(nameof(displayHasLampTotalRunTime));

            _displayHasLampTotalRunTime = displayHasLampTotalRunTime;
        }

        /// <summary>
        /// The lamp running time can never be written, so this is always read-only.
        /// </summary>
        public override bool IsReadOnly => true;

        public override void DisplayPropertyChanged(string propertyName)
        {
            if (IsAutoUpdate)
            {
                // A null name means any property may have changed; a matching name limits re-reads
                // to the lamp run time.
                if (propertyName == null || propertyName == nameof(_displayHasLampTotalRunTime.LampTotalRunTime))
                {
                    ReadFromDisplayInternal();
                }
            }
        }

        ///<inheritdoc cref="DisplayPropertyViewModel.UpdateInternal"/>
        protected override void UpdateInternal()
        {
            // Updating only re-reads, because there is no write path.
            ReadFromDisplayInternal();
        }

        ///<inheritdoc cref="DisplayPropertyViewModel.ReadFromDisplayInternal"/>
        protected override void ReadFromDisplayInternal()
        {
            // SetValue stores the display's value without going through the public Value setter.
            SetValue(_displayHasLampTotalRunTime.LampTotalRunTime);
        }
    }
}
