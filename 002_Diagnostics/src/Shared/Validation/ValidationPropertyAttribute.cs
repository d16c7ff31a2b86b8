using System;

namespace Diagnostics.Shared.Validation
{
    /// <summary>
    /// Marks the backing field of a property whose validated field has another name: a change of
    /// the property (the field's name without its leading underscores, capitalised) re-runs the
    /// validator of that name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ValidationPropertyAttribute : Attribute
    {
        public ValidationPropertyAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        /// <summary>
        /// Gets the name of the validated field.
        /// </summary>
        public string PropertyName { get; }
    }
}
