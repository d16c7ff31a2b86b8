/*
 * Builds a display connection description from user-editable TCP or serial settings plus
 * protocol-specific arguments, and pushes every result to the callback given at construction.
 * Choosing a protocol limits which connection types are offered, reloads that protocol's argument
 * view models and applies its defaults. Each setter stores its value and then calls
 * RebuildConnectionInfo, so the callback fires on every edit. The callback receives null whenever
 * the current settings cannot form a valid connection, for example when the serial port chosen is
 * no longer present.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using DisplayInfo.Protocols;

namespace DisplayInfo.Controls.ViewModels
{
    internal sealed class ConnectionInfoGeneratorViewModel : ViewModel
    {
        public ConnectionInfoGeneratorViewModel(
            Action<DisplayProtocolInfo, DisplayConnectionInfo> updateConnectionInfoAction,
            IDisplayConnectionManager connectionManager)
        {
            // Both dependencies are checked first because every later step reads them; the
            // protocol list itself comes from the connection manager.
            if (updateConnectionInfoAction == null)
                throw new ArgumentNullException("updateConnectionInfoAction");

            if (connectionManager == null)
                throw new ArgumentNullException("connectionManager");

            _updateConnectionInfoAction = updateConnectionInfoAction;
            _connectionManager = connectionManager;

            ProtocolSpecificProperties = new ObservableCollection<ProtocolSpecificPropertyViewModel>();

            // Assigning the backing fields directly skips the setter chains, so nothing is rebuilt
            // or notified until the single RebuildConnectionInfo at the end. First() throws if the
            // manager knows no protocols.
            _selectedProtocol = Protocols.First();
            UpdateProtocolSpecificProperties();
            _infoType = ConnectionInfoType.TcpIp;

            _tcpHost = "192.168.100.39";
            _tcpPort = 15102;

            // FirstOrDefault leaves the port name null on a machine with no serial ports, and
            // RebuildSerialConnectionInfo then yields null.
            _serialPortName = SerialPortNames.FirstOrDefault();
            _serialBaudRate = 9600;
            _serialParity = Parity.None;
            _serialDataBits = 8;
            _serialStopBits = StopBits.One;
            _serialHandshake = Handshake.None;
            RebuildConnectionInfo();
        }

        private readonly Action<DisplayProtocolInfo, DisplayConnectionInfo> _updateConnectionInfoAction;
        private readonly IDisplayConnectionManager _connectionManager;

        #region Protocols
        /// <summary>
        /// Gets the collection of possible display protocols.
        /// </summary>
        public IReadOnlyList<DisplayProtocolInfo> Protocols
        {
            get { return _connectionManager.KnownProtocols; }
        }

        /// <summary>
        /// The actively selected protocol.
        /// </summary>
        public DisplayProtocolInfo SelectedProtocol
        {
            get { return _selectedProtocol; }
            set
            {
                // The order matters: argument view models are rebuilt for the new protocol before
                // the connection type is checked. Assigning through the ConnectionInfoType setter
                // runs its own update, defaults and rebuild. The defaults and rebuild here then
                // run once more for the final type.
                ChangeAndNotify(ref _selectedProtocol, value);
                UpdateProtocolSpecificProperties();

                // Example: if the protocol offers only Serial while TcpIp is selected, the type
                // switches to Serial. If the protocol offers no usable type, the old one stays.
                if (!ConnectionInfoTypes.Contains(ConnectionInfoType) && ConnectionInfoTypes.Any())
                    ConnectionInfoType = ConnectionInfoTypes.First();

                UseProtocolDefaults();
                RebuildConnectionInfo();

                // New protocol affects connection types.
                OnNamedPropertyChanged("ConnectionInfoTypes");
                // Raised even when the value did not change, so a selector bound to the replaced
                // list shows the current value again.
                OnNamedPropertyChanged("ConnectionInfoType");
            }
        }
        private DisplayProtocolInfo _selectedProtocol;

        /// <summary>
        /// Gets the collection of valid ConnectionInfoTypes based on the current protocol selection.
        /// </summary>
        public IReadOnlyList<ConnectionInfoType> ConnectionInfoTypes
        {
            // Computed on every read, which also queries the system's serial ports each time.
            get { return GetValidConnectionTypes(); }
        }

        /// <summary>
        /// The actively selected connection info type.
        /// </summary>
        public ConnectionInfoType ConnectionInfoType
        {
            get { return _infoType; }
            set
            {
                ChangeAndNotify(ref _infoType, value);
                UpdateProtocolSpecificProperties();
                UseProtocolDefaults();
                RebuildConnectionInfo();
            }
        }
        private ConnectionInfoType _infoType;

        /// <summary>
        /// Builds a list of ConnectionInfoTypes that are valid in the context of the selected protocol.
        /// </summary>
        private List<ConnectionInfoType> GetValidConnectionTypes()
        {
            var output = new List<ConnectionInfoType>();

            // An empty list here lets the SelectedProtocol setter keep the current type unchanged.
            if (SelectedProtocol == null)
                return output;

            foreach (var connectivityInfo in SelectedProtocol.ConnectivityInfo)
            {
                // Only add Serial if there are ports available.
                if (connectivityInfo.ConnectionType == ConnectionInfoType.Serial && !IsSerialValid())
                    continue;

                output.Add(connectivityInfo.ConnectionType);
            }

            return output;
        }
        #endregion

        #region Tcp
        public string TcpHost
        {
            get { return _tcpHost; }
            set
            {
                ChangeAndNotify(ref _tcpHost, value);
                RebuildConnectionInfo();
            }
        }
        private string _tcpHost;

        public ushort TcpPort
        {
            get { return _tcpPort; }
            set
            {
                ChangeAndNotify(ref _tcpPort, value);
                RebuildConnectionInfo();
            }
        }
        private ushort _tcpPort;

        /// <summary>
        /// Rebuilds the current TCP connection info.
        /// </summary>
        private TcpDisplayConnectionInfo RebuildTcpConnectionInfo()
        {
            // Null means no TCP connection can be built from the current settings.
            // RebuildConnectionInfo forwards that null to the callback.
            if (_infoType != ConnectionInfoType.TcpIp)
                return null;

            if (string.IsNullOrEmpty(_tcpHost))
                return null;

            return new TcpDisplayConnectionInfo(_tcpHost, _tcpPort, null);
        }
        #endregion

        #region Serial
        public IReadOnlyList<string> SerialPortNames
        {
            // Returns a new sorted snapshot on every read, so ports added or removed are seen the
            // next time it is read.
            get { return SerialPort.GetPortNames().OrderBy(x => x).ToList(); }
        }

        public string SerialPortName
        {
            get { return _serialPortName; }
            set
            {
                ChangeAndNotify(ref _serialPortName, value);
                RebuildConnectionInfo();
            }
        }
        private string _serialPortName;

        public int SerialBaudRate
        {
            get { return _serialBaudRate; }
            set
            {
                ChangeAndNotify(ref _serialBaudRate, value);
                RebuildConnectionInfo();
            }
        }
        private int _serialBaudRate;

        public Parity SerialParity
        {
            get { return _serialParity; }
            set
            {
                ChangeAndNotify(ref _serialParity, value);
                RebuildConnectionInfo();
            }
        }
        private Parity _serialParity;

        public int SerialDataBits
        {
            get { return _serialDataBits; }
            set
            {
                ChangeAndNotify(ref _serialDataBits, value);
                RebuildConnectionInfo();
            }
        }
        private int _serialDataBits;

        public StopBits SerialStopBits
        {
            get { return _serialStopBits; }
            set
            {
                ChangeAndNotify(ref _serialStopBits, value);
                RebuildConnectionInfo();
            }
        }
        private StopBits _serialStopBits;

        public Handshake SerialHandshake
        {
            get { return _serialHandshake; }
            set
            {
                ChangeAndNotify(ref _serialHandshake, value);
                RebuildConnectionInfo();
            }
        }
        private Handshake _serialHandshake;

        private bool IsSerialValid()
        {
            // Checks the system directly rather than the stored port name.
            return SerialPortNames.Any();
        }

        /// <summary>
        /// Rebuilds the current Serial connection info.
        /// </summary>
        private SerialDisplayConnectionInfo RebuildSerialConnectionInfo()
        {
            if (_infoType != ConnectionInfoType.Serial)
                return null;

            // The stored name must still appear among the current ports, so unplugging the
            // selected device makes the result null.
            if (string.IsNullOrEmpty(_serialPortName) || !SerialPortNames.Contains(_serialPortName))
                return null;

            return new SerialDisplayConnectionInfo(_serialPortName, _serialBaudRate, _serialParity, _serialDataBits,
                                                   _serialStopBits, _serialHandshake, null);
        }
        #endregion

        public ObservableCollection<ProtocolSpecificPropertyViewModel> ProtocolSpecificProperties { get; private set; }

        /// <summary>
        /// Updates the protocol specific view models.
        /// </summary>
        private void UpdateProtocolSpecificProperties()
        {
            // Clearing discards any values entered for the previous protocol or type;
            // UseProtocolDefaults refills them afterwards.
            ProtocolSpecificProperties.Clear();

            DisplayConnectivityInfo connectivityInfo = _selectedProtocol == null ? null : _selectedProtocol.GetConnectivityInfo(ConnectionInfoType);
            if (connectivityInfo == null)
                return;

            // Each argument view model is given RebuildConnectionInfo as a delegate.
            foreach (var argument in connectivityInfo.ExpectedConnectionArguments)
                ProtocolSpecificProperties.Add(new ProtocolSpecificPropertyViewModel(argument, RebuildConnectionInfo));
        }

        /// <summary>
        /// Sets our current values from the selected connection type's defaults.
        /// </summary>
        private void UseProtocolDefaults()
        {
            // Relies on UpdateProtocolSpecificProperties having already run for the same protocol
            // and type, because defaults are matched against the existing argument view models.
            DisplayConnectivityInfo connectivityInfo =
                _selectedProtocol == null ? null : _selectedProtocol.GetConnectivityInfo(ConnectionInfoType);
            if (connectivityInfo == null)
                return;

            foreach (KeyValuePair<string, string> kv in connectivityInfo.DefaultConnectionInfo.AdditionalParameters)
            {
                // Matching is by exact name; a default whose key has no argument view model is
                // ignored.
                ProtocolSpecificPropertyViewModel specific =
                    ProtocolSpecificProperties.FirstOrDefault(prop => prop.Name == kv.Key);
                if (specific != null)
                    specific.StringValue = kv.Value;
            }

            var defaultTCP = connectivityInfo.DefaultConnectionInfo as TcpDisplayConnectionInfo;
            if (defaultTCP != null)
            {
                // These assignments go through the public setters, so each one notifies and
                // rebuilds. Applying TCP defaults calls the callback twice, and applying serial
                // defaults calls it six times.
                TcpHost = defaultTCP.Address.ToString();
                TcpPort = (ushort)defaultTCP.Port;
                return;
            }

            var defaultSerial = connectivityInfo.DefaultConnectionInfo as SerialDisplayConnectionInfo;
            if (defaultSerial != null)
            {
                SerialPortName = defaultSerial.PortName;
                SerialBaudRate = defaultSerial.Baud;
                SerialParity = defaultSerial.Parity;
                SerialDataBits = defaultSerial.DataBits;
                SerialStopBits = defaultSerial.StopBits;
                SerialHandshake = defaultSerial.Handshake;
                return;
            }

            // Any default connection info that is neither TCP nor serial is treated as an error
            // rather than being ignored.
            throw new InvalidOperationException("Unknown default connection info type");
        }

        /// <summary>
        /// Builds new connection info based on the current properties.
        /// </summary>
        private void RebuildConnectionInfo()
        {
            // Connection types other than TcpIp or Serial leave this null.
            DisplayConnectionInfo connectionInfo = null;
            if (_infoType == ConnectionInfoType.TcpIp)
                connectionInfo = RebuildTcpConnectionInfo();
            else if (_infoType == ConnectionInfoType.Serial)
                connectionInfo = RebuildSerialConnectionInfo();

            if (connectionInfo != null)
            {
                // Protocol-specific arguments are set only on a connection that was actually
                // built. They are written by name onto the freshly created instance, so values
                // from an earlier build do not carry over.
                foreach (ProtocolSpecificPropertyViewModel property in ProtocolSpecificProperties)
                    connectionInfo.SetParameter(property.Name, property.StringValue);
            }

            // Called unconditionally, so the receiver must treat a null connection as settings
            // that are incomplete or invalid.
            _updateConnectionInfoAction(_selectedProtocol, connectionInfo);
        }
    }
}
