using DisplayInfo.Protocols.Connections;

namespace DisplayInfo.Protocols.Implementations.LG {
	internal class PowerStateCommand : LGCommand {
		public PowerStateCommand(int setId, IConnection connection, IConnectionManager connectionManager, bool keepOpen = false)
			: base(new LGTransmissionPacket("k", "a", setId), connection, connectionManager, keepOpen) { }

		public PowerState GetPowerState() {
			// The display answers 1 when on and 0 when its screen is off.
			return GetProperty<int>() == 1 ? PowerState.On : PowerState.Off;
		}
	}
}
