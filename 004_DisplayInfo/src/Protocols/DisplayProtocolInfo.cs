using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace DisplayInfo.Protocols
{
    /// <summary>
    /// A protocol's name and the links it can use.
    /// </summary>
    [DataContract]
    public sealed class DisplayProtocolInfo
    {
        public DisplayProtocolInfo(string name, IEnumerable<DisplayConnectivityInfo> connectivityInfo)
        {
            Name = name;
            _connectivityInfo = connectivityInfo.ToList();
        }

        [DataMember]
        public string Name { get; private set; }

        public IReadOnlyList<DisplayConnectivityInfo> ConnectivityInfo => _connectivityInfo;

        /// <summary>
        /// Returns null when the protocol cannot use that kind of link.
        /// </summary>
        public DisplayConnectivityInfo GetConnectivityInfo(ConnectionInfoType connectionType)
        {
            return _connectivityInfo.FirstOrDefault(info => info.ConnectionType == connectionType);
        }

        public override string ToString()
        {
            return Name;
        }

        [DataMember]
        private List<DisplayConnectivityInfo> _connectivityInfo;
    }

    /// <summary>
    /// One kind of link a protocol can use: its default settings and the arguments it expects.
    /// </summary>
    [DataContract]
    public sealed class DisplayConnectivityInfo
    {
        /// <param name="isDaisyChainable">True when several displays share one link and are told
        /// apart by an id argument.</param>
        public DisplayConnectivityInfo(ConnectionInfoType connectionType, DisplayConnectionInfo defaultConnectionInfo,
            bool isDaisyChainable = false, params ExpectedConnectionArgument[] expectedConnectionArguments)
        {
            ConnectionType = connectionType;
            DefaultConnectionInfo = defaultConnectionInfo;
            IsDaisyChainable = isDaisyChainable;
            _expectedConnectionArguments = expectedConnectionArguments.ToList();
        }

        [DataMember]
        public ConnectionInfoType ConnectionType { get; private set; }

        [DataMember]
        public DisplayConnectionInfo DefaultConnectionInfo { get; private set; }

        [DataMember]
        public bool IsDaisyChainable { get; private set; }

        public IReadOnlyList<ExpectedConnectionArgument> ExpectedConnectionArguments => _expectedConnectionArguments;

        [DataMember]
        private List<ExpectedConnectionArgument> _expectedConnectionArguments;
    }

    /// <summary>
    /// A named argument a protocol reads from the connection info, such as "Display Id" (int).
    /// </summary>
    [DataContract]
    public sealed class ExpectedConnectionArgument
    {
        public ExpectedConnectionArgument(string name, Type type)
        {
            Name = name;
            _typeName = type.AssemblyQualifiedName;
        }

        [DataMember]
        public string Name { get; private set; }

        public Type Type => Type.GetType(_typeName);

        [DataMember]
        private string _typeName;
    }
}
