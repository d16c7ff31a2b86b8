using System;
using DisplayInfo.Resources;

namespace DisplayInfo.Controls.ViewModels.Properties
{
    /// <summary>
    /// <see cref="DisplayPropertyViewModel"/> for determening the read-only total running time of a display
    /// </summary>
    [DisplayPropertyViewModel(typeof(IDisplayHasTotalRunningTime))]
    public sealed class DisplayTotalRunningTimeViewModel : DisplayPropertyViewModel<TimeSpan>
    {
        private readonly IDisplayHasTotalRunningTime _displayHasTotalRunningTime;

        /// <summary>
        /// Initializes a new instance of <see cref="DisplayTotalRunningTimeViewModel"/>
        /// </summary>
        /// <param name="displayHasTotalRunningTime">The display instance</param>
        /// <param name="propertyChangedCallback">The callback invoked when our value changes</param>
        public DisplayTotalRunningTimeViewModel(IDisplayHasTotalRunningTime displayHasTotalRunningTime, Action<DisplayPropertyViewModel> propertyChangedCallback) : base(TranslationManager.Instance.GetString("TotalRunningTimePropertyTitle"), propertyChangedCallback)
        {
            if (displayHasTotalRunningTime == null)
                throw new ArgumentNullException(nameof(displayHasTotalRunningTime));

            _displayHasTotalRunningTime = displayHasTotalRunningTime;
        }

        /// <summary>
        /// The total running time can never be written, so this is always read-only.
        /// </summary>
        public override bool IsReadOnly => true;

        public override void DisplayPropertyChanged(string propertyName)
        {
            if (IsAutoUpdate)
            {
                // A null name means any property may have changed; a matching name limits re-reads
                // to the total running time.
                if (propertyName == null || propertyName == nameof(_displayHasTotalRunningTime.TotalRunningTime))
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
            SetValue(_displayHasTotalRunningTime.TotalRunningTime);
        }
    }
}
