using System.Collections.Generic;

namespace Diagnostics.Shared.Validation.Rules
{
    /// <summary>
    /// The validation rules as saved in the settings file.
    /// </summary>
    public sealed class ValidationRuleDatabase
    {
        public ValidationRuleDatabase()
        {
            Rules = new List<ValidationResultTemplate>();
        }

        public List<ValidationResultTemplate> Rules { get; set; }
    }
}
