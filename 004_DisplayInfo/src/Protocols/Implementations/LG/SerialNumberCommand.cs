using DisplayInfo.Protocols.Connections;

namespace DisplayInfo.Protocols.Implementations.LG {
	internal class SerialNumberCommand : LGCommand {
		public SerialNumberCommand(int setId, IConnection connection, IConnectionManager connectionManager, bool keepOpen = false)
			: base(new LGTransmissionPacket("f", "y", setId), connection, connectionManager, keepOpen) { }

		public string GetSerialNumber() {
			return GetProperty<string>();
		}
	}
}
