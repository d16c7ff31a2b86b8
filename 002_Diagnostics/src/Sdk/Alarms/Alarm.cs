using System.Runtime.Serialization;
using Diagnostics.Sdk.Validation;

namespace Diagnostics.Sdk.Alarms
{
    /// <summary>
    /// A problem found by validation: the rule that failed, how bad it is, and where it was found.
    /// </summary>
    [DataContract]
    public sealed class Alarm
    {
        public Alarm(AlarmSource source, ValidationRule validationRule, ValidationStatus validationStatus, string message)
        {
            Source = source;
            ValidationRule = validationRule;
            ValidationStatus = validationStatus;
            Message = message;
        }

        [DataMember]
        public AlarmSource Source { get; private set; }

        [DataMember]
        public ValidationRule ValidationRule { get; private set; }

        [DataMember]
        public ValidationStatus ValidationStatus { get; private set; }

        [DataMember]
        public string Message { get; private set; }
    }
}
