/*
 * Queries a display's temperature using LG command pair d, n with the default get data.
 */
using DisplayInfo.Protocols.Connections;

namespace DisplayInfo.Protocols.Implementations.LG {
	internal class CurrentTemperatureCommand : LGCommand {
		public CurrentTemperatureCommand(int setId, IConnection connection, IConnectionManager connectionManager, bool keepOpen = false)
			: base(new LGTransmissionPacket("d", "n", setId), connection, connectionManager, keepOpen) { }

		public int GetCurrentTemperature() {
			// Yields 0 if the int conversion throws NotSupportedException; a mismatched set ID or
			// ACK throws ProtocolResponseException.
			return GetProperty<int>();
		}
	}
}
