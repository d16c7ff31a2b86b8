using System;

namespace DisplayInfo.Protocols.Reflection
{
    /// <summary>
    /// Marks a class as a display protocol.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DisplayProtocolAttribute
        : Attribute
    { }
}
