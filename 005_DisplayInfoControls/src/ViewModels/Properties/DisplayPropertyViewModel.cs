using System;

namespace DisplayInfo.Controls.ViewModels.Properties
{
    /// <summary>
    /// Base of the view models that show one display property as a row of
    /// <see cref="DisplayPropertiesList"/>. The overview reads, writes and polls each row through
    /// the public methods; a subclass supplies the parts it supports.
    /// </summary>
    public abstract class DisplayPropertyViewModel : ViewModel
    {
        private readonly Action<DisplayPropertyViewModel> _propertyChangedCallback;

        /// <summary>
        /// Initializes a new instance of <see cref="DisplayPropertyViewModel"/>
        /// </summary>
        /// <param name="propertyName">The name that shows up as the form label for this property</param>
        /// <param name="propertyChangedCallback">Callback which is called whenever the user changes the value of this property</param>
        protected DisplayPropertyViewModel(string propertyName, Action<DisplayPropertyViewModel> propertyChangedCallback)
        {
            PropertyName = propertyName;
            _propertyChangedCallback = propertyChangedCallback;
        }

        /// <summary>
        /// Gets the name that shows up as the form label for this property
        /// </summary>
        public string PropertyName { get; }

        /// <summary>
        /// Gets whether the property can only be shown, not written to the display
        /// </summary>
        public abstract bool IsReadOnly { get; }

        /// <summary>
        /// Gets or sets whether the property follows the display's changes and the overview's polling
        /// </summary>
        public bool IsAutoUpdate { get; set; }

        /// <summary>
        /// Called when the display reports a changed property (null: any property may have changed).
        /// </summary>
        /// <param name="propertyName">The name of the display's property</param>
        public virtual void DisplayPropertyChanged(string propertyName)
        {
        }

        /// <summary>
        /// Reads the property's value from the display.
        /// </summary>
        public void ReadFromDisplay()
        {
            ReadFromDisplayInternal();
        }

        /// <summary>
        /// Writes the property's value to the display; a read-only property writes nothing.
        /// </summary>
        public void WriteToDisplay()
        {
            if (!IsReadOnly)
                WriteToDisplayInternal();
        }

        /// <summary>
        /// Called by the overview's poll thread every second; does nothing unless <see cref="IsAutoUpdate"/> is set.
        /// </summary>
        public void Update()
        {
            if (IsAutoUpdate)
                UpdateInternal();
        }

        /// <summary>
        /// Reads the value from the display.
        /// </summary>
        protected virtual void ReadFromDisplayInternal()
        {
        }

        /// <summary>
        /// Writes the value to the display.
        /// </summary>
        protected virtual void WriteToDisplayInternal()
        {
        }

        /// <summary>
        /// Refreshes what the poll thread should refresh.
        /// </summary>
        protected virtual void UpdateInternal()
        {
        }

        /// <summary>
        /// Tells the owner that the user changed this property's value.
        /// </summary>
        protected void InvokePropertyChangedCallback()
        {
            _propertyChangedCallback?.Invoke(this);
        }
    }
}
