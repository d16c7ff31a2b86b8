/*
 * Puts an existing diagnostics service behind a WCF host and also passes local calls straight
 * through to it. Initialise first initialises the inner LiveDiagnosticsWrapper, which initialises
 * the wrapped service, and only then creates the HostedService on the given host and port. Every
 * local getter requires that Initialise has run. The nested wrapper is the one object remote
 * clients reach. It wraps the exceptions raised by its calls into
 * FaultException<DiagnosticSuiteFault>, hands out integer ids for connected displays with
 * reference counts, and passes display events to every registered client callback. Disposing this
 * service disposes the host and then the wrapper, which in turn disposes the wrapped service.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Diagnostics.Model;
using Diagnostics.Shared;
using Diagnostics.Shared.Services;
using Diagnostics.Shared.Utilities;
using Diagnostics.ViewModels.Services;
using DisplayInfo;
using DisplayInfo.Utilities;
using DisplayInfo.Wcf;
using DisplayInfo.Wcf.Remote;

namespace Diagnostics.Services.Implementations
{
    public sealed class ServerDiagnosticsService : BaseDisposable, IDiagnosticsService
    {
        #region Fields

        private readonly string _host;
        private readonly int _port;
        /// <summary>
        /// Local calls go straight to this service. It is the same instance the wrapper holds, so
        /// disposing this class also disposes it through the wrapper.
        /// </summary>
        private readonly IDiagnosticsService _diagnosticServiceImplementation;

        /// <summary>
        /// The single instance that remote calls reach. Because of its ServiceBehavior, its display
        /// ids and callbacks are shared by all clients.
        /// </summary>
        private readonly LiveDiagnosticsWrapper _hostedDiagnosticsService;

        /// <summary>
        /// Stays null until Initialise, which is why Dispose uses a null-conditional call.
        /// </summary>
        private HostedService<IRemoteDiagnosticsService> _serviceHost;
        private bool _isInitialised;

        #endregion

        public ServerDiagnosticsService(string host, int port, IDiagnosticsService diagnosticServiceImplementation)
        {
            if (string.IsNullOrEmpty(host))
                throw new ArgumentNullException("host");
            // Any port from 0 to 65535 inclusive is accepted, 0 included.
            if (port < 0 || port > 65535)
                throw new ArgumentOutOfRangeException("port");
            if (diagnosticServiceImplementation == null)
                throw new ArgumentNullException("diagnosticServiceImplementation");

            _host = host;
            _port = port;
            _diagnosticServiceImplementation = diagnosticServiceImplementation;
            _hostedDiagnosticsService = new LiveDiagnosticsWrapper(diagnosticServiceImplementation);
        }

        public ServiceMode GetServiceMode()
        {
            ThrowIfDisposed();

            return ServiceMode.Server;
        }

        #region IDiagnosticsService Implementation

        public void Initialise()
        {
            ThrowIfDisposed();

            if (_isInitialised)
                return;

            // The wrapped service is initialised before the host is created. If it throws, no host
            // exists and _isInitialised stays false.
            _hostedDiagnosticsService.Initialise();
            _serviceHost = new HostedService<IRemoteDiagnosticsService>(_host, _port, "Diagnostics", _hostedDiagnosticsService);
            _isInitialised = true;
        }

        public CultureInfo GetCulture()
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            return _diagnosticServiceImplementation.GetCulture();
        }

        public SystemDiagnostics GetDiagnostics()
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            return _diagnosticServiceImplementation.GetDiagnostics();
        }

        public SystemDiagnosticsSnapshot GetDiagnosticsSnapshot()
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            return _diagnosticServiceImplementation.GetDiagnosticsSnapshot();
        }

        public SystemDiagnosticsSnapshot GetFullDiagnosticSnapshot(bool includeMemoryDump, bool includeRecentMiniDumps)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            return _diagnosticServiceImplementation.GetFullDiagnosticSnapshot(includeMemoryDump, includeRecentMiniDumps);
        }

        public void HighlightOutput(int outputIndex, TimeSpan duration)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            _diagnosticServiceImplementation.HighlightOutput(outputIndex, duration);
        }

        public bool IsScreenSupported(int screenIndex)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            return _diagnosticServiceImplementation.IsScreenSupported(screenIndex);
        }

        public bool IsScreenConfigured(int screenIndex)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            return _diagnosticServiceImplementation.IsScreenConfigured(screenIndex);
        }

        /// <summary>
        /// Unlike the other methods here, this one is async. Disposal and initialisation failures
        /// therefore reach the caller through the returned task, not at the call.
        /// </summary>
        public async Task<DisplayScreenInfo> TryGetDisplayByScreenAsync(int screenIndex)
        {
            ThrowIfDisposed();
            ThrowIfNotInitialised();

            return await _diagnosticServiceImplementation.TryGetDisplayByScreenAsync(screenIndex);
        }

        /// <summary>
        /// A repeated call returns at once because of IsDisposed. On real disposal the host goes
        /// first, then the wrapper together with the wrapped implementation.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (IsDisposed)
                return;

            if (isDisposing)
            {
                _serviceHost?.Dispose();
                _hostedDiagnosticsService.Dispose();
            }

            base.Dispose(isDisposing);
        }

        #endregion

        private void ThrowIfNotInitialised()
        {
            if (!_isInitialised)
                throw new InvalidOperationException("Service has not been initialised");
        }

        /// <summary>
        /// Single instance with Multiple concurrency means one object serves every client and its
        /// methods may run in parallel, hence the concurrent dictionaries and the lock below. Calls
        /// are not marshalled onto a synchronization context. Exception details are sent in faults,
        /// and messages are accepted whatever their To address.
        /// </summary>
        [ServiceBehavior(
            InstanceContextMode = InstanceContextMode.Single,
            ConcurrencyMode = ConcurrencyMode.Multiple,
            UseSynchronizationContext = false,
            IncludeExceptionDetailInFaults = true,
            AddressFilterMode = AddressFilterMode.Any)]
        private sealed class LiveDiagnosticsWrapper : BaseDisposable, IRemoteDiagnosticsService, IRemoteDisplayConnectionHandler
        {
            /// <summary>
            /// Starts at 1, but Interlocked.Increment returns the new value, so the first display
            /// gets id 2, the next 3, and so on.
            /// </summary>
            private int _nextDisplayId;
            private readonly IDiagnosticsService _hostedDiagnosticsService;
            /// <summary>
            /// Maps each handed-out display id to its proxy and the count of connections that still
            /// hold it.
            /// </summary>
            private readonly ConcurrentDictionary<int, ReferenceCounted<DisplayProxy>> _displays;
            /// <summary>
            /// The clients that connected to a display; they hear of every display's events.
            /// </summary>
            private readonly ConcurrentDictionary<IRemoteDisplayCallback, bool> _callbacks;

            public LiveDiagnosticsWrapper(IDiagnosticsService hostedDiagnosticsService)
            {
                if (hostedDiagnosticsService == null)
                    throw new ArgumentNullException("hostedDiagnosticsService");

                _nextDisplayId = 1;
                _hostedDiagnosticsService = hostedDiagnosticsService;
                _displays = new ConcurrentDictionary<int, ReferenceCounted<DisplayProxy>>();
                _callbacks = new ConcurrentDictionary<IRemoteDisplayCallback, bool>();
            }

            public ServiceMode GetServiceMode()
            {
                ThrowIfDisposed();

                // Each remote operation wraps failures from the wrapped call into a FaultException
                // carrying a DiagnosticSuiteFault and the original message. ThrowIfDisposed sits
                // outside the try, so its exception is not wrapped.
                try
                {
                    return _hostedDiagnosticsService.GetServiceMode();
                }
                catch (Exception ex)
                {
                    throw new FaultException<DiagnosticSuiteFault>(new DiagnosticSuiteFault(ex), ex.Message);
                }
            }

            #region IDiagnosticsService Implementation

            public void Initialise()
            {
                ThrowIfDisposed();

                try
                {
                    _hostedDiagnosticsService.Initialise();
                }
                catch (Exception ex)
                {
                    throw new FaultException<DiagnosticSuiteFault>(new DiagnosticSuiteFault(ex), ex.Message);
                }
            }

            public CultureInfo GetCulture()
            {
                ThrowIfDisposed();

                try
                {
                    return _hostedDiagnosticsService.GetCulture();
                }
                catch (Exception ex)
                {
                    throw new FaultException<DiagnosticSuiteFault>(new DiagnosticSuiteFault(ex), ex.Message);
                }
            }

            public SystemDiagnostics GetDiagnostics()
            {
                ThrowIfDisposed();

                try
                {
                    return _hostedDiagnosticsService.GetDiagnostics();
                }
                catch (Exception ex)
                {
                    throw new FaultException<DiagnosticSuiteFault>(new DiagnosticSuiteFault(ex), ex.Message);
                }
            }

            public SystemDiagnosticsSnapshot GetDiagnosticsSnapshot()
            {
                ThrowIfDisposed();

                try
                {
                    return _hostedDiagnosticsService.GetDiagnosticsSnapshot();
                }
                catch (Exception ex)
                {
                    throw new FaultException<DiagnosticSuiteFault>(new DiagnosticSuiteFault(ex), ex.Message);
                }
            }

            public SystemDiagnosticsSnapshot GetFullDiagnosticSnapshot(bool includeMemoryDump, bool includeRecentMiniDumps)
            {
                ThrowIfDisposed();

                try
                {
                    return _hostedDiagnosticsService.GetFullDiagnosticSnapshot(includeMemoryDump, includeRecentMiniDumps);
                }
                catch (Exception ex)
                {
                    throw new FaultException<DiagnosticSuiteFault>(new DiagnosticSuiteFault(ex), ex.Message);
                }
            }

            public void HighlightOutput(int outputIndex, TimeSpan duration)
            {
                ThrowIfDisposed();

                try
                {
                    _hostedDiagnosticsService.HighlightOutput(outputIndex, duration);
                }
                catch (Exception ex)
                {
                    throw new FaultException<DiagnosticSuiteFault>(new DiagnosticSuiteFault(ex), ex.Message);
                }
            }

            #endregion

            #region IRemoteDisplayConnectionHandler Implementation

            /// <summary>
            /// The asynchronous operation, waited for.
            /// </summary>
            public int ConnectToDisplay(int screenIndex)
            {
                ThrowIfDisposed();

                // GetResult rethrows the FaultException raised by the async method as is, not
                // inside an AggregateException, and the calling thread blocks until it completes.
                return ConnectToDisplayAsync(screenIndex).GetAwaiter().GetResult();
            }

            public async Task<int> ConnectToDisplayAsync(int screenIndex)
            {
                ThrowIfDisposed();

                // The caller's channel is known only while its call has not yet awaited.
                var callback = OperationContext.Current?.GetCallbackChannel<IRemoteDisplayCallback>();
                // The callback is null when there is no WCF operation context, as with a local
                // call; then no client is registered for events.
                try
                {
                    DisplayScreenInfo screen = await _hostedDiagnosticsService.TryGetDisplayByScreenAsync(screenIndex);
                    // The checks run in this order and the first failing one decides the message.
                    // For example, a screen that is supported but not configured fails with the
                    // configuration message.
                    if (screen == null)
                        throw new InvalidOperationException("Failed to get information about the given display");
                    if (!screen.IsSupported)
                        throw new InvalidOperationException("Display does not support display management");
                    if (!screen.IsConfigured)
                        throw new InvalidOperationException("Display has not been configured to use display management");
                    if (screen.Display == null)
                        throw new InvalidOperationException("Something went wrong while trying to read the display");

                    // TryAdd ignores a callback that is already present, so a client that connects
                    // to several displays is registered once.
                    if (callback != null)
                        _callbacks.TryAdd(callback, true);
                    // The client is registered before the id is looked up or created, so a failure
                    // here still leaves it subscribed.
                    return CreateOrFindDisplayIndex(screen.Display);
                }
                catch (Exception ex)
                {
                    throw new FaultException<DiagnosticSuiteFault>(new DiagnosticSuiteFault(ex), ex.Message);
                }
            }

            public bool IsScreenSupported(int screenIndex)
            {
                ThrowIfDisposed();

                try
                {
                    return _hostedDiagnosticsService.IsScreenSupported(screenIndex);
                }
                catch (Exception ex)
                {
                    throw new FaultException<DiagnosticSuiteFault>(new DiagnosticSuiteFault(ex), ex.Message);
                }
            }

            public bool IsScreenConfigured(int screenIndex)
            {
                ThrowIfDisposed();

                try
                {
                    return _hostedDiagnosticsService.IsScreenConfigured(screenIndex);
                }
                catch (Exception ex)
                {
                    throw new FaultException<DiagnosticSuiteFault>(new DiagnosticSuiteFault(ex), ex.Message);
                }
            }

            public int ConnectToDisplay(string protocol, DisplayConnectionInfo connectionInfo)
            {
                // Neither connection-info overload is supported; their NotSupportedException is
                // thrown without the fault wrapping the other operations use.
                throw new NotSupportedException();
            }

            public Task<int> ConnectToDisplayAsync(string protocol, DisplayConnectionInfo connectionInfo)
            {
                throw new NotSupportedException();
            }

            #endregion

            #region IRemoteDisplay Implementation

            public List<string> GetInterfaceTypes(int displayId)
            {
                ThrowIfDisposed();

                try
                {
                    // An unknown id makes GetDisplayById throw KeyNotFoundException, which reaches
                    // the client as a fault with that message.
                    return GetDisplayById(displayId).Object.GetInterfaceTypes();
                }
                catch (Exception ex)
                {
                    throw new FaultException<DiagnosticSuiteFault>(new DiagnosticSuiteFault(ex), ex.Message);
                }
            }

            public Tuple<bool, object> GetMember(int displayId, string name)
            {
                ThrowIfDisposed();

                try
                {
                    return GetDisplayById(displayId).Object.GetMember(name);
                }
                catch (Exception ex)
                {
                    throw new FaultException<DiagnosticSuiteFault>(new DiagnosticSuiteFault(ex), ex.Message);
                }
            }

            public bool SetMember(int displayId, string name, object value)
            {
                ThrowIfDisposed();

                try
                {
                    return GetDisplayById(displayId).Object.SetMember(name, value);
                }
                catch (Exception ex)
                {
                    throw new FaultException<DiagnosticSuiteFault>(new DiagnosticSuiteFault(ex), ex.Message);
                }
            }

            public Tuple<bool, object> InvokeMember(int displayId, string name, object[] args)
            {
                ThrowIfDisposed();

                try
                {
                    return GetDisplayById(displayId).Object.InvokeMember(name, args);
                }
                catch (Exception ex)
                {
                    throw new FaultException<DiagnosticSuiteFault>(new DiagnosticSuiteFault(ex), ex.Message);
                }
            }

            public void DisposeDisplay(int displayId)
            {
                ThrowIfDisposed();

                try
                {
                    ReferenceCounted<DisplayProxy> display = GetDisplayById(displayId);
                    // Only when RemoveReference returns true is the id dropped and the handlers
                    // detached. Until then, other connections to the same display keep using it.
                    if (display.RemoveReference())
                    {
                        ReferenceCounted<DisplayProxy> discard;
                        _displays.TryRemove(displayId, out discard);
                        // Detaching the handlers stops events from this display reaching
                        // NotifyClients once its id no longer exists.
                        display.Object.Display.ConnectionLost -= OnDisplayConnectionLost;
                        display.Object.Display.PropertyChanged -= OnDisplayPropertyChanged;
                    }
                }
                catch (Exception ex)
                {
                    throw new FaultException<DiagnosticSuiteFault>(new DiagnosticSuiteFault(ex), ex.Message);
                }
            }

            #endregion

            /// <summary>
            /// Disposes the wrapped service, which is the implementation ServerDiagnosticsService
            /// was constructed with.
            /// </summary>
            protected override void Dispose(bool isDisposing)
            {
                if (IsDisposed)
                    return;

                if (isDisposing)
                    _hostedDiagnosticsService.Dispose();

                base.Dispose(isDisposing);
            }

            /// <summary>
            /// Reads the concurrent dictionary without the lock; the id must come from an earlier
            /// connect and must not have been released.
            /// </summary>
            private ReferenceCounted<DisplayProxy> GetDisplayById(int displayId)
            {
                ReferenceCounted<DisplayProxy> item;
                if (!_displays.TryGetValue(displayId, out item))
                    throw new KeyNotFoundException("A display with the given id could not be found");

                return item;
            }

            private int CreateOrFindDisplayIndex(IDisplay display)
            {
                // Concurrent calls for one display find or add it one at a time.
                lock (_displays)
                {
                    // A linear scan that compares display objects by reference, because == on an
                    // interface type is reference equality. The same object reuses its id and
                    // gains a reference; a different object gets a new id.
                    foreach (var item in _displays)
                    {
                        if (item.Value.Object.Display == display)
                        {
                            item.Value.AddReference();
                            return item.Key;
                        }
                    }

                    var proxy = new DisplayProxy(display);
                    // Handlers are attached once, when the display first gets an id, and detached
                    // in DisposeDisplay when its last reference goes.
                    display.ConnectionLost += OnDisplayConnectionLost;
                    display.PropertyChanged += OnDisplayPropertyChanged;
                    var wrapper = new ReferenceCounted<DisplayProxy>(proxy);

                    // The id is taken inside the lock. For example, with _nextDisplayId at 1 the
                    // first new display is stored under 2.
                    int id = Interlocked.Increment(ref _nextDisplayId);
                    _displays.TryAdd(id, wrapper);

                    return id;
                }
            }

            /// <summary>
            /// The sender is the display that raised the event; NotifyClients maps it back to its
            /// id.
            /// </summary>
            private void OnDisplayConnectionLost(object sender, EventArgs e)
            {
                NotifyClients(sender, (callback, id) => callback.DisplayConnectionLost(id));
            }

            private void OnDisplayPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // The lambda captures the event arguments, so each client receives the changed
                // property's name with the id.
                NotifyClients(sender, (callback, id) => callback.DisplayPropertyChanged(id, e.PropertyName));
            }

            /// <summary>
            /// Tells the clients of an event of the given display; a client that has gone is
            /// forgotten.
            /// </summary>
            private void NotifyClients(object display, Action<IRemoteDisplayCallback, int> notify)
            {
                // Finds the id whose proxy holds the sender. The loop stops after the first match
                // because CreateOrFindDisplayIndex adds each display object only once.
                foreach (var item in _displays)
                {
                    if (item.Value.Object.Display == display)
                    {
                        // Every registered callback is told, whichever display it connected to.
                        foreach (var callback in _callbacks.Keys)
                        {
                            try
                            {
                                // Only communication, timeout and disposed-object failures drop a
                                // client. Any other exception leaves NotifyClients and reaches the
                                // code that raised the display's event.
                                notify(callback, item.Key);
                            }
                            catch (Exception ex) when (ex is CommunicationException || ex is TimeoutException || ex is ObjectDisposedException)
                            {
                                bool discard;
                                _callbacks.TryRemove(callback, out discard);
                            }
                        }
                        break;
                    }
                }
            }
        }
    }
}
