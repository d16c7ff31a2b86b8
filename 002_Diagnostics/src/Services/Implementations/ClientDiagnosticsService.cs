/*
 * Acts as the client side of remote diagnostics: each remote query or command goes through one
 * RemoteService proxy, built for the host and port given at construction, and its result is handed
 * back unchanged. Initialise must run once before the remote-calling methods, because it creates
 * that proxy. GetCulture alone skips the initialisation check and falls back to the current
 * culture on any failure. Displays looked up by screen index are cached in a concurrent dictionary
 * and replaced once found disposed. Display callbacks from the remote side are re-raised as the
 * ConnectionLost and PropertyChanged events.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Collections.Generic;
using System.Threading.Tasks;
using DisplayInfo;
using DisplayInfo.Wcf;
using DisplayInfo.Wcf.Remote;
using DisplayInfo.Utilities;
using Diagnostics.Model;
using Diagnostics.ViewModels.Services;
using Diagnostics.Shared.Utilities;

namespace Diagnostics.Services.Implementations
{
    /// <summary>
    /// This diagnostic service connects to a remote host, and maintains a RemoteDiagnostic client
    /// which connects to the server via a WCF service in order to retrieve information, and present
    /// it here.
    /// </summary>
    public sealed class ClientDiagnosticsService : BaseDisposable, IDiagnosticsService, IRemoteDisplayConnectionHandler, IRemoteDisplayCallback, IRemoteDisplayCallbackHandler
    {
        private readonly String _host;
        private readonly Int32 _port;
        /// <summary>
        /// Keyed by screen index, not by the display id that the remote ConnectToDisplay returns.
        /// Only the two screen lookups read or write it.
        /// </summary>
        private readonly ConcurrentDictionary<Int32, IDisplay> _remoteDisplays;
        /// <summary>
        /// Null until Initialise runs, which is why the remote-calling methods check initialisation
        /// first.
        /// </summary>
        private RemoteService<IRemoteDiagnosticsService> _serviceClient;
        /// <summary>
        /// Set once by Initialise and never cleared, even by Dispose.
        /// </summary>
        private Boolean _isInitialised;

        /// <summary>
        /// Only stores the endpoint; no connection is attempted until Initialise. A null host and
        /// an empty host both raise ArgumentNullException.
        /// </summary>
        public ClientDiagnosticsService(string host, int port)
        {
            if (String.IsNullOrEmpty(host))
                throw new ArgumentNullException(nameof(host));

            // Ports from 0 to 65535, the valid TCP range, are accepted.
            if (port < 0 || port > 65535)
                throw new ArgumentOutOfRangeException(nameof(port));

            _host = host;
            _port = port;
            _remoteDisplays = new ConcurrentDictionary<Int32, IDisplay>();
        }

        #region Properties

        public String RemoteHost
        {
            get
            {
                ThrowIfDisposed();
                return _host;
            }
        }

        public Int32 RemotePort
        {
            get 
            {
                ThrowIfDisposed();  
                return _port;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fixed answer, returned whether or not the service is initialised or connected.
        /// </summary>
        public Shared.Services.ServiceMode GetServiceMode()
        {
            ThrowIfDisposed();
            return Shared.Services.ServiceMode.RemoteClient;
        }

        /// <summary>
        /// Repeat calls return early, so each instance creates at most one RemoteService. This
        /// instance is passed to it.
        /// </summary>
        public void Initialise()
        {
            ThrowIfDisposed();

            if (_isInitialised == true)
                return;

            _serviceClient = new RemoteService<IRemoteDiagnosticsService>(_host, _port, "Diagnostics", this);
            _isInitialised = true;
        }

        public CultureInfo GetCulture()
        {
            ThrowIfDisposed();

            // Without ThrowIfNotInitialised, a call before Initialise finds _serviceClient null.
            // The resulting NullReferenceException is caught, so CurrentCulture is returned.
            try
            {
                return _serviceClient.DoRemoteOperation(service => service.GetCulture());
            }
            catch
            {
                // if something has gone wrong when attempting to get here
                // just fallback to our current culture, or we risk crashing the application
                return CultureInfo.CurrentCulture;
            }
        }

        /// <summary>
        /// Unlike GetCulture, remote failures here and in the methods below are not caught and
        /// reach the caller.
        /// </summary>
        public SystemDiagnostics GetDiagnostics()
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            return _serviceClient.DoRemoteOperation(service => service.GetDiagnostics());
        }

        public SystemDiagnosticsSnapshot GetDiagnosticsSnapshot()
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            return _serviceClient.DoRemoteOperation(service => service.GetDiagnosticsSnapshot());
        }

        public Model.SystemDiagnosticsSnapshot GetFullDiagnosticSnapshot(Boolean includeMemoryDump, Boolean includeRecentMiniDumps)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            return _serviceClient.DoRemoteOperation(service => service.GetFullDiagnosticSnapshot(includeMemoryDump, includeRecentMiniDumps));
        }

        public void HighlightOutput(Int32 outputIndex, TimeSpan duration)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            // Any result from the remote call is discarded.
            _serviceClient.DoRemoteOperation(service => service.HighlightOutput(outputIndex, duration));
        }

        /// <summary>
        /// Get the display connected to the given screen index, connecting to it if not already known.
        /// </summary>
        public IDisplay GetDisplayByScreen(Int32 screenIndex)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            // Example: the first call for screen 1 connects and caches the display. A second call
            // returns that same instance. Once it is disposed, the next call connects again and
            // overwrites the entry. Screen support and configuration are not checked here.
            IDisplay display;
            // A cached display is reused only while it is not disposed, as in the async method.
            if (_remoteDisplays.TryGetValue(screenIndex, out display) == false || display.IsDisposed)
            {
                // otherwise attempt to connect to a display on the specified index, given that the callback
                // on that display has already been registered, we should get updates from it 
                display = _serviceClient.DoRemoteOperation(service => new RemoteDisplay(service.ConnectToDisplay(screenIndex), this, this)).ToDisplay();
                // The new display replaces any cached one for this index.
                _remoteDisplays[screenIndex] = display;
            }

            // Returns either the cached display or the one just created.
            return display;
        }

        /// <summary>
        /// Try to get the display connected to the given screen index, along with its support and configuration state.
        /// </summary>
        public async Task<DisplayScreenInfo> TryGetDisplayByScreenAsync(Int32 screenIndex)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            // Stays null unless both checks pass. The flags are still returned, so an unsupported
            // or unconfigured screen can be told apart from a failed connection.
            IDisplay display = null;
            // These two remote calls are synchronous and run on the caller's thread before any
            // await.
            var isSupported = IsScreenSupported(screenIndex);
            var isConfigured = IsScreenConfigured(screenIndex);

            if (isSupported && isConfigured)
            {
                IDisplay result;
                // is there already are display connected to this index, given that we supposedly get updates
                // from this already and it exists, we should return this straight away
                if (_remoteDisplays.TryGetValue(screenIndex, out display) == false || display.IsDisposed)
                {
                    int displayId;
                    try
                    {
                        // The blocking remote call runs on the thread pool. On any exception the
                        // task's result is null, not a DisplayScreenInfo.
                        displayId = await Task.Run(() => _serviceClient.DoRemoteOperation(service => service.ConnectToDisplay(screenIndex)));
                    }
                    catch
                    {
                        return null;
                    }

                    // Here the RemoteDisplay is built locally from the returned id, outside the
                    // remote operation, unlike the synchronous lookup.
                    var remote = new RemoteDisplay(displayId, this, this);
                    display = remote.ToDisplay();

                    if (display == null)
                    {
                        // remove any stale display kept for this index
                        _remoteDisplays.TryRemove(screenIndex, out result);
                    }
                    else
                    {
                        _remoteDisplays[screenIndex] = display;
                    }
                }
            }

            // Example: supported true and configured false gives Display null, IsSupported true
            // and IsConfigured false.
            return new DisplayScreenInfo
            {
                Display = display,
                IsSupported = isSupported,
                IsConfigured = isConfigured
            };
        }

        /// <summary>
        /// Returns the raw display id and leaves the screen cache untouched.
        /// </summary>
        public Int32 ConnectToDisplay(Int32 screenIndex)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            return _serviceClient.DoRemoteOperation(service => service.ConnectToDisplay(screenIndex));
        }

        /// <summary>
        /// Runs the same blocking call on the thread pool so the caller can await it.
        /// </summary>
        public async Task<Int32> ConnectToDisplayAsync(Int32 screenIndex)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            return await Task.Run(() => _serviceClient.DoRemoteOperation(service => service.ConnectToDisplay(screenIndex)));
        }

        public Boolean IsScreenSupported(int screenIndex)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            return _serviceClient.DoRemoteOperation(service => service.IsScreenSupported(screenIndex));
        }

        public Boolean IsScreenConfigured(int screenIndex)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            return _serviceClient.DoRemoteOperation(service => service.IsScreenConfigured(screenIndex));
        }

        /// <summary>
        /// Connects by protocol name and connection details rather than screen index. Nothing is
        /// cached.
        /// </summary>
        public Int32 ConnectToDisplay(String protocol, DisplayConnectionInfo connectionInfo)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            return _serviceClient.DoRemoteOperation(service => service.ConnectToDisplay(protocol, connectionInfo));
        }

        public async Task<Int32> ConnectToDisplayAsync(String protocol, DisplayConnectionInfo connectionInfo)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            return await Task.Run(() => _serviceClient.DoRemoteOperation(service => service.ConnectToDisplay(protocol, connectionInfo)));
        }

        public List<string> GetInterfaceTypes(Int32 displayId)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            return _serviceClient.DoRemoteOperation(service => service.GetInterfaceTypes(displayId));
        }

        /// <summary>
        /// The tuple is returned exactly as the remote service produced it.
        /// </summary>
        public Tuple<Boolean, Object> GetMember(Int32 displayId, String name)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            return _serviceClient.DoRemoteOperation(service => service.GetMember(displayId, name));
        }

        public Boolean SetMember(Int32 displayId, String name, Object value)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            return _serviceClient.DoRemoteOperation(service => service.SetMember(displayId, name, value));
        }

        public Tuple<Boolean, Object> InvokeMember(Int32 displayId, String name, Object[] arguments)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            return _serviceClient.DoRemoteOperation(service => service.InvokeMember(displayId, name, arguments));
        }

        /// <summary>
        /// The screen cache is not updated here. A cached entry is replaced only when its
        /// IsDisposed reports true.
        /// </summary>
        public void DisposeDisplay(Int32 displayId)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            _serviceClient.DoRemoteOperation(service => service.DisposeDisplay(displayId));
        }

        /// <summary>
        /// Copying the event to a local before the null check means a handler that unsubscribes
        /// between the check and the invoke cannot cause a null call. There is no disposal check,
        /// so these callbacks still raise events after Dispose.
        /// </summary>
        public void DisplayConnectionLost(Int32 displayId)
        {
            var connectionLost = ConnectionLost; 
            connectionLost?.Invoke(this, displayId);
        }

        /// <summary>
        /// Packs the id and property name into one tuple argument, e.g. display 3 and "Name" become
        /// (3, "Name").
        /// </summary>
        public void DisplayPropertyChanged(Int32 displayId, String property)
        {
            var propertyChanged = PropertyChanged; 
            propertyChanged?.Invoke(this, Tuple.Create(displayId, property));
        }

        #region Events

        public event EventHandler<Int32 /*displayId*/> ConnectionLost;

        public event EventHandler<Tuple<Int32 /*displayId*/, String /*property*/>> PropertyChanged;
        #endregion

        /// <summary>
        /// The IsDisposed check makes repeated calls no-ops. The proxy is released only on the
        /// explicit disposal path, and cached displays are not disposed here.
        /// </summary>
        protected override void Dispose(Boolean isDisposing)
        {
            if (IsDisposed == true)
                return;

            if (isDisposing == true)
            {
                _serviceClient?.Dispose();
            }

            base.Dispose(isDisposing);
        }

        /// <summary>
        /// Called by every remote-calling method except GetCulture.
        /// </summary>
        private void ThrowIfNotInitialised()
        {
            if (_isInitialised == false)
                throw new InvalidOperationException("Service has not been initialised");
        }
        #endregion
    }
}
