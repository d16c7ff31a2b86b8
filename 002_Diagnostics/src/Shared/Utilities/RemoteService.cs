using System;
using System.ServiceModel;
using DisplayInfo.Utilities;

namespace Diagnostics.Shared.Utilities
{
    /// <summary>
    /// A client of the WCF contract <typeparamref name="T"/> served at
    /// <c>net.tcp://{host}:{port}/{name}</c> (see <see cref="HostedService{T}"/>); the callback
    /// instance receives the contract's callbacks. The connection is made at the first operation,
    /// and made again after it failed. Communication failures reach the caller as WCF throws them
    /// (<see cref="EndpointNotFoundException"/> when nothing serves there).
    /// </summary>
    public sealed class RemoteService<T> : BaseDisposable
    {
        private readonly object _syncRoot = new object();
        private readonly DuplexChannelFactory<T> _channelFactory;
        private T _channel;

        public RemoteService(string host, int port, string name, object callbackInstance)
        {
            _channelFactory = new DuplexChannelFactory<T>(new InstanceContext(callbackInstance), RemoteServiceBinding.Create(),
                new EndpointAddress(RemoteServiceBinding.CreateAddress(host, port, name)));
        }

        public TResult DoRemoteOperation<TResult>(Func<T, TResult> operation)
        {
            ThrowIfDisposed();

            return operation(GetChannel());
        }

        public void DoRemoteOperation(Action<T> operation)
        {
            ThrowIfDisposed();

            operation(GetChannel());
        }

        private T GetChannel()
        {
            lock (_syncRoot)
            {
                var channel = (ICommunicationObject)_channel;
                if (channel == null || channel.State == CommunicationState.Faulted || channel.State == CommunicationState.Closed)
                {
                    channel?.Abort();
                    _channel = _channelFactory.CreateChannel();
                    ((ICommunicationObject)_channel).Open();
                }

                return _channel;
            }
        }

        protected override void Dispose(bool isDisposing)
        {
            if (IsDisposed)
                return;

            if (isDisposing)
            {
                try
                {
                    ((ICommunicationObject)_channel)?.Close();
                    _channelFactory.Close();
                }
                catch (Exception ex) when (ex is CommunicationException || ex is TimeoutException)
                {
                    ((ICommunicationObject)_channel)?.Abort();
                    _channelFactory.Abort();
                }
            }

            base.Dispose(isDisposing);
        }
    }
}
