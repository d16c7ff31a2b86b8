using System;
using System.ServiceModel;
using DisplayInfo.Utilities;

namespace Diagnostics.Shared.Utilities
{
    /// <summary>
    /// Serves one instance of the WCF contract <typeparamref name="T"/> at
    /// <c>net.tcp://{host}:{port}/{name}</c> from construction until disposal.
    /// </summary>
    public sealed class HostedService<T> : BaseDisposable
    {
        private readonly ServiceHost _serviceHost;

        public HostedService(string host, int port, string name, T singletonInstance)
        {
            _serviceHost = new ServiceHost(singletonInstance);
            _serviceHost.AddServiceEndpoint(typeof(T), RemoteServiceBinding.Create(), RemoteServiceBinding.CreateAddress(host, port, name));
            _serviceHost.Open();
        }

        protected override void Dispose(bool isDisposing)
        {
            if (IsDisposed)
                return;

            if (isDisposing)
            {
                try
                {
                    _serviceHost.Close();
                }
                catch (Exception ex) when (ex is CommunicationException || ex is TimeoutException)
                {
                    _serviceHost.Abort();
                }
            }

            base.Dispose(isDisposing);
        }
    }
}
