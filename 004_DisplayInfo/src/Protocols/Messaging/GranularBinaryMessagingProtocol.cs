namespace DisplayInfo.Protocols.Messaging
{
	using System;
	using System.IO;
	using System.Threading;
	using DisplayInfo.Protocols.Connections;


	/// <summary>
	/// A <see cref="BinaryMessagingProtocol"/> whose caller sends and receives in separate steps, holding
	/// the protocol's lock across them so no other exchange comes in between.
	/// </summary>
	public class GranularBinaryMessagingProtocol
		: BinaryMessagingProtocol
	{
		#region Construction

		/// <summary>
		/// Constructs a new instance of the <see cref="GranularBinaryMessagingProtocol"/> class.
		/// </summary>
		/// <param name="terminator">The byte that ends a reply.</param>
		/// <param name="connection">The connection to exchange messages on.</param>
		/// <param name="connectionManager">The manager the connection is released to on disposal.</param>
		/// <param name="keepOpen">True to leave the connection open on disposal, false to release it.</param>
		public GranularBinaryMessagingProtocol(int terminator, IConnection connection,
			IConnectionManager connectionManager, bool keepOpen)
			: base(connection, connectionManager, (byte) terminator, keepOpen)
		{
			_syncRoot = new object();
		}

		#endregion

		#region Properties

		/// <summary>
		/// The read and write timeout of the connection.
		/// </summary>
		public TimeSpan Timeout
		{
			set { Connection.Timeout = value; }
		}

		/// <summary>
		/// How many times <see cref="SendMessage(byte[])"/> writes again, reconnecting if the link
		/// closed, after a failed write.
		/// </summary>
		public int RetryCount { private get; set; }

		#endregion

		#region Messaging

		/// <summary>
		/// Takes the lock of this protocol and of the link, for this thread.
		/// </summary>
		public void AcquireLock()
		{
			Monitor.Enter(_syncRoot);
			Connection.AquireLock();
		}

		/// <summary>
		/// Releases the locks taken by <see cref="AcquireLock"/>.
		/// </summary>
		public void ReleaseLock()
		{
			try
			{
				Connection.ReleaseLock();
			}
			finally
			{
				Monitor.Exit(_syncRoot);
			}
		}

		/// <summary>
		/// Writes the message as it is.
		/// </summary>
		public void SendMessage(byte[] message)
		{
			for (var triesLeft = RetryCount;; --triesLeft)
			{
				try
				{
					Send(message);
					return;
				}
				catch (IOException)
				{
					if (triesLeft <= 0)
						throw;

					Connection.Connect();
				}
			}
		}

		/// <summary>
		/// Reads one reply, up to and including the terminator.
		/// </summary>
		public byte[] ReceiveResponse()
		{
			return ReceiveReply();
		}

		#endregion

		#region Fields

		private readonly object _syncRoot;

		#endregion
	}
}
