namespace DisplayInfo.Protocols.Messaging
{
	/// <summary>
	/// The acknowledgement a display puts in its reply; the member names are the text on the wire.
	/// </summary>
	public enum ACK
	{
		/// <summary>
		/// The display carried out the request.
		/// </summary>
		OK,

		/// <summary>
		/// The display refused the request.
		/// </summary>
		NG
	}
}
