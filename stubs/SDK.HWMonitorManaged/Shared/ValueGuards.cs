// Stand-in for the device SDK's argument checks (SDK.Shared.ValueGuards): the one check the hardware monitor calls.
using System;

namespace SDK.Shared
{
	/// <summary>
	/// Argument checks.
	/// </summary>
	public static class ValueGuards
	{
		/// <summary>
		/// Throws <see cref="ArgumentNullException" /> when <paramref name="value" /> is null.
		/// </summary>
		public static void ThrowIfNull(object value, string name)
		{
			if (value == null)
			{
				throw new ArgumentNullException(name);
			}
		}
	}
}
