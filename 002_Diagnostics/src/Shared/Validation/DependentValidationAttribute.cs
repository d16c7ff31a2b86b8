using System;

namespace Diagnostics.Shared.Validation
{
    /// <summary>
    /// Marks a property whose change also re-runs the validator of another property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class DependentValidationAttribute : Attribute
    {
        public DependentValidationAttribute(Type owner, string dependentProperty)
        {
            Owner = owner;
            DependentProperty = dependentProperty;
        }

        /// <summary>
        /// Gets the type that declares the dependent property.
        /// </summary>
        public Type Owner { get; }

        /// <summary>
        /// Gets the name of the property to validate again.
        /// </summary>
        public string DependentProperty { get; }
    }
}
