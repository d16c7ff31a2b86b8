/*
 * Reads and toggles Wake-on-LAN via LG command pair f, w, sent as data 1 for enabled and 0 for
 * disabled.
 */
using DisplayInfo.Protocols.Connections;

namespace DisplayInfo.Protocols.Implementations.LG {
	internal class WakeOnLANCommand : LGCommand {
		public WakeOnLANCommand(int setId, IConnection connection, IConnectionManager connectionManager, bool keepOpen = false)
			: base(new LGTransmissionPacket("f", "w", setId), connection, connectionManager, keepOpen) { }

		public bool IsWakeOnLANEnabled() {
			// Only a reply of 1 counts as enabled.
			return GetProperty<int>() == 1;
		}

		public void SetWakeOnLAN(bool isWakeOnLANEnabled) {
			SetProperty<int>((isWakeOnLANEnabled) ? 1 : 0);
		}
	}
}
