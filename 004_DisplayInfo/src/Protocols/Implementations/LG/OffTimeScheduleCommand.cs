/*
 * Reads and toggles the off-time schedule through LG command pair f, c, mapping the flag to data 1
 * or 0.
 */
using DisplayInfo.Protocols.Connections;

namespace DisplayInfo.Protocols.Implementations.LG {
	internal class OffTimeScheduleCommand : LGCommand {
		public OffTimeScheduleCommand(int setId, IConnection connection, IConnectionManager connectionManager, bool keepOpen = false)
			: base(new LGTransmissionPacket("f", "c", setId), connection, connectionManager, keepOpen) { }

		public bool IsOffTimeScheduleEnabled() {
			// Any reply value other than 1 reads as disabled.
			return GetProperty<int>() == 1;
		}

		public void SetOffTimeSchedule(bool isOffTimeScheduleEnabled) {
			SetProperty((isOffTimeScheduleEnabled) ? 1 : 0);
		}
	}
}
