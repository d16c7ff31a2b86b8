using System;
using System.ServiceModel;
using System.Xml;

namespace Diagnostics.Shared.Utilities
{
    /// <summary>
    /// How a diagnostics server and its clients talk: TCP without security, at
    /// <c>net.tcp://{host}:{port}/{name}</c>, with quotas for whole diagnostics (desktop images,
    /// memory dumps) and timeouts for a full diagnostic snapshot (the DirectX report's five
    /// minutes, then zipping the dumps and sending them).
    /// </summary>
    internal static class RemoteServiceBinding
    {
        public static NetTcpBinding Create()
        {
            return new NetTcpBinding(SecurityMode.None)
            {
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferSize = int.MaxValue,
                ReaderQuotas = XmlDictionaryReaderQuotas.Max,
                SendTimeout = TimeSpan.FromMinutes(15),
                ReceiveTimeout = TimeSpan.FromMinutes(15)
            };
        }

        public static Uri CreateAddress(string host, int port, string name)
        {
            return new Uri($"net.tcp://{host}:{port}/{name}");
        }
    }
}
