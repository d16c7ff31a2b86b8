// Stand-in for the screen-information native library (LORVEREX) that ConnectionStringFinder
// calls, which cannot be had here. Compiled into DisplayInfo.dll in place of its P/Invoke
// declarations. It answers from a text file of screen entries named by the environment variable
// DISPLAYINFO_SCREEN_FILE: line N describes screen N as
//     <supported> <configured> <display connection string>
// for example "true true Protocol=Dummy;Host=127.0.0.1;Port=1000". Without the file every
// call fails with NotInitialized, as on a machine without the library.
using System;
using System.IO;

namespace DisplayInfo.Native
{
    internal static class NativeMethods
    {
        public const string ScreenFileVariable = "DISPLAYINFO_SCREEN_FILE";

        public static NativeLORVEREXResultCode LORVEREXLoad(out IntPtr libraryHandle)
        {
            var loaded = File.Exists(Environment.GetEnvironmentVariable(ScreenFileVariable) ?? "");
            libraryHandle = loaded ? new IntPtr(1) : IntPtr.Zero;
            return loaded ? NativeLORVEREXResultCode.Success : NativeLORVEREXResultCode.NotInitialized;
        }

        public static NativeLORVEREXResultCode LORVEREXGetScreenInformation(uint screenIndex, ref NativeLORVEREXScreenInfo screenInfo)
        {
            var path = Environment.GetEnvironmentVariable(ScreenFileVariable);
            if (!File.Exists(path ?? ""))
                return NativeLORVEREXResultCode.NotInitialized;

            var lines = File.ReadAllLines(path);
            if (screenIndex >= lines.Length)
                return NativeLORVEREXResultCode.InvalidScreenIndex;

            var fields = lines[screenIndex].Trim().Split(new[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
            screenInfo.Size = (uint)NativeLORVEREXScreenInfo.SizeInBytes;
            screenInfo.Index = (short)screenIndex;
            screenInfo.IsDisplayManagementSupported = fields.Length > 0 && bool.Parse(fields[0]);
            screenInfo.IsDisplayManagementConfigured = fields.Length > 1 && bool.Parse(fields[1]);
            screenInfo.DisplayConnectionString = fields.Length > 2 ? fields[2] : null;
            return NativeLORVEREXResultCode.Success;
        }
    }
}
