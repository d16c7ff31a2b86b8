using Microsoft.Win32;

namespace DiagSuiteInstall.Utilities
{
	/// <summary>
	/// Utility methods for working with registry.
	/// </summary>
	public static class RegistryUtilities
	{
		/// <summary>
		/// Opens the key or creates it if it does not exist.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="name">The name.</param>
		/// <returns></returns>
		public static RegistryKey OpenOrCreateKey(RegistryKey parent, string name)
		{
			// Opened writable so the caller can set values; CreateSubKey also returns a writable
			// key. The caller owns and must dispose the returned key.
			RegistryKey key = parent.OpenSubKey(name, true);
			if (key == null)
			{
				// doesnt exist create it
				key = parent.CreateSubKey(name);
			}
			return key;
		}
	}
}
