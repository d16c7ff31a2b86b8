using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using DisplayInfo.Controls.Commands;

namespace DisplayInfo.Controls.Converters
{
    /// <summary>
    /// A data converter for internationalizing enumeration values. Only mappings explicitly specified through XAML are translated.
    /// </summary>
    [ContentProperty("Values")]
    public sealed class TranslatableEnumsConverter : IValueConverter
    {
        #region Constructor
        /// <summary>
        /// The default constructor.
        /// </summary>
        public TranslatableEnumsConverter()
        {
            // Starts empty so that XAML content elements can be added to it directly, since the
            // class is marked with ContentProperty("Values").
            Values = new List<TranslatableEnumValue>();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Available mappings to be used when converting values.
        /// </summary>
        public List<TranslatableEnumValue> Values { get; set; }
        #endregion

        #region Public methods
        /// <summary>
        /// Accepts an enum Type (all members), any IEnumerable (each item) or a single value. The
        /// parameter "DisplayOnly" or "ValueOnly" picks which half of each pair is returned.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var parameters = parameter as string;
            var enumType = value as Type;

            // Special case if the value is an enumeration type.
            if (enumType != null)
            {
                // Any non-enum Type is rejected here rather than being treated as a single value
                // to map.
                if (!enumType.IsEnum)
                    throw new ArgumentException("Expected an enumeration type", "value");

                // Enum.GetValues returns the members in underlying-value order, so the resulting
                // list follows that order and not the order of the mappings.
                return ExtractDesiredValues(PerformMappings(Enum.GetValues(enumType)), parameters);
            }

            // Try to convert the value assuming it is an enumerable type.
            var enumerable = value as System.Collections.IEnumerable;
            // A string is itself IEnumerable, so a string value is mapped character by character
            // here, not as one value.
            if (enumerable != null)
                return ExtractDesiredValues(PerformMappings(enumerable), parameters);

            // Try to convert the value as if it were a single value.
            return ExtractDesiredValues(PerformMapping(value), parameters);
        }

        /// <summary>
        /// Returns the input unchanged, so a two-way binding writes back whatever the target held,
        /// for example a display label or a TranslatedEnumValue.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value; // We are not supporting this method as no known uses exist yet.
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Any parameter other than the two exact, case-sensitive keywords, including null, returns
        /// the list of pairs itself.
        /// </summary>
        private object ExtractDesiredValues(List<TranslatedEnumValue> source, string parameters)
        {
            if (parameters == "DisplayOnly")
                return source.Select(value => value.Display).ToList();

            if (parameters == "ValueOnly")
                return source.Select(value => value.Value).ToList();

            return source;
        }

        /// <summary>
        /// A single value with no mapping arrives here as null, and null is returned for it
        /// whatever the parameter.
        /// </summary>
        private object ExtractDesiredValues(TranslatedEnumValue source, string parameters)
        {
            if (parameters == "DisplayOnly")
                return source?.Display;

            if (parameters == "ValueOnly")
                return source?.Value;

            return source;
        }

        private List<TranslatedEnumValue> PerformMappings(System.Collections.IEnumerable enumeration)
        {
            var result = new List<TranslatedEnumValue>();
            // Unmapped items are dropped, so a list of three enum members with two mappings gives
            // two entries, and no mappings gives an empty list.
            foreach (var value in enumeration)
            {
                var translated = PerformMapping(value);
                if (translated != null)
                    result.Add(translated);
            }
            return result;
        }

        private TranslatedEnumValue PerformMapping(object from)
        {
            // The first matching mapping wins, so a duplicate From later in Values is never used.
            foreach (var mapping in Values)
            {
                // The comparison is From.Equals(from), so a mapping with a null From throws. A
                // XAML string From does not equal a boxed enum member, so From must be the enum
                // value itself.
                if (mapping.From.Equals(from))
                    return new TranslatedEnumValue(mapping.To, from);
            }
            return null;
        }
        #endregion
    }

    /// <summary>
    /// Represents both the original value and the translated value to be displayed to the user.
    /// </summary>
    public sealed class TranslatedEnumValue
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        /// <param name="display">The display value.</param>
        /// <param name="value">The original value.</param>
        public TranslatedEnumValue(object display, object value)
        {
            Display = display;
            Value = value;
        }

        /// <summary>
        /// The value shown in the view.
        /// </summary>
        public object Display { get; set; }

        /// <summary>
        /// The original value of the enum.
        /// </summary>
        public object Value { get; set; }
    }

    /// <summary>
    /// Represents a mapping between an enumeration value and a string.
    /// </summary>
    public sealed class TranslatableEnumValue
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public TranslatableEnumValue()
        {
        }

        /// <summary>
        /// A constructor that allows you to set both enumeration values.
        /// </summary>
        /// <param name="from">The original value.</param>
        /// <param name="to">The new, mapped value.</param>
        public TranslatableEnumValue(object from, object to)
        {
            From = from;
            To = to;
        }

        /// <summary>
        /// The value to map from. This is usually an enumeration, but could be any other data type.
        /// </summary>
        public object From { get; set; }

        /// <summary>
        /// The value to map to. This is usually an enumeration, but could be any other data type.
        /// </summary>
        public object To { get; set; }
    }
}
