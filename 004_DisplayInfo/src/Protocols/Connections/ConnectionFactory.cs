namespace DisplayInfo.Protocols.Connections
{
	using System.IO.Ports;
	using System.Net.NetworkInformation;
	using JetBrains.Annotations;


	/// <summary>
	/// Provides an implementation of the <see cref="IConnectionFactory"/> interface. This is the default implementation
	/// of the <see cref="IConnectionFactory"/> interface.
	/// </summary>
	public sealed class ConnectionFactory
		: IConnectionFactory
	{
		/// <inheritdoc />
		public IConnection CreateSerialConnection(string portName, int baudRate, Parity parity, int dataBits,
			StopBits stopBits, Handshake handshake)
		{
			// Each call builds a new connection; the caller owns it.
			return new SerialPortConnection(portName, baudRate, parity, dataBits, stopBits, handshake);
		}

		/// <inheritdoc />
		public IConnection CreateTcpConnection(string remoteHost, int remotePort, [CanBeNull] PhysicalAddress macAddress = null)
		{
			// The MAC address is optional and may be null.
			return new TcpConnection(remoteHost, remotePort, macAddress);
		}
	}
}
