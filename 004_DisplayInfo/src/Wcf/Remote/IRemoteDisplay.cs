using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace DisplayInfo.Wcf.Remote
{
    /// <summary>
    /// The members of displays connected on another machine, each display named by the id its
    /// connection gave. Values cross as the types <see cref="DisplayProxy"/> gives them (known
    /// types on each operation, as the operations of derived contracts need them).
    /// </summary>
    [ServiceContract]
    public interface IRemoteDisplay
    {
        /// <summary>
        /// Full names of the <c>IDisplayHas*</c> interfaces the display implements.
        /// </summary>
        [OperationContract]
        List<string> GetInterfaceTypes(int displayId);

        /// <summary>
        /// The value of a property; false and null when the display has no such property.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(nameof(DisplayProxy.GetKnownTypes), typeof(DisplayProxy))]
        Tuple<bool, object> GetMember(int displayId, string name);

        /// <summary>
        /// False when the display has no such settable property.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(nameof(DisplayProxy.GetKnownTypes), typeof(DisplayProxy))]
        bool SetMember(int displayId, string name, object value);

        /// <summary>
        /// Calls a method and gives its result; false and null when the display has no such method.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(nameof(DisplayProxy.GetKnownTypes), typeof(DisplayProxy))]
        Tuple<bool, object> InvokeMember(int displayId, string name, object[] args);

        /// <summary>
        /// The caller no longer uses the display.
        /// </summary>
        [OperationContract]
        void DisposeDisplay(int displayId);
    }
}
