using System;
using System.Text;
using DisplayInfo.Protocols.Connections;
using DisplayInfo.Protocols.Messaging;
using DisplayInfo.Utilities;

namespace DisplayInfo.Protocols.Implementations.LG {
	/// <summary>
	/// Stores the L/G Command Transmission in the L/G RS-232 Protocol.
	/// </summary>
	internal class LGTransmissionPacket {
		public string Command1 { get; private set; }
		public string Command2 { get; private set; }
		public int SetId { get; private set; }
		public string Data { get; set; }
		public string DefaultGet { get; }

		/// <summary>
		/// Builds e.g. "ka 01 ff" for command "k","a", set ID 1 and the default get data; SetId is
		/// zero-padded to two digits.
		/// </summary>
		public string Message => $"{Command1}{Command2} {SetId:D2} {Data}";

		/// <summary>
		/// Creates a L/G Command Transmission packet.
		/// </summary>
		/// <param name="command1">The primary command (lowercase).</param>
		/// <param name="command2">The secondary command (lowercase).</param>
		/// <param name="setId">The set ID of the device to control.</param>
		/// <param name="defaultGetCommand">The default get command</param>
		public LGTransmissionPacket(string command1, string command2, int setId, string defaultGetCommand = "ff") {
			Command1 = command1;
			Command2 = command2;
			SetId = setId;
			// Data starts as the get value so a new packet is ready to query; SetProperty
			// overwrites it.
			Data = defaultGetCommand;
			DefaultGet = defaultGetCommand;
		}
	}

	/// <summary>
	/// Stores the L/G Command Response in the L/G RS-232 Protocol.
	/// </summary>
	internal class LGResponsePacket {
		public string Command2 { get; private set; }
		public int SetId { get; private set; }
		public ACK Acknowledgement { get; private set; }
		public string Data { get; private set; }

		/// <summary>
		/// Creates a L/G Command Response packet.
		/// </summary>
		/// <param name="command2">The echoed secondary command (lowercase).</param>
		/// <param name="setId">The set ID of the device.</param>
		/// <param name="ack">The acknowledgement code.</param>
		/// <param name="data">The returned data.</param>
		public LGResponsePacket(string command2, int setId, ACK ack, string data) {
			Command2 = command2;
			SetId = setId;
			Acknowledgement = ack;
			Data = data;
		}
	}

	/// <summary>
	/// Base class for LG commands.
	/// </summary>
	internal abstract class LGCommand : BaseDisposable {
		protected LGTransmissionPacket Transmission { get; private set; }
		protected TextMessagingProtocol MessagingProtocol { get; }
		public LGResponsePacket Response { get; private set; }

		public LGCommand(LGTransmissionPacket transmission, IConnection connection, IConnectionManager connectionManager, bool keepOpen = false) {
			Transmission = transmission;
			// Replies end with "\r" and begin after "x", matching the framing the response parser
			// expects.
			MessagingProtocol = new TextMessagingProtocol(connection, connectionManager, Encoding.ASCII, "\r", "x", keepOpen);
		}

		protected virtual T GetProperty<T>(bool validateSetId = true, ACK expectedACK = ACK.OK) {
			// Restores the get value, since a previous SetProperty on this command leaves its hex
			// data in place.
			Transmission.Data = Transmission.DefaultGet;

			SendMessageAndCheckResponse();

			// Some callers skip the set ID check, for example when the reply may come from a
			// different set than the one addressed.
			if (validateSetId && Response.SetId != Transmission.SetId) {
				throw new ProtocolResponseException($"LG Transmission SetId: {Transmission.SetId}" + Environment.NewLine +
					$"LG Response SetId: {Response.SetId}");
			}

			if (Response.Acknowledgement != expectedACK) {
				throw new ProtocolResponseException($"{GetType().Name} GetProperty: Incorrect ACK Response",
					incorrectACK: true);
			}

			// Only int requests are parsed as command properties; other types go through the plain
			// string conversion.
			try {
				return StringUtilities.ConvertParameterFromString<T>(Response.Data, isCommandProperty: typeof(T) == typeof(int));
			} catch (NotSupportedException) {
				// in single value conversion, return the default value for the type
				return default(T);
			}
		}

		protected string SetProperty<T>(T value, ACK expectedACK = ACK.OK) {
			// Values go out as uppercase hex with no padding, so 10 is sent as "A" and an enum is
			// sent by its numeric value.
			Transmission.Data = Convert.ToInt32(value).ToString("X");

			SendMessageAndCheckResponse();

			if (Response.SetId != Transmission.SetId) {
				throw new ProtocolResponseException($"LG Transmission SetId: {Transmission.SetId}" + Environment.NewLine +
					$"LG Response SetId: {Response.SetId}");
			}

			if (Response.Acknowledgement != expectedACK) {
				throw new ProtocolResponseException($"{GetType().Name} SetProperty: Incorrect ACK Response",
					incorrectACK: true);
			}

			return Response.Data;
		}

		/// <summary>
		/// Expects a reply like "a 01 OK55": echoed Command2, set ID, then a two-character ACK
		/// directly followed by the data. A reply with fewer than three fields or a third field
		/// shorter than two characters throws before any check.
		/// </summary>
		protected LGResponsePacket CheckAndWrapResponse(string response) {
			string[] responses = response.Split(' ');
			if (responses[0] != Transmission.Command2) {
				throw new ProtocolResponseException($"LG Transmission Command2: {Transmission.Command2}" + Environment.NewLine +
					$"LG Response Command2: {responses[0]}");
			}

			int setId;
			// The set ID is parsed as decimal, the same way it is written in Message.
			if (!int.TryParse(responses[1], out setId)) {
				throw new ProtocolResponseException($"LG Transmission SetId: {Transmission.SetId}" + Environment.NewLine +
					$"LG Response SetId string: {responses[1]}");
			}

			string ackStr = responses[2].Substring(0, 2);
			string data = responses[2].Substring(2);
			ACK ack;
			// The ACK text must match an ACK enum member name exactly, case included.
			if (!Enum.TryParse(ackStr, out ack)) {
				throw new ProtocolResponseException($"Unknown ACK in LG Protocol response: {ackStr}");
			}

			return new LGResponsePacket(responses[0], setId, ack, data);
		}

		protected void SendMessageAndCheckResponse() {
			// Retries up to five times; the messaging layer's own check is off because
			// CheckAndWrapResponse validates the reply here.
			string responseString = MessagingProtocol.SendMessage(Transmission.Message, triesRemaining: 5, validateResponseTransmission: false);
			Response = CheckAndWrapResponse(responseString);
		}

		protected override void Dispose(bool isDisposing) {
			if (IsDisposed) {
				return;
			}

			if (isDisposing) {
				// The messaging protocol is owned by this command and released with it.
				MessagingProtocol.Dispose();
			}

			base.Dispose(isDisposing);
		}
	}

	internal static class LGConstants {
		public static readonly string ManufacturerName = "LG";
	}
}
