// Stand-in for the capture-card SDK's signal type (SDK.Shared.Rgb): only the values the suite names.
namespace SDK.Shared.Rgb
{
	/// <summary>
	/// The kind of signal on a capture input.
	/// </summary>
	public enum SignalType
	{
		NONE,
		ANALOG
	}
}
