using Diagnostics.Sdk.Validation;

namespace Diagnostics.Shared.Validation.Rules
{
    /// <summary>
    /// The result a validation rule gives when it fails, and whether the rule is enabled.
    /// </summary>
    public sealed class ValidationResultTemplate
    {
        /// <summary>
        /// Constructs an empty template (for XML serialisation).
        /// </summary>
        public ValidationResultTemplate()
        {
        }

        public ValidationResultTemplate(ValidationRule rule, ValidationStatus status, string message, bool isEnabled)
        {
            Rule = rule;
            Status = status;
            Message = message;
            IsEnabled = isEnabled;
        }

        public ValidationRule Rule { get; set; }

        public ValidationStatus Status { get; set; }

        public string Message { get; set; }

        public bool IsEnabled { get; set; }

        /// <summary>
        /// Creates the result of this rule; a disabled rule gives an Okay result.
        /// </summary>
        public ValidationResult CreateValidationResult()
        {
            return IsEnabled
                ? new ValidationResult(Rule, Status, Message)
                : new ValidationResult(Rule, ValidationStatus.Okay, null);
        }
    }
}
