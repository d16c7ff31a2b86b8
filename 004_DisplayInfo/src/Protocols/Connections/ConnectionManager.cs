/*
 * Shares physical connections among callers by reference counting. Serial ports are tracked by
 * their full settings, and TCP clients by their resolved IP endpoint. An acquire either hands back
 * the existing connection, adding a reference, or asks the factory for a new one. Each acquire
 * must be matched by a release; only when RemoveReference reports true are the entries dropped, so
 * a later acquire creates a fresh connection. One lock guards every table, so concurrent acquires
 * for the same port or endpoint cannot both create a connection.
 */
using DisplayInfo.Utilities;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net;
using System.Net.NetworkInformation;

namespace DisplayInfo.Protocols.Connections
{
    public class ConnectionManager
        : BaseDisposable, IConnectionManager
    {
        /// <summary>
        /// Every read or write of the three dictionaries below happens under this lock.
        /// </summary>
        private readonly object _syncRoot;
        private readonly Dictionary<SerialPortData, ReferenceCounted<IConnection>> _openSerialPorts;
        /// <summary>
        /// Reverse map from a handed-out connection to its settings key, so ReleaseSerialPort can
        /// find the entry in _openSerialPorts from the connection alone.
        /// </summary>
        private readonly Dictionary<IConnection, SerialPortData> _serialPortData;
        private readonly Dictionary<EndPoint, ReferenceCounted<IConnection>> _openTcpClients;
        /// <summary>
        /// All new connections come from this factory; the parameterless constructor uses
        /// ConnectionFactory, and other factories can be injected instead.
        /// </summary>
        private readonly IConnectionFactory _connectionFactory;

        /// <summary>
        /// Struct equality compares all six fields, so the dictionary key matches only the exact
        /// settings used to open the port.
        /// </summary>
        private struct SerialPortData
        {
            public string PortName;
            public int BaudRate;
            public Parity Parity;
            public int DataBits;
            public StopBits StopBits;
            public Handshake Handshake;
        }

        public ConnectionManager()
            : this(new ConnectionFactory())
        { }

        public ConnectionManager(IConnectionFactory connectionFactory)
        {
            this._syncRoot = new object();
            this._openSerialPorts = new Dictionary<SerialPortData, ReferenceCounted<IConnection>>();
            this._serialPortData = new Dictionary<IConnection, SerialPortData>();
            this._openTcpClients = new Dictionary<EndPoint, ReferenceCounted<IConnection>>();
            this._connectionFactory = connectionFactory;
        }

        /// <summary>
        /// Only one set of settings is allowed per port name. For example, COM1 at 9600 followed by
        /// COM1 at 9600 returns the same object with two references, while COM1 at 19200 throws
        /// ProtocolException.
        /// </summary>
        public virtual IConnection AquireSerialPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits, Handshake handshake)
        {
            // An empty name also raises ArgumentNullException, not only null.
            if (string.IsNullOrEmpty(portName))
            {
                throw new ArgumentNullException(nameof(portName));
            }

            lock (_syncRoot)
            {
                var portData = new SerialPortData
                {
                    PortName = portName,
                    BaudRate = baudRate,
                    Parity = parity,
                    DataBits = dataBits,
                    StopBits = stopBits,
                    Handshake = handshake
                };

                ReferenceCounted<IConnection> referencedPort = null;
                SerialPortData? currentPortData = null;

                // The search matches by PortName alone, because the dictionary key includes the
                // settings and a direct lookup would miss a port that is open with different
                // options.
                foreach (var pair in _openSerialPorts)
                {
                    if (pair.Key.PortName == portName)
                    {
                        referencedPort = pair.Value;
                        currentPortData = pair.Key;
                        break;
                    }
                }

                if (referencedPort != null)
                {
                    if (currentPortData.Value.BaudRate != baudRate
                        || currentPortData.Value.Parity != parity
                        || currentPortData.Value.DataBits != dataBits
                        || currentPortData.Value.StopBits != stopBits
                        || currentPortData.Value.Handshake != handshake)
                    {
                        throw new ProtocolException("Serial port is already open with different options specified");
                    }

                    // The existing object is reused as it is; its settings were already checked to
                    // be identical.
                    referencedPort.AddReference();
                }
                else
                {
                    // Both maps are filled together so the forward and reverse entries always stay
                    // paired.
                    referencedPort = new ReferenceCounted<IConnection>(_connectionFactory.CreateSerialConnection(portName, baudRate, parity, dataBits, stopBits, handshake));
                    _openSerialPorts.Add(portData, referencedPort);
                    _serialPortData.Add(referencedPort.Object, portData);
                }

                return referencedPort.Object;
            }
        }

        public virtual void ReleaseSerialPort(IConnection serialPort)
        {
            if (serialPort == null)
            {
                throw new ArgumentNullException(nameof(serialPort));
            }

            lock (_syncRoot)
            {
                // A connection this manager did not hand out, or one that is already fully
                // released, is silently ignored.
                if (!_serialPortData.TryGetValue(serialPort, out var portData))
                {
                    return;
                }

                if (!_openSerialPorts.TryGetValue(portData, out var referencedPort))
                {
                    return;
                }

                // The maps are cleared only once RemoveReference reports true; earlier releases
                // just lower the count.
                if (referencedPort.RemoveReference())
                {
                    _serialPortData.Remove(serialPort);
                    _openSerialPorts.Remove(portData);
                }
            }
        }

        /// <summary>
        /// The key is the resolved IP and port, so two host names that resolve to the same address
        /// and port share one connection. The MAC address is used only when a new connection is
        /// created.
        /// </summary>
        public virtual IConnection AquireTcpClient(string remoteHost, int remotePort, PhysicalAddress macAddress = null)
        {
            if (string.IsNullOrEmpty(remoteHost))
            {
                throw new ArgumentNullException(nameof(remoteHost));
            }

            lock (_syncRoot)
            {
                var ipAddress = NetworkUtilities.GetIpFromHost(remoteHost);
                var endPoint = new IPEndPoint(ipAddress, remotePort);

                ReferenceCounted<IConnection> referencedClient;
                if (_openTcpClients.TryGetValue(endPoint, out referencedClient))
                {
                    referencedClient.AddReference();
                }
                else
                {
                    referencedClient = new ReferenceCounted<IConnection>(_connectionFactory.CreateTcpConnection(remoteHost, remotePort, macAddress));
                    _openTcpClients.Add(endPoint, referencedClient);
                }

                return referencedClient.Object;
            }
        }

        /// <summary>
        /// Resolves the host again to rebuild the key, so the release finds the entry only if the
        /// host resolves to the same address it did at acquire.
        /// </summary>
        public virtual void ReleaseTcpClient(string remoteHost, int remotePort)
        {
            if (string.IsNullOrEmpty(remoteHost))
            {
                throw new ArgumentNullException(nameof(remoteHost));
            }

            lock (_syncRoot)
            {
                var ipAddress = NetworkUtilities.GetIpFromHost(remoteHost);
                var endPoint = new IPEndPoint(ipAddress, remotePort);

                ReferenceCounted<IConnection> referencedClient;
                if (!_openTcpClients.TryGetValue(endPoint, out referencedClient))
                {
                    return;
                }

                if (referencedClient.RemoveReference())
                {
                    _openTcpClients.Remove(endPoint);
                }
            }
        }

        /// <summary>
        /// Dispatches on the runtime type, so one call releases either kind of connection.
        /// </summary>
        public virtual void Release(IConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if (connection is ITcpConnection tcpConnection)
            {
                this.ReleaseTcpClient(tcpConnection.RemoteHost, tcpConnection.RemotePort);
            }
            else if (connection is ISerialPortConnection serialConnection)
            {
                this.ReleaseSerialPort(serialConnection);
            }
            else if (connection is MonitoredConnection monitoredConnection)
            {
                // A MonitoredConnection is not itself tracked, so the release recurses into the
                // connection it wraps.
                this.Release(monitoredConnection.ProxyConnection);
            }
            else
            {
                throw new InvalidOperationException("Unknown connection type");
            }
        }

        /// <summary>
        /// On disposal the reference tables are emptied; the serial reverse map is left as it is.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (this.IsDisposed)
            {
                return;
            }
            if (isDisposing)
            {
                _openSerialPorts.Clear();
                _openTcpClients.Clear();
            }
            base.Dispose(isDisposing);
        }
    }
}
