using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using DisplayInfo.Controls.Utilities;

namespace DisplayInfo.Controls.Converters
{
    /// <summary>
    /// Converts a boolean into one of two configured values (optionally inverted through the "Inverted" parameter)
    /// </summary>
    public class BaseBoolConverter : IValueConverter
    {
        private readonly object _trueValue;
        private readonly object _falseValue;

        /// <summary>
        /// The two values are returned as given; no type check is made against the binding target.
        /// </summary>
        public BaseBoolConverter(object trueVal, object falseVal)
        {
            _trueValue = trueVal;
            _falseValue = falseVal;
        }

        #region IValueConverter Members

        /// <summary>
        /// Returns the Visibility based on a boolean for the Visibility parameter -- with a passed in boolean supporting a 
        /// "Normal" and "Inverted" option for parameter.  If the parameter is blank or missing, normal is assumed.  If inverted is 
        /// specified, then call is made to re-high the boolean value passed in before making the conversion to visibility value.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "We can't help what we receive in this method")]
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null input maps to the false value, and the inverted parameter does not apply to
            // it.
            if (value == null)
            {
                // most controls will call us with a null value.
                return _falseValue;
            }

            // Any non-bool value throws instead of falling back to a default.
            if (!(value is bool))
            {
                throw new InvalidOperationException();
            }

            bool b = (bool)value;

            // is the caller requesting an inverted interpretation of this value?
            string parameterStr = parameter as string;
            if (parameter != null)
            {
                // Only the exact strings "inverted" and "Inverted" flip the value; any other
                // parameter is ignored.
                if (parameterStr == "inverted" || parameterStr == "Inverted")
                {
                    b = !b;
                }
            }

            // convert the boolean value into the appropriate constant
            // value to return for the visibility property.

            if (b == false)
            {
                return _falseValue;
            }
            else
            {
                return _trueValue;
            }
        }

        ///<inheritdoc cref="IValueConverter.ConvertBack(object, Type, object, CultureInfo)"/>
        [SuppressMessage("Microsoft.Design", "CA1408:DoNotUseEqualsWithValueTypes", Justification = "We know these aren't value types")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "We know these aren't value types")]
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack of null gives false.
            if (value == null)
            {
                return false;
            }

            // False can mean two things in this situation.
            if (value.Equals(_falseValue))
            {
                return false;
            }
            // True can mean two things in this situation.
            else
            {
                return true;
            }
        }

        #endregion
    }
    public sealed class BoolToVisibilityConverter : BaseBoolConverter
    {
        /// <summary>
        /// Here false maps to Collapsed rather than Hidden, so a hidden element takes no layout
        /// space.
        /// </summary>
        public BoolToVisibilityConverter() : base(Visibility.Visible, Visibility.Collapsed) { }
    }
}
