/*
 * Queries a native screen-information call for one screen index and reads its display-management
 * fields. Each method loads the native library, fills a newly created info struct, checks the
 * result code and the reported size, then inspects the support flag, the configured flag and the
 * connection string. GetConnectionString throws InvalidOperationException at the first check that
 * fails. The two Is... methods return false when the native call itself fails, but still throw on
 * a short size. Nothing is cached, so every call repeats the load and the query.
 */
namespace DisplayInfo.Protocols.Connections
{
	using System;
	using DisplayInfo.Native;
	using JetBrains.Annotations;


	/// <summary>
	/// Provides a class to retrieve the DTCP connection string for a given screen.
	/// </summary>
	/// <seealso cref="IDisplayConnectionStringFinder" />
	public sealed class ConnectionStringFinder
		: IDisplayConnectionStringFinder
	{
		/// <inheritdoc />
		[NotNull]
		public string GetConnectionString(int screenIndex)
		{
			// Rejected before the (uint) cast below, where -1 would otherwise become 4294967295
			// and be sent as a real index.
			if (screenIndex < 0)
				throw new ArgumentOutOfRangeException(nameof(screenIndex));

			IntPtr libraryHandle;
			NativeMethods.LORVEREXLoad(out libraryHandle);

			var screenInfo = NativeLORVEREXScreenInfo.Create();

			// The struct goes by ref, so the native call fills this same instance, and its Size
			// field is then compared with the size the managed struct declares.
			var getResult = NativeMethods.LORVEREXGetScreenInformation((uint) screenIndex, ref screenInfo);
			if (getResult != NativeLORVEREXResultCode.Success)
				throw new InvalidOperationException(
					"A problem occured while trying to determine the screen connection string");
			// The flags and string below are read only once the reported size covers the whole
			// struct.
			if (screenInfo.Size < NativeLORVEREXScreenInfo.SizeInBytes)
				throw new InvalidOperationException("Did not receive the expected amount of data");

			// Screen has to be capable of DTCP
			if (!screenInfo.IsDisplayManagementSupported)
				throw new InvalidOperationException("Display does not support display management");

			// Screen has to be set to enable DTCP
			if (!screenInfo.IsDisplayManagementConfigured)
				throw new InvalidOperationException("Display has not been configured to use display management");

			// A blank or whitespace-only string counts as unset, the same test IsScreenConfigured
			// uses.
			if (string.IsNullOrWhiteSpace(screenInfo.DisplayConnectionString))
				throw new InvalidOperationException("Display connection string has not been set");

			return screenInfo.DisplayConnectionString;
		}


		/// <inheritdoc />
		public bool IsScreenSupported(int screenIndex)
		{
			if (screenIndex < 0)
				throw new ArgumentOutOfRangeException(nameof(screenIndex));

			IntPtr libraryHandle;
			NativeMethods.LORVEREXLoad(out libraryHandle);

			var screenInfo = NativeLORVEREXScreenInfo.Create();

			var getResult = NativeMethods.LORVEREXGetScreenInformation((uint) screenIndex, ref screenInfo);
			// Unlike GetConnectionString, a failed native call means "not supported" here and is
			// not an error.
			if (getResult != NativeLORVEREXResultCode.Success)
				return false;
			if (screenInfo.Size < NativeLORVEREXScreenInfo.SizeInBytes) // Sanity check
				throw new InvalidOperationException("Did not receive the expected amount of data");

			return screenInfo.IsDisplayManagementSupported;
		}


		/// <inheritdoc />
		public bool IsScreenConfigured(int screenIndex)
		{
			if (screenIndex < 0)
				throw new ArgumentOutOfRangeException(nameof(screenIndex));

			IntPtr libraryHandle;
			NativeMethods.LORVEREXLoad(out libraryHandle);

			var screenInfo = NativeLORVEREXScreenInfo.Create();

			var getResult = NativeMethods.LORVEREXGetScreenInformation((uint) screenIndex, ref screenInfo);
			if (getResult != NativeLORVEREXResultCode.Success)
				return false;
			if (screenInfo.Size < NativeLORVEREXScreenInfo.SizeInBytes) // Sanity check
				throw new InvalidOperationException("Did not receive the expected amount of data");

			// Mirrors the last two checks of GetConnectionString, but does not look at the support
			// flag.
			return screenInfo.IsDisplayManagementConfigured && !string.IsNullOrWhiteSpace(screenInfo.DisplayConnectionString);
		}
	}
}
