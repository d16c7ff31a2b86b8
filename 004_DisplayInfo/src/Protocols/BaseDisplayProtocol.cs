using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DisplayInfo.Utilities;

namespace DisplayInfo.Protocols
{
    /// <summary>
    /// A display protocol: connects to displays over the links that it names.
    /// </summary>
    public abstract class BaseDisplayProtocol
    {
        protected BaseDisplayProtocol(string name, params DisplayConnectivityInfo[] connectivityInfo)
        {
            ProtocolInfo = new DisplayProtocolInfo(name, connectivityInfo);
        }

        public string Name => ProtocolInfo.Name;

        public DisplayProtocolInfo ProtocolInfo { get; }

        public abstract IDisplay ConnectToDisplay(DisplayConnectionInfo connectionInfo);

        public abstract Task<IDisplay> ConnectToDisplayAsync(DisplayConnectionInfo connectionInfo);

        /// <summary>
        /// Builds the connection info of <paramref name="displayCount"/> displays, the first one
        /// being <paramref name="baseConnectionInfo"/>.
        /// </summary>
        public abstract IList<DisplayConnectionInfo> AutoGenerateConnectionInfo(DisplayConnectionInfo baseConnectionInfo, int displayCount);

        /// <summary>
        /// Throws <see cref="ArgumentException"/> when the protocol cannot use the link or an
        /// expected argument that is given does not convert to its type. Missing arguments are
        /// left to the protocol.
        /// </summary>
        protected void ThrowIfInvalidConnectionInfo(DisplayConnectionInfo connectionInfo)
        {
            if (connectionInfo == null)
                throw new ArgumentNullException(nameof(connectionInfo));

            var connectivityInfo = ProtocolInfo.GetConnectivityInfo(connectionInfo.ConnectionType);
            if (connectivityInfo == null)
                throw new ArgumentException($"{Name} cannot use a {connectionInfo.ConnectionType} link", nameof(connectionInfo));

            foreach (var argument in connectivityInfo.ExpectedConnectionArguments)
            {
                string value;
                if (!connectionInfo.AdditionalParameters.TryGetValue(argument.Name, out value))
                    continue;

                try
                {
                    value.Parse(argument.Type);
                }
                catch (Exception ex)
                {
                    throw new ArgumentException($"{Name}: '{argument.Name}' must be a {argument.Type.Name}, not '{value}'", nameof(connectionInfo), ex);
                }
            }
        }

        /// <summary>
        /// Copies the base entry <paramref name="displayCount"/> times, in order. Displays on a
        /// daisy-chained link share it; otherwise each TCP display gets the next address
        /// (10.0.0.5, 10.0.0.6, ...).
        /// </summary>
        protected IList<DisplayConnectionInfo> AutoGenerateIncrementedConnectionInfo(DisplayConnectionInfo baseConnectionInfo, int displayCount)
        {
            ThrowIfInvalidConnectionInfo(baseConnectionInfo);

            var isDaisyChainable = ProtocolInfo.GetConnectivityInfo(baseConnectionInfo.ConnectionType).IsDaisyChainable;
            var result = new List<DisplayConnectionInfo>();
            for (var i = 0; i < displayCount; ++i)
            {
                var parameters = new Dictionary<string, string>(baseConnectionInfo.AdditionalParameters);
                if (baseConnectionInfo is TcpDisplayConnectionInfo tcp)
                {
                    var host = isDaisyChainable ? tcp.Host : AddToAddress(tcp.Address, i).ToString();
                    result.Add(new TcpDisplayConnectionInfo(host, tcp.Port, parameters));
                }
                else if (baseConnectionInfo is SerialDisplayConnectionInfo serial)
                {
                    result.Add(new SerialDisplayConnectionInfo(serial.PortName, serial.Baud, serial.Parity, serial.DataBits,
                        serial.StopBits, serial.Handshake, parameters));
                }
            }

            return result;
        }

        private static IPAddress AddToAddress(IPAddress address, int increment)
        {
            var bytes = address.GetAddressBytes();
            var value = BitConverter.ToUInt32(bytes.Reverse().ToArray(), 0) + (uint)increment;
            return new IPAddress(BitConverter.GetBytes(value).Reverse().ToArray());
        }
    }
}
