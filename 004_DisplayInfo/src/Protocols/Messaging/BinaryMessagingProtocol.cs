namespace DisplayInfo.Protocols.Messaging
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Threading;
	using DisplayInfo.Protocols.Connections;
	using DisplayInfo.Utilities;


	/// <summary>
	/// Sends a request over a connection and reads the display's reply. A reply ends with the
	/// terminator, which stays in the returned bytes; without a terminator it ends when the display
	/// stops sending.
	/// </summary>
	public class BinaryMessagingProtocol
		: BaseDisposable
	{
		#region Construction

		/// <summary>
		/// Constructs a new instance of the <see cref="BinaryMessagingProtocol"/> class.
		/// </summary>
		/// <param name="connection">The connection to exchange messages on.</param>
		/// <param name="connectionManager">The manager the connection is released to on disposal.</param>
		/// <param name="terminator">The byte that ends a reply, or <c>null</c> when replies have none.</param>
		/// <param name="keepOpen">True to leave the connection open on disposal, false to release it.</param>
		public BinaryMessagingProtocol(IConnection connection, IConnectionManager connectionManager, byte? terminator,
			bool keepOpen)
			: this(connection, connectionManager, terminator.HasValue ? new[] {terminator.Value} : new byte[0], keepOpen)
		{
		}

		/// <summary>
		/// Constructs a new instance with a terminator of any length (none when empty).
		/// </summary>
		protected BinaryMessagingProtocol(IConnection connection, IConnectionManager connectionManager, byte[] terminator,
			bool keepOpen)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));
			if (connectionManager == null)
				throw new ArgumentNullException(nameof(connectionManager));

			Connection = connection;
			_connectionManager = connectionManager;
			_terminator = terminator;
			_keepOpen = keepOpen;
		}

		#endregion

		#region Properties

		/// <summary>
		/// The connection messages are exchanged on.
		/// </summary>
		public IConnection Connection { get; }

		#endregion

		#region Messaging

		/// <summary>
		/// Sends the message and returns the reply.
		/// </summary>
		/// <param name="message">The message, sent as it is.</param>
		/// <param name="retries">How many times to send again (reconnecting if the link closed) after a failed
		/// exchange.</param>
		/// <param name="validate">True to count an empty reply as a failed exchange.</param>
		/// <returns>The reply.</returns>
		/// <exception cref="IOException">The link failed or timed out on the last try.</exception>
		/// <exception cref="ProtocolResponseException">The last reply was empty and <paramref name="validate"/> is set.</exception>
		public byte[] SendMessage(byte[] message, int retries, bool validate)
		{
			ThrowIfDisposed();

			// The link's lock is held across request and reply, so no other thread or process
			// exchanges in between.
			Connection.AquireLock();
			try
			{
				for (var triesLeft = retries;; --triesLeft)
				{
					try
					{
						Send(message);
						var response = ReceiveReply();
						if (!validate || response.Length > _terminator.Length)
							return response;

						if (triesLeft <= 0)
							throw new ProtocolResponseException("The display sent an empty reply", false);
					}
					catch (IOException)
					{
						if (triesLeft <= 0)
							throw;

						// Opens the link again when it was closed; an open one is kept.
						Connection.Connect();
					}
				}
			}
			finally
			{
				Connection.ReleaseLock();
			}
		}

		/// <summary>
		/// Drops anything left unread from an earlier exchange, then writes the message.
		/// </summary>
		protected void Send(byte[] message)
		{
			ThrowIfDisposed();

			while (Connection.HasReadableData())
				Connection.Read(new byte[256], 0, 256);

			Connection.Write(message, 0, message.Length);
		}

		/// <summary>
		/// Reads one reply: up to and including the terminator, or, without one, until the display has
		/// been silent for a moment after the first byte.
		/// </summary>
		protected byte[] ReceiveReply()
		{
			ThrowIfDisposed();

			var reply = new List<byte>();
			var buffer = new byte[_terminator.Length == 0 ? 256 : 1];
			while (true)
			{
				var count = Connection.Read(buffer, 0, buffer.Length);
				if (count == 0)
				{
					// The display closed the link: close our end too, so the next connect opens a new one.
					Connection.Disconnect();
					throw new IOException("The display closed the connection");
				}

				reply.AddRange(buffer.Take(count));
				if (_terminator.Length == 0 ? !WaitForData() : EndsWithTerminator(reply))
					return reply.ToArray();
			}
		}

		private bool EndsWithTerminator(List<byte> reply)
		{
			return reply.Count >= _terminator.Length
				&& _terminator.SequenceEqual(reply.Skip(reply.Count - _terminator.Length));
		}

		private bool WaitForData()
		{
			for (var i = 0; i < QuietChecks; ++i)
			{
				if (Connection.HasReadableData())
					return true;

				Thread.Sleep(QuietCheckInterval);
			}

			return false;
		}

		#endregion

		#region IDisposable Implementation

		/// <inheritdoc />
		protected override void Dispose(bool isDisposing)
		{
			if (IsDisposed)
				return;

			if (isDisposing && !_keepOpen)
				_connectionManager.Release(Connection);

			base.Dispose(isDisposing);
		}

		#endregion

		#region Fields

		/// <summary>
		/// A reply without terminator is complete after this many checks find no more data.
		/// </summary>
		private const int QuietChecks = 5;
		private const int QuietCheckInterval = 10;

		private readonly IConnectionManager _connectionManager;
		private readonly byte[] _terminator;
		private readonly bool _keepOpen;

		#endregion
	}
}
