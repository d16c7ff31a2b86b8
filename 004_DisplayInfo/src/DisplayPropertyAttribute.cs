using System;

namespace DisplayInfo
{
    /// <summary>
    /// Marks a display property, with its value range or the member that lists its allowed values.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DisplayPropertyAttribute
        : Attribute
    {
        public DisplayPropertyAttribute()
        { }

        public DisplayPropertyAttribute(float minimum, float maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public float? Minimum { get; }

        public float? Maximum { get; }

        /// <summary>
        /// Name of the member holding the allowed values.
        /// </summary>
        public string ValueSource { get; set; }
    }
}
