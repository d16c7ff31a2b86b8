using System;

namespace DisplayInfo.Controls.ViewModels.Properties
{
    /// <summary>
    /// Display property holding one value of type <typeparamref name="T"/>
    /// </summary>
    /// <typeparam name="T">The type of the value</typeparam>
    public abstract class DisplayPropertyViewModel<T> : DisplayPropertyViewModel
    {
        private T _value;

        /// <summary>
        /// Initializes a new instance of <see cref="DisplayPropertyViewModel{T}"/>
        /// </summary>
        /// <param name="propertyName">The name that shows up as the form label for this property</param>
        /// <param name="propertyChangedCallback">Callback which is called whenever the user changes the value of this property</param>
        protected DisplayPropertyViewModel(string propertyName, Action<DisplayPropertyViewModel> propertyChangedCallback) : base(propertyName, propertyChangedCallback)
        {
        }

        /// <summary>
        /// Gets or sets the value; a changed value set here is reported through the property changed callback
        /// </summary>
        public virtual T Value
        {
            get { return _value; }

            set
            {
                if (ChangeAndNotify(ref _value, value))
                    InvokePropertyChangedCallback();
            }
        }

        /// <summary>
        /// Stores a value read from the display, without invoking the property changed callback
        /// </summary>
        /// <param name="newValue">The new value</param>
        protected virtual void SetValue(T newValue)
        {
            ChangeAndNotify(ref _value, newValue, nameof(Value));
        }
    }
}
