using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Castle.DynamicProxy;

namespace DisplayInfo.Wcf.Remote
{
    /// <summary>
    /// A display connected on another machine, known here by its id there.
    /// </summary>
    public sealed class RemoteDisplay
    {
        private static readonly ProxyGenerator ProxyGenerator = new ProxyGenerator();

        private readonly int _displayId;
        private readonly IRemoteDisplay _remoteDisplay;
        private readonly IRemoteDisplayCallbackHandler _callbackHandler;

        public RemoteDisplay(int displayId, IRemoteDisplay remoteDisplay, IRemoteDisplayCallbackHandler callbackHandler)
        {
            _displayId = displayId;
            _remoteDisplay = remoteDisplay ?? throw new ArgumentNullException(nameof(remoteDisplay));
            _callbackHandler = callbackHandler ?? throw new ArgumentNullException(nameof(callbackHandler));
        }

        /// <summary>
        /// A display that implements the same <c>IDisplayHas*</c> interfaces as the remote one:
        /// reading or setting a property and calling a method do so on the remote display, its
        /// events come from the callback handler, and disposing it releases the remote display.
        /// </summary>
        public IDisplay ToDisplay()
        {
            var interfaces = _remoteDisplay.GetInterfaceTypes(_displayId)
                .Select(name => typeof(IDisplay).Assembly.GetType(name))
                .Where(type => type != null)
                .ToArray();

            var interceptor = new RemoteMemberInterceptor(this);
            interceptor.Display = (IDisplay)ProxyGenerator.CreateInterfaceProxyWithoutTarget(typeof(IDisplay), interfaces, interceptor);
            _callbackHandler.ConnectionLost += interceptor.OnConnectionLost;
            _callbackHandler.PropertyChanged += interceptor.OnPropertyChanged;
            return interceptor.Display;
        }

        private sealed class RemoteMemberInterceptor : IInterceptor
        {
            private readonly RemoteDisplay _owner;
            private readonly Dictionary<string, Delegate> _handlers = new Dictionary<string, Delegate>();
            private bool _isDisposed;

            public RemoteMemberInterceptor(RemoteDisplay owner)
            {
                _owner = owner;
            }

            public IDisplay Display { get; set; }

            public void Intercept(IInvocation invocation)
            {
                var name = invocation.Method.Name;
                var arguments = invocation.Arguments;
                if (name.StartsWith("add_", StringComparison.Ordinal) || name.StartsWith("remove_", StringComparison.Ordinal))
                {
                    var eventName = name.Substring(name.IndexOf('_') + 1);
                    lock (_handlers)
                    {
                        Delegate handler;
                        _handlers.TryGetValue(eventName, out handler);
                        _handlers[eventName] = name[0] == 'a' ? Delegate.Combine(handler, (Delegate)arguments[0]) : Delegate.Remove(handler, (Delegate)arguments[0]);
                    }
                }
                else if (name == "get_" + nameof(IDisplay.IsDisposed))
                {
                    invocation.ReturnValue = _isDisposed;
                }
                else if (name == nameof(IDisposable.Dispose))
                {
                    if (_isDisposed)
                        return;

                    _isDisposed = true;
                    _owner._callbackHandler.ConnectionLost -= OnConnectionLost;
                    _owner._callbackHandler.PropertyChanged -= OnPropertyChanged;
                    _owner._remoteDisplay.DisposeDisplay(_owner._displayId);
                }
                else if (name.StartsWith("set_", StringComparison.Ordinal))
                {
                    if (!_owner._remoteDisplay.SetMember(_owner._displayId, name.Substring(4), arguments[0]))
                        throw new NotSupportedException($"The remote display cannot set {name.Substring(4)}");
                }
                else
                {
                    var isGetter = name.StartsWith("get_", StringComparison.Ordinal);
                    var result = isGetter
                        ? _owner._remoteDisplay.GetMember(_owner._displayId, name.Substring(4))
                        : _owner._remoteDisplay.InvokeMember(_owner._displayId, name, arguments);
                    if (!result.Item1)
                        throw new NotSupportedException($"The remote display has no member {name}");

                    invocation.ReturnValue = ToLocalValue(result.Item2, invocation.Method.ReturnType);
                }
            }

            public void OnConnectionLost(object sender, int displayId)
            {
                if (displayId == _owner._displayId)
                    (GetHandler(nameof(IDisplay.ConnectionLost)) as EventHandler)?.Invoke(Display, EventArgs.Empty);
            }

            public void OnPropertyChanged(object sender, Tuple<int, string> property)
            {
                if (property.Item1 == _owner._displayId)
                    (GetHandler(nameof(IDisplay.PropertyChanged)) as PropertyChangedEventHandler)?.Invoke(Display, new PropertyChangedEventArgs(property.Item2));
            }

            private Delegate GetHandler(string eventName)
            {
                lock (_handlers)
                {
                    Delegate handler;
                    _handlers.TryGetValue(eventName, out handler);
                    return handler;
                }
            }

            /// <summary>
            /// Saved sensors become sensors in an array of the list's element type.
            /// </summary>
            private static object ToLocalValue(object value, Type type)
            {
                var sensors = value as SavedSensor[];
                if (sensors == null)
                    return value;

                var array = Array.CreateInstance(type.GetGenericArguments()[0], sensors.Length);
                for (var i = 0; i < sensors.Length; i++)
                    array.SetValue(sensors[i].ToSensor(), i);
                return array;
            }
        }
    }
}
