namespace DisplayInfo.Protocols.Messaging
{
	using System;
	using System.Text;
	using DisplayInfo.Protocols.Connections;


	/// <summary>
	/// Exchanges text messages: each message goes out followed by the send terminator, and a reply
	/// is read up to the reply terminator, which is left out of the returned text.
	/// </summary>
	public class TextMessagingProtocol
		: BinaryMessagingProtocol
	{
		#region Construction

		/// <summary>
		/// Constructs a new instance of the <see cref="TextMessagingProtocol"/> class.
		/// </summary>
		/// <param name="connection">The connection to exchange messages on.</param>
		/// <param name="connectionManager">The manager the connection is released to on disposal.</param>
		/// <param name="encoding">The encoding of the text on the wire.</param>
		/// <param name="sendTerminator">The text appended to each message sent.</param>
		/// <param name="replyTerminator">The text that ends a reply.</param>
		/// <param name="keepOpen">True to leave the connection open on disposal, false to release it.</param>
		public TextMessagingProtocol(IConnection connection, IConnectionManager connectionManager, Encoding encoding,
			string sendTerminator, string replyTerminator, bool keepOpen)
			: base(connection, connectionManager, encoding.GetBytes(replyTerminator), keepOpen)
		{
			_encoding = encoding;
			_sendTerminator = sendTerminator;
			_replyTerminator = replyTerminator;
		}

		#endregion

		#region Messaging

		/// <summary>
		/// Sends the message and returns the reply without its terminator.
		/// </summary>
		/// <param name="message">The message, without the send terminator.</param>
		/// <param name="triesRemaining">How many times in all the message may be sent.</param>
		/// <param name="validateResponseTransmission">True to count an empty reply as a failed try.</param>
		public string SendMessage(string message, int triesRemaining, bool validateResponseTransmission)
		{
			var reply = _encoding.GetString(SendMessage(_encoding.GetBytes(message + _sendTerminator),
				Math.Max(triesRemaining - 1, 0), validateResponseTransmission));

			return reply.Substring(0, reply.Length - _replyTerminator.Length);
		}

		#endregion

		#region Fields

		private readonly Encoding _encoding;
		private readonly string _sendTerminator;
		private readonly string _replyTerminator;

		#endregion
	}
}
