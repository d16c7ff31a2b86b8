using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using DisplayInfo.Protocols;
using DisplayInfo.Utilities;
using DisplayInfo.Wcf.Remote;

namespace DisplayInfo.Wcf
{
    /// <summary>
    /// The connection manager of the display-management host, reached over WCF: it connects to
    /// the displays there and gives each as a <see cref="RemoteDisplay"/>. The host is reached
    /// when this is made, so an absent host fails the constructor.
    /// </summary>
    public sealed class RemoteDisplayConnectionManager
        : BaseDisposable, IDisplayConnectionManager, IRemoteDisplayCallback, IRemoteDisplayCallbackHandler
    {
        private readonly DuplexChannelFactory<IRemoteDisplayConnectionHandler> _channelFactory;
        private readonly IRemoteDisplayConnectionHandler _host;

        public RemoteDisplayConnectionManager(EndpointAddress address, Binding binding)
        {
            _channelFactory = new DuplexChannelFactory<IRemoteDisplayConnectionHandler>(new InstanceContext(this), binding, address);
            _host = _channelFactory.CreateChannel();
            ((ICommunicationObject)_host).Open();
        }

        public event EventHandler<int> ConnectionLost;

        public event EventHandler<Tuple<int, string>> PropertyChanged;

        /// <summary>
        /// The host does not tell its protocols.
        /// </summary>
        public IReadOnlyList<DisplayProtocolInfo> KnownProtocols => throw new NotSupportedException("The display-management host does not list its protocols");

        public IDisplay ConnectToDisplay(int screenIndex)
        {
            ThrowIfDisposed();

            return new RemoteDisplay(_host.ConnectToDisplay(screenIndex), _host, this).ToDisplay();
        }

        public bool IsScreenSupported(int screenIndex)
        {
            ThrowIfDisposed();

            return _host.IsScreenSupported(screenIndex);
        }

        public bool IsScreenConfigured(int screenIndex)
        {
            ThrowIfDisposed();

            return _host.IsScreenConfigured(screenIndex);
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

        public IDisplay ConnectToDisplay(string protocol, DisplayConnectionString connectionString)
        {
            return ConnectToDisplay(protocol ?? connectionString.Protocol, connectionString.ConnectionInfo);
        }

        public IDisplay ConnectToDisplay(string protocol, DisplayConnectionInfo connectionInfo)
        {
            ThrowIfDisposed();

            return new RemoteDisplay(_host.ConnectToDisplay(protocol, connectionInfo), _host, this).ToDisplay();
        }

        /// <summary>
        /// The Task forms run the blocking calls on the thread pool.
        /// </summary>
        public Task<IDisplay> ConnectToDisplayAsync(int screenIndex)
        {
            return Task.Run(() => ConnectToDisplay(screenIndex));
        }

        public Task<IDisplay> ConnectToDisplayAsync(string connectionString)
        {
            return Task.Run(() => ConnectToDisplay(connectionString));
        }

        public Task<IDisplay> ConnectToDisplayAsync(DisplayConnectionString connectionString)
        {
            return Task.Run(() => ConnectToDisplay(connectionString));
        }

        public Task<IDisplay> ConnectToDisplayAsync(string protocol, string connectionString)
        {
            return Task.Run(() => ConnectToDisplay(protocol, connectionString));
        }

        public Task<IDisplay> ConnectToDisplayAsync(string protocol, DisplayConnectionString connectionString)
        {
            return Task.Run(() => ConnectToDisplay(protocol, connectionString));
        }

        public Task<IDisplay> ConnectToDisplayAsync(string protocol, DisplayConnectionInfo connectionInfo)
        {
            return Task.Run(() => ConnectToDisplay(protocol, connectionInfo));
        }

        /// <summary>
        /// The host does not generate connection info.
        /// </summary>
        public IList<DisplayConnectionInfo> AutoGenerateConnectionInfo(string protocol, DisplayConnectionInfo baseConnectionInfo, int displayCount)
        {
            throw new NotSupportedException("The display-management host does not generate connection info");
        }

        public void DisplayConnectionLost(int displayId)
        {
            ConnectionLost?.Invoke(this, displayId);
        }

        public void DisplayPropertyChanged(int displayId, string property)
        {
            PropertyChanged?.Invoke(this, Tuple.Create(displayId, property));
        }

        protected override void Dispose(bool isDisposing)
        {
            if (IsDisposed)
                return;

            if (isDisposing)
            {
                try
                {
                    ((ICommunicationObject)_host).Close();
                    _channelFactory.Close();
                }
                catch (Exception ex) when (ex is CommunicationException || ex is TimeoutException)
                {
                    ((ICommunicationObject)_host).Abort();
                    _channelFactory.Abort();
                }
            }

            base.Dispose(isDisposing);
        }
    }
}
