using System.Collections.Generic;
using System.Linq;
using Diagnostics.Sdk.Alarms;

namespace Diagnostics.Sdk.Validation
{
    /// <summary>
    /// The result of validating a field, or of a whole view model and everything below it.
    /// </summary>
    public sealed class ValidationResult
    {
        #region Constructors

        public ValidationResult(ValidationStatus status)
            : this(status, null)
        {
        }

        public ValidationResult(ValidationStatus status, string message)
            : this(ValidationRule.Okay, status, message)
        {
        }

        public ValidationResult(ValidationRule rule, ValidationStatus status, string message)
        {
            Rule = rule;
            Status = status;
            Message = message;
            InnerResults = new ValidationResult[0];
        }

        /// <summary>
        /// Combines the results of a view model's fields and children; it takes the status, rule
        /// and message of the worst of them.
        /// </summary>
        /// <param name="source">Where the inner results were found, or null when it is the source of the parent.</param>
        /// <param name="innerResults">The results to combine.</param>
        public ValidationResult(AlarmSource source, IEnumerable<ValidationResult> innerResults)
            : this(ValidationStatus.Okay)
        {
            Source = source;
            InnerResults = innerResults.ToList();
            var worst = InnerResults.OrderByDescending(result => result.Status).FirstOrDefault();
            if (worst != null)
            {
                Rule = worst.Rule;
                Status = worst.Status;
                Message = worst.Message;
            }
        }

        #endregion

        #region Properties

        public ValidationRule Rule { get; }

        public ValidationStatus Status { get; }

        public string Message { get; }

        /// <summary>
        /// Gets where a combined result was found; null for a single field's result.
        /// </summary>
        public AlarmSource Source { get; }

        /// <summary>
        /// Gets the results combined into this one; empty for a single field's result.
        /// </summary>
        public IReadOnlyList<ValidationResult> InnerResults { get; }

        #endregion
    }
}
