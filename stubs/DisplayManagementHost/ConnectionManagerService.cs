// Part of the display-management host stand-in (see Program.cs): each connection is a display of
// its own, served by id until its caller disposes it; its events go to that caller.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using DisplayInfo;
using DisplayInfo.Wcf;
using DisplayInfo.Wcf.Remote;

namespace DisplayManagementHost
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    internal sealed class ConnectionManagerService : IRemoteDisplayConnectionHandler, IDisposable
    {
        private readonly IDisplayConnectionManager _manager;
        private readonly ConcurrentDictionary<int, DisplayProxy> _displays = new ConcurrentDictionary<int, DisplayProxy>();
        private int _lastId;

        public ConnectionManagerService(IDisplayConnectionManager manager)
        {
            _manager = manager;
        }

        public int ConnectToDisplay(int screenIndex) => Add(_manager.ConnectToDisplay(screenIndex));

        public Task<int> ConnectToDisplayAsync(int screenIndex) => Task.FromResult(ConnectToDisplay(screenIndex));

        public bool IsScreenSupported(int screenIndex) => _manager.IsScreenSupported(screenIndex);

        public bool IsScreenConfigured(int screenIndex) => _manager.IsScreenConfigured(screenIndex);

        public int ConnectToDisplay(string protocol, DisplayConnectionInfo connectionInfo) => Add(_manager.ConnectToDisplay(protocol, connectionInfo));

        public Task<int> ConnectToDisplayAsync(string protocol, DisplayConnectionInfo connectionInfo) => Task.FromResult(ConnectToDisplay(protocol, connectionInfo));

        public List<string> GetInterfaceTypes(int displayId) => Get(displayId).GetInterfaceTypes();

        public Tuple<bool, object> GetMember(int displayId, string name) => Get(displayId).GetMember(name);

        public bool SetMember(int displayId, string name, object value) => Get(displayId).SetMember(name, value);

        public Tuple<bool, object> InvokeMember(int displayId, string name, object[] args) => Get(displayId).InvokeMember(name, args);

        public void DisposeDisplay(int displayId)
        {
            DisplayProxy display;
            if (_displays.TryRemove(displayId, out display))
                display.Display.Dispose();
        }

        public void Dispose()
        {
            foreach (var id in _displays.Keys)
                DisposeDisplay(id);
        }

        private int Add(IDisplay display)
        {
            var id = Interlocked.Increment(ref _lastId);
            var callback = OperationContext.Current.GetCallbackChannel<IRemoteDisplayCallback>();
            _displays[id] = new DisplayProxy(display);
            display.ConnectionLost += (sender, e) => Notify(() => callback.DisplayConnectionLost(id));
            display.PropertyChanged += (sender, e) => Notify(() => callback.DisplayPropertyChanged(id, e.PropertyName));
            return id;
        }

        private DisplayProxy Get(int displayId)
        {
            DisplayProxy display;
            if (!_displays.TryGetValue(displayId, out display))
                throw new KeyNotFoundException("A display with the given id could not be found");
            return display;
        }

        /// <summary>
        /// A caller that has gone is not told.
        /// </summary>
        private static void Notify(Action notify)
        {
            try
            {
                notify();
            }
            catch (Exception ex) when (ex is CommunicationException || ex is TimeoutException || ex is ObjectDisposedException)
            {
            }
        }
    }
}
