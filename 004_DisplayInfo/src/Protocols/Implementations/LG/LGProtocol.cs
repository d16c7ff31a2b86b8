/*
 * Connects to LG displays over TCP or serial, with connections obtained through an injected
 * connection manager. Both connect methods validate the info, create and open a connection, and
 * wrap it in an LGDisplay. They then read its serial number and power state for a trace line
 * before returning. On any failure, the display is disposed if it was built; otherwise the bare
 * connection goes back to the manager, and the exception is rethrown. Defaults for the two
 * connection kinds come from static fields passed to the base constructor.
 */
namespace DisplayInfo.Protocols.Implementations.LG
{
	using System;
	using System.Collections.Generic;
	using System.IO.Ports;
	using System.Net;
	using System.Threading.Tasks;
	using DisplayInfo.Protocols.Connections;


	/// <summary>
	/// Provides an interface to LG displays
	/// </summary>
	public sealed class LGProtocol
		: BaseDisplayProtocol
	{
		/// <summary>
		/// Constructs a new instance of the <see cref="LGProtocol"/> class.
		/// </summary>
		/// <param name="connectionManager">The connection manager to use with the protocol.</param>
		/// <exception cref="ArgumentNullException">Thrown when <paramref name="connectionManager"/> is <c>null</c></exception>
		public LGProtocol(IConnectionManager connectionManager)
			: base(_protocolName, new DisplayConnectivityInfo(ConnectionInfoType.TcpIp, _tcpConnectionInfo),
				new DisplayConnectivityInfo(ConnectionInfoType.Serial, _serialConnectionInfo, true))
		{
			// The base constructor has already run by this point; the check only keeps a null
			// manager out of the field.
			if (connectionManager == null)
				throw new ArgumentNullException(nameof(connectionManager));

			_connectionManager = connectionManager;
		}


		/// <inheritdoc />
		public override IList<DisplayConnectionInfo> AutoGenerateConnectionInfo(DisplayConnectionInfo baseConnectionInfo,
			int displayCount)
		{
			return AutoGenerateIncrementedConnectionInfo(baseConnectionInfo, displayCount);
		}


		/// <inheritdoc />
		public override IDisplay ConnectToDisplay(DisplayConnectionInfo connectionInfo)
		{
			ThrowIfInvalidConnectionInfo(connectionInfo);

			IConnection connection = null;
			LGDisplay display = null;

			try
			{
				// The manager is passed here, and the catch hands a bare connection back to that
				// same manager.
				connection = connectionInfo.CreateConnection(_connectionManager);
				connection.Connect();

				display = new LGDisplay(connection, _connectionManager, false);

				// These property reads sit inside the try, so if either throws, the cleanup below
				// runs and the display is not returned.
				System.Diagnostics.Trace.WriteLine(
					$"Connected to display {display.SerialNumber} power state {display.PowerState}");
				return display;
			}
			catch
			{
				// Only one cleanup path runs: the display is disposed if it exists, otherwise the
				// bare connection is released to the manager.
				if (display != null)
					display.Dispose();
				else if (connection != null)
					_connectionManager.Release(connection);

				// A bare throw rethrows the original exception with its stack trace intact.
				throw;
			}
		}

		/// <inheritdoc />
		public override async Task<IDisplay> ConnectToDisplayAsync(DisplayConnectionInfo connectionInfo)
		{
			ThrowIfInvalidConnectionInfo(connectionInfo);

			IConnection connection = null;
			LGDisplay display = null;

			try
			{
				connection = connectionInfo.CreateConnection(_connectionManager);
				// Same sequence as ConnectToDisplay, but the connection is opened asynchronously.
				await connection.ConnectAsync();

				display = new LGDisplay(connection, _connectionManager, false);

				System.Diagnostics.Trace.WriteLine(
					$"Connected to display {display.SerialNumber} power state {display.PowerState}");
				return display;
			}
			catch
			{
				if (display != null)
					display.Dispose();
				else if (connection != null)
					_connectionManager.Release(connection);

				throw;
			}
		}


		private readonly IConnectionManager _connectionManager;

		/// <summary>
		/// Static fields are initialised before any instance constructor runs, so the base call can
		/// use them. The TCP and serial defaults below are shared by every LGProtocol instance.
		/// </summary>
		private static readonly string _protocolName = "LG";
		private static TcpDisplayConnectionInfo _tcpConnectionInfo = new TcpDisplayConnectionInfo(IPAddress.Parse("10.20.1.53"), 9761);
		/// <summary>
		/// Falls back to "COM1" when no default port name is available: 9600 baud, no parity, 8
		/// data bits, one stop bit, no handshake.
		/// </summary>
		private static SerialDisplayConnectionInfo _serialConnectionInfo = new SerialDisplayConnectionInfo(SerialDisplayConnectionInfo.DefaultPortName ?? "COM1", 9600, Parity.None, 8, StopBits.One, Handshake.None);
	}
}
