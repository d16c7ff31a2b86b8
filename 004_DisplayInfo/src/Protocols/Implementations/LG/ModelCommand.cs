/*
 * Fetches the display model name with LG command pair f, v, whose reply data is hex-encoded ASCII.
 */
using System;
using System.Text;
using DisplayInfo.Protocols.Connections;

namespace DisplayInfo.Protocols.Implementations.LG {
	internal class ModelCommand : LGCommand {
		public ModelCommand(int setId, IConnection connection, IConnectionManager connectionManager, bool keepOpen = false)
			: base(new LGTransmissionPacket("f", "v", setId), connection, connectionManager, keepOpen) { }

		public string GetModel() {
			string response = GetProperty<string>();
			int numChars = response.Length;
			byte[] bytes = new byte[numChars / 2];
			// Each pair of hex digits becomes one byte, e.g. 41 gives 0x41, which ASCII decodes as
			// A.
			for (int i = 0; i < numChars; i += 2) {
				bytes[i / 2] = Convert.ToByte(response.Substring(i, 2), 16);
			}
			return Encoding.ASCII.GetString(bytes);
		}
	}
}
