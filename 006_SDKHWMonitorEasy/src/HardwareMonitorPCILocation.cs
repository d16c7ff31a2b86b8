namespace SDK.HWMonitorEasy
{
	/// <summary>
	/// The PCI location (bus, device, function) of a monitored card.
	/// </summary>
	public class HardwareMonitorPCILocation
	{
		public HardwareMonitorPCILocation(int bus, int device, int function)
		{
			Bus = bus;
			Device = device;
			Function = function;
		}

		public int Bus
		{
			get;
		}

		public int Device
		{
			get;
		}

		public int Function
		{
			get;
		}

		/// <summary>
		/// Decodes a card handle reading. Without a card handle parameter the location is -1, which matches no PCI bus.
		/// </summary>
		internal static HardwareMonitorPCILocation FromCardHandle<ParamT>(IHardwareMonitorParameter<ParamT> cardHandle)
		{
			if (cardHandle == null)
			{
				return new HardwareMonitorPCILocation(-1, -1, -1);
			}

			// The low 16 bits of the card handle are split into PCI bus (bits 8 to 15), device (bits 3
			// to 7) and function (bits 0 to 2). For 0x0A1B this gives bus 10, device 3, function 3.
			int address = cardHandle.Current & 0xffff;

			return new HardwareMonitorPCILocation(address >> 8, (address >> 3) & 0x1f, address & 0x7);
		}
	}
}
