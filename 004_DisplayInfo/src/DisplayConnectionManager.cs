using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DisplayInfo.Protocols;
using DisplayInfo.Protocols.Connections;
using DisplayInfo.Protocols.Implementations.Dummy;
using DisplayInfo.Protocols.Implementations.LG;
using DisplayInfo.Protocols.Implementations.Mitsubishi.SeriesLM55P2;
using DisplayInfo.Protocols.Implementations.Mitsubishi.SeriesLM55P3;
using DisplayInfo.Protocols.Implementations.Samsung.MDC;
using DisplayInfo.Utilities;

namespace DisplayInfo
{
    /// <summary>
    /// Connects to displays in this process: finds the protocol by name and hands it the
    /// connection info; the protocols share one <see cref="IConnectionManager"/>, so displays on
    /// one link share it.
    /// </summary>
    public sealed class DisplayConnectionManager
        : BaseDisposable, IDisplayConnectionManager
    {
        public DisplayConnectionManager()
            : this(new ConnectionStringFinder(), new ConnectionManager())
        { }

        public DisplayConnectionManager(IDisplayConnectionStringFinder connectionStringFinder, IConnectionManager connectionManager)
        {
            _connectionStringFinder = connectionStringFinder ?? throw new ArgumentNullException(nameof(connectionStringFinder));
            _connectionManager = connectionManager ?? throw new ArgumentNullException(nameof(connectionManager));
            _protocols = new List<BaseDisplayProtocol>
            {
                new DummyProtocol(),
                new SamsungMdcProtocol(connectionManager, new MacAddressCache()),
                new LGProtocol(connectionManager),
                new MitsubishiLm55P2SeriesProtocol(connectionManager),
                new MitsubishiLm55P3SeriesProtocol(connectionManager),
            };
        }

        public IReadOnlyList<DisplayProtocolInfo> KnownProtocols => _protocols.Select(protocol => protocol.ProtocolInfo).ToList();

        public bool IsScreenSupported(int screenIndex)
        {
            return _connectionStringFinder.IsScreenSupported(screenIndex);
        }

        public bool IsScreenConfigured(int screenIndex)
        {
            return _connectionStringFinder.IsScreenConfigured(screenIndex);
        }

        public IDisplay ConnectToDisplay(int screenIndex)
        {
            return ConnectToDisplay(_connectionStringFinder.GetConnectionString(screenIndex));
        }

        public IDisplay ConnectToDisplay(string connectionString)
        {
            return ConnectToDisplay(DisplayConnectionString.Parse(connectionString));
        }

        public IDisplay ConnectToDisplay(DisplayConnectionString connectionString)
        {
            return ConnectToDisplay(null, connectionString);
        }

        public IDisplay ConnectToDisplay(string protocol, string connectionString)
        {
            return ConnectToDisplay(protocol, DisplayConnectionString.Parse(connectionString));
        }

        /// <summary>
        /// A protocol given here wins over the one the connection string names.
        /// </summary>
        public IDisplay ConnectToDisplay(string protocol, DisplayConnectionString connectionString)
        {
            return ConnectToDisplay(protocol ?? connectionString.Protocol, connectionString.ConnectionInfo);
        }

        public IDisplay ConnectToDisplay(string protocol, DisplayConnectionInfo connectionInfo)
        {
            return GetProtocol(protocol).ConnectToDisplay(connectionInfo);
        }

        public Task<IDisplay> ConnectToDisplayAsync(int screenIndex)
        {
            return ConnectToDisplayAsync(_connectionStringFinder.GetConnectionString(screenIndex));
        }

        public Task<IDisplay> ConnectToDisplayAsync(string connectionString)
        {
            return ConnectToDisplayAsync(DisplayConnectionString.Parse(connectionString));
        }

        public Task<IDisplay> ConnectToDisplayAsync(DisplayConnectionString connectionString)
        {
            return ConnectToDisplayAsync(null, connectionString);
        }

        public Task<IDisplay> ConnectToDisplayAsync(string protocol, string connectionString)
        {
            return ConnectToDisplayAsync(protocol, DisplayConnectionString.Parse(connectionString));
        }

        public Task<IDisplay> ConnectToDisplayAsync(string protocol, DisplayConnectionString connectionString)
        {
            return ConnectToDisplayAsync(protocol ?? connectionString.Protocol, connectionString.ConnectionInfo);
        }

        public Task<IDisplay> ConnectToDisplayAsync(string protocol, DisplayConnectionInfo connectionInfo)
        {
            return GetProtocol(protocol).ConnectToDisplayAsync(connectionInfo);
        }

        public IList<DisplayConnectionInfo> AutoGenerateConnectionInfo(string protocol, DisplayConnectionInfo baseConnectionInfo, int displayCount)
        {
            return GetProtocol(protocol).AutoGenerateConnectionInfo(baseConnectionInfo, displayCount);
        }

        /// <summary>
        /// Throws <see cref="ArgumentException"/> when no protocol of that name is known.
        /// </summary>
        private BaseDisplayProtocol GetProtocol(string name)
        {
            ThrowIfDisposed();

            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("No display protocol was given", nameof(name));

            return _protocols.FirstOrDefault(protocol => string.Equals(protocol.Name, name.Trim(), StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException($"Unknown display protocol '{name}'", nameof(name));
        }

        protected override void Dispose(bool isDisposing)
        {
            if (IsDisposed)
                return;

            if (isDisposing)
                _connectionManager.Dispose();

            base.Dispose(isDisposing);
        }

        private readonly IDisplayConnectionStringFinder _connectionStringFinder;
        private readonly IConnectionManager _connectionManager;
        private readonly List<BaseDisplayProtocol> _protocols;
    }
}
