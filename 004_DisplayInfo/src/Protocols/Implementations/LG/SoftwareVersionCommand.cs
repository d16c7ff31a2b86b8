/*
 * Reads the display's software version with LG command pair f, z, returning the reply data as a
 * string.
 */
using DisplayInfo.Protocols.Connections;

namespace DisplayInfo.Protocols.Implementations.LG {
	internal class SoftwareVersionCommand : LGCommand {
		public SoftwareVersionCommand(int setId, IConnection connection, IConnectionManager connectionManager, bool keepOpen = false)
			: base(new LGTransmissionPacket("f", "z", setId), connection, connectionManager, keepOpen) { }

		public string GetSoftwareVersion() {
			// Yields null if conversion throws NotSupportedException.
			return GetProperty<string>();
		}
	}
}
