/*
 * Exposes a TCP endpoint through the shared connection contract. Construction only records host,
 * port and an optional MAC address; the socket is created on Connect or ConnectAsync. Each connect
 * replaces any earlier client and stream. Status queries, connects and all stream I/O run inside
 * WithLock and trace the bytes they move. The lock uses a named mutex built from host and port.
 * Read and write timeouts are kept in _timeout and copied onto each new stream.
 */
using DisplayInfo.Utilities;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Permissions;
using System.Threading;
using System.Threading.Tasks;

namespace DisplayInfo.Protocols.Connections
{
    public class TcpConnection
        : BaseConnection, ITcpConnection
    {
        /// <summary>
        /// This applies to reads and writes and can be changed through Timeout.
        /// </summary>
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(3);
        /// <summary>
        /// This bounds only the synchronous connect; ConnectInternalAsync does not use it.
        /// </summary>
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(2);
        private TcpClient _tcpClient;
        private NetworkStream _tcpStream;
        private PhysicalAddress _macAddress;
        private TimeSpan _timeout;

        public TcpConnection(string remoteHost, int remotePort, PhysicalAddress macAddress = null)
        {
            this.RemoteHost = remoteHost;
            this.RemotePort = remotePort;
            this._macAddress = macAddress;
            _timeout = DefaultTimeout;
        }

        public string RemoteHost { get; }

        public int RemotePort { get; }

        /// <summary>
        /// Resolves and caches the MAC address on first access, unless one was given to the
        /// constructor.
        /// </summary>
        public PhysicalAddress PhysicalAddress
        {
            get
            {
                if (_macAddress == null)
                {
                    var ipAddress = NetworkUtilities.GetIpFromHost(RemoteHost);
                    _macAddress = NetworkUtilities.GetMacAddress(ipAddress);
                }

                return _macAddress;
            }
        }

        public override bool IsConnected
        {
            get
            {
                this.ThrowIfDisposed();
                return WithLock(() =>
                {
                    return _tcpClient != null && _tcpClient.Connected;
                });
            }
        }

        /// <summary>
        /// Setting the timeout while connected updates the live stream. Otherwise the value is
        /// stored and applied at the next connect.
        /// </summary>
        public override TimeSpan Timeout
        {
            get { return _timeout; }
            set
            {
                _timeout = value;
                if (_tcpStream != null)
                {
                    _tcpStream.ReadTimeout = (int)_timeout.TotalMilliseconds;
                    _tcpStream.WriteTimeout = (int)_timeout.TotalMilliseconds;
                }
            }
        }

        public override bool Connect()
        {
            this.ThrowIfDisposed();
            return WithLock(ConnectInternal);
        }

        /// <summary>
        /// Clearing both fields makes IsConnected report false and lets the next connect build a
        /// new client.
        /// </summary>
        public override bool Disconnect()
        {
            this.ThrowIfDisposed();
            _tcpStream?.Dispose();
            _tcpClient?.Close();

            _tcpStream = null;
            _tcpClient = null;
            return true;
        }

        public override async Task<bool> ConnectAsync()
        {
            this.ThrowIfDisposed();
            // The asynchronous connect runs inside WithLock, and its task is awaited.
            return await WithLock(ConnectInternalAsync);
        }

        /// <summary>
        /// DataAvailable does not block, so this answers at once without waiting for bytes to
        /// arrive.
        /// </summary>
        public override bool HasReadableData()
        {
            this.ThrowIfDisposed();
            return WithLock(() =>
           {
               return _tcpStream.DataAvailable;
           });
        }

        public override void WriteByte(byte value)
        {
            this.ThrowIfDisposed();
            WithLock(() =>
            {
                Logger.TraceBytes(RemoteHost + ":" + RemotePort, "sent", new[] { value }, 0, 1);
                _tcpStream.WriteByte(value);
            });
        }

        public override byte ReadByte()
        {
            this.ThrowIfDisposed();
            return WithLock(() =>
                {
                    var value = (byte)_tcpStream.ReadByte();
                    Logger.TraceBytes(RemoteHost + ":" + RemotePort, "received", new[] { value }, 0, 1);
                    return value;
                });
        }

        public override void Write(byte[] data, int index, int length)
        {
            this.ThrowIfDisposed();
            WithLock(() =>
            {
                Logger.TraceBytes(RemoteHost + ":" + RemotePort, "sent", data, index, length);
                _tcpStream.Write(data, index, length);
            });
        }

        public override int Read(byte[] data, int index, int length)
        {
            this.ThrowIfDisposed();
            return WithLock(() =>
            {
                var count = _tcpStream.Read(data, index, length);
                Logger.TraceBytes(RemoteHost + ":" + RemotePort, "received", data, index, count);
                return count;
            });
        }

        protected override Mutex CreateMutex()
        {
            return new Mutex(false, string.Format("DisplayInfo[TCP_{0}_{1}]", RemoteHost, RemotePort));
        }

        protected override void Dispose(bool isDisposing)
        {
            if (this.IsDisposed)
            {
                return;
            }
            if (isDisposing)
            {
                _tcpStream?.Dispose();
                _tcpClient?.Close();
            }
            base.Dispose(isDisposing);
        }

        /// <summary>
        /// Returns false when the client is already connected and true after making a new
        /// connection. A client that exists but has dropped is closed and replaced.
        /// </summary>
        private bool ConnectInternal()
        {
            if (_tcpClient != null && _tcpClient.Connected)
            {
                return false;
            }

            _tcpStream?.Dispose();   // Dispose as connecting will create a new stream
            _tcpClient?.Close();

            _tcpClient = new TcpClient();
            // The connection attempt is bounded by ConnectTimeout. Timeouts are set on the stream
            // only after it exists, because a stream is obtained only from a connected client.
            _tcpClient.Connect(RemoteHost, RemotePort, ConnectTimeout);
            _tcpStream = _tcpClient.GetStream();
            _tcpStream.ReadTimeout = (int)_timeout.TotalMilliseconds;
            _tcpStream.WriteTimeout = (int)_timeout.TotalMilliseconds;

            return true;
        }

        /// <summary>
        /// This path follows the same steps as ConnectInternal, but connects asynchronously.
        /// </summary>
        private async Task<bool> ConnectInternalAsync()
        {
            if (_tcpClient != null && _tcpClient.Connected)
            {
                return false;
            }

            _tcpStream?.Dispose();   // Dispose as connecting will create a new stream
            _tcpClient?.Close();

            _tcpClient = new TcpClient();
            // No ConnectTimeout is passed here, so how long an unreachable host takes to fail
            // depends on the socket's own behavior.
            await _tcpClient.ConnectAsync(RemoteHost, RemotePort);
            _tcpStream = _tcpClient.GetStream();
            _tcpStream.ReadTimeout = (int)_timeout.TotalMilliseconds;
            _tcpStream.WriteTimeout = (int)_timeout.TotalMilliseconds;

            return true;
        }
    }
}
