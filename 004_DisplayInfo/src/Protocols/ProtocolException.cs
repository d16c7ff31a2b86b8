using System;

namespace DisplayInfo.Protocols
{
    /// <summary>
    /// A display refused or could not carry out a request.
    /// </summary>
    [Serializable]
    public class ProtocolException
        : Exception
    {
        public ProtocolException(string message)
            : base(message)
        { }

        public ProtocolException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }

    /// <summary>
    /// A display's reply did not match the request.
    /// </summary>
    [Serializable]
    public class ProtocolResponseException
        : ProtocolException
    {
        public ProtocolResponseException(string message, bool incorrectACK = false)
            : base(message)
        {
            IncorrectACK = incorrectACK;
        }

        /// <summary>
        /// True when the display answered with a negative acknowledgement.
        /// </summary>
        public bool IncorrectACK { get; }
    }
}
