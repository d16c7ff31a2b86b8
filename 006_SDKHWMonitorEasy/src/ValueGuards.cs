using System;

namespace SDK.Shared
{
	/// <summary>
	/// Argument checks.
	/// </summary>
	internal static class ValueGuards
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
