/*
 * Reads and sets the display language via LG command pair f, i.
 */
using DisplayInfo.Protocols.Connections;

namespace DisplayInfo.Protocols.Implementations.LG {
	internal class LanguageCommand : LGCommand {
		public LanguageCommand(int setId, IConnection connection, IConnectionManager connectionManager, bool keepOpen = false)
			: base(new LGTransmissionPacket("f", "i", setId), connection, connectionManager, keepOpen) { }

		public LGLanguage GetCurrentLanguage() {
			return GetProperty<LGLanguage>();
		}

		public void SetLanguage(LGLanguage language) {
			// The enum's integer value is sent as uppercase hex, e.g. 10 as A.
			SetProperty(language);
		}
	}
}
