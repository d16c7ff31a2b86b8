using System;

namespace DisplayInfo.Controls.ViewModels.Properties
{
    /// <summary>
    /// Display property that has a maximum or minimum value (e.g. sound volume can be anything from 0 to 100)
    /// </summary>
    /// <typeparam name="T">The underlying type (usually a numeric type)</typeparam>
    public abstract class DisplayRangedPropertyViewModel<T> : DisplayPropertyViewModel<T> where T : IComparable<T>
    {
        /// <summary>
        /// The maximum value for this property (inclusive)
        /// </summary>
        public abstract T MaxValue { get; }

        /// <summary>
        /// The minimum value for this property (inclusive)
        /// </summary>
        public abstract T MinValue { get; }

        /// <summary>
        /// Gets or sets the value of this property
        /// </summary>
        public override T Value
        {
            get
            {
                return base.Value;
            }

            set
            {
                // Range is checked before the base setter runs, so an out-of-range value never
                // reaches the stored value or change notification.
                ThrowIfOutsideRange(value);

                base.Value = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of <see cref="DisplayRangedPropertyViewModel{T}"/>
        /// </summary>
        /// <param name="propertyName">The name that shows up as the form label for this property</param>
        /// <param name="propertyChangedCallback">Callback which is called whenever our writing operation causes the display to change its property</param>
        protected DisplayRangedPropertyViewModel(string propertyName, Action<DisplayPropertyViewModel> propertyChangedCallback) : base(propertyName, propertyChangedCallback)
        {
        }

        /// <summary>
        /// Sets the new value of this property
        /// </summary>
        /// <param name="newValue">The new value to set</param>
        protected override void SetValue(T newValue)
        {
            // Values read from the display pass the same check, so a display reporting an
            // out-of-range value makes the read throw.
            ThrowIfOutsideRange(newValue);

            base.SetValue(newValue);
        }

        /// <summary>
        /// Throws an <see cref="ArgumentOutOfRangeException"/> if the value is bigger than <see cref="MaxValue"/> or smaller than <see cref="MinValue"/>
        /// </summary>
        /// <param name="value"></param>
        protected virtual void ThrowIfOutsideRange(T value)
        {
            // Both bounds are inclusive: with MinValue 0 and MaxValue 100, both 0 and 100 pass,
            // while 101 and -1 throw.
            if (value.CompareTo(MaxValue) > 0)
                throw new ArgumentOutOfRangeException("value");
            else if (value.CompareTo(MinValue) < 0)
                throw new ArgumentOutOfRangeException("value");
        }
    }
}
