using System;
using System.Runtime.Serialization;

namespace Diagnostics.Shared
{
    /// <summary>
    /// The detail of a fault that a diagnostics server sends when serving a call failed.
    /// </summary>
    [DataContract]
    public sealed class DiagnosticSuiteFault
    {
        public DiagnosticSuiteFault(Exception exception)
        {
            ExceptionType = exception.GetType().FullName;
            Message = exception.Message;
        }

        [DataMember]
        public string ExceptionType { get; private set; }

        [DataMember]
        public string Message { get; private set; }
    }
}
