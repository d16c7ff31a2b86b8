using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;
using DisplayInfo.Protocols.Connections;
using DisplayInfo.Utilities;

namespace DisplayInfo
{
    /// <summary>
    /// How to reach a display: a TCP or serial link plus protocol arguments such as "Display Id".
    /// </summary>
    [DataContract]
    [KnownType(typeof(TcpDisplayConnectionInfo))]
    [KnownType(typeof(SerialDisplayConnectionInfo))]
    public abstract class DisplayConnectionInfo
    {
        protected DisplayConnectionInfo(IDictionary<string, string> additionalParameters)
        {
            _additionalParameters = additionalParameters == null
                ? new Dictionary<string, string>()
                : new Dictionary<string, string>(additionalParameters);
        }

        public abstract ConnectionInfoType ConnectionType { get; }

        public IDictionary<string, string> AdditionalParameters => _additionalParameters;

        /// <summary>
        /// Returns the argument converted to <typeparamref name="T"/> (invariant culture), or the
        /// default when it is not given.
        /// </summary>
        public T GetParameterOrDefault<T>(string name, T defaultValue)
        {
            string value;
            return _additionalParameters.TryGetValue(name, out value) ? (T)value.Parse(typeof(T)) : defaultValue;
        }

        public void SetParameter(string name, string value)
        {
            _additionalParameters[name] = value;
        }

        /// <summary>
        /// Acquires the shared link from the manager; it goes back with
        /// <see cref="IConnectionManager.Release"/>.
        /// </summary>
        public abstract IConnection CreateConnection(IConnectionManager connectionManager);

        [DataMember]
        private Dictionary<string, string> _additionalParameters;
    }

    [DataContract]
    public sealed class TcpDisplayConnectionInfo
        : DisplayConnectionInfo
    {
        public TcpDisplayConnectionInfo(IPAddress address, int port, Dictionary<string, string> additionalParameters = null)
            : this(address.ToString(), port, additionalParameters)
        { }

        public TcpDisplayConnectionInfo(string host, int port, Dictionary<string, string> additionalParameters)
            : base(additionalParameters)
        {
            Host = host;
            Port = port;
        }

        public override ConnectionInfoType ConnectionType => ConnectionInfoType.TcpIp;

        /// <summary>
        /// Host name or address as given.
        /// </summary>
        [DataMember]
        public string Host { get; private set; }

        [DataMember]
        public int Port { get; private set; }

        /// <summary>
        /// The address the host resolves to.
        /// </summary>
        public IPAddress Address => NetworkUtilities.GetIpFromHost(Host);

        public override IConnection CreateConnection(IConnectionManager connectionManager)
        {
            return connectionManager.AquireTcpClient(Host, Port);
        }

        /// <summary>
        /// As <see cref="CreateConnection(IConnectionManager)"/>, with the display's hardware
        /// address known beforehand (to wake it).
        /// </summary>
        public IConnection CreateConnection(IConnectionManager connectionManager, PhysicalAddress macAddress)
        {
            return connectionManager.AquireTcpClient(Host, Port, macAddress);
        }
    }

    [DataContract]
    public sealed class SerialDisplayConnectionInfo
        : DisplayConnectionInfo
    {
        /// <summary>
        /// 9600 baud, 8 data bits, no parity, one stop bit, no handshake.
        /// </summary>
        public SerialDisplayConnectionInfo(string portName)
            : this(portName, 9600, Parity.None, 8, StopBits.One, Handshake.None)
        { }

        public SerialDisplayConnectionInfo(string portName, int baud, Parity parity, int dataBits, StopBits stopBits,
            Handshake handshake, Dictionary<string, string> additionalParameters = null)
            : base(additionalParameters)
        {
            PortName = portName;
            Baud = baud;
            Parity = parity;
            DataBits = dataBits;
            StopBits = stopBits;
            Handshake = handshake;
        }

        /// <summary>
        /// The first serial port of this machine, or null when it has none.
        /// </summary>
        public static string DefaultPortName => SerialPort.GetPortNames().OrderBy(name => name).FirstOrDefault();

        public override ConnectionInfoType ConnectionType => ConnectionInfoType.Serial;

        [DataMember]
        public string PortName { get; private set; }

        [DataMember]
        public int Baud { get; private set; }

        [DataMember]
        public Parity Parity { get; private set; }

        [DataMember]
        public int DataBits { get; private set; }

        [DataMember]
        public StopBits StopBits { get; private set; }

        [DataMember]
        public Handshake Handshake { get; private set; }

        public override IConnection CreateConnection(IConnectionManager connectionManager)
        {
            return connectionManager.AquireSerialPort(PortName, Baud, Parity, DataBits, StopBits, Handshake);
        }
    }
}
