namespace DisplayInfo.Native
{
    /// <summary>
    /// Result of a call into the screen-information library.
    /// </summary>
    internal enum NativeLORVEREXResultCode : int
    {
        Success = 0,
        NotInitialized = 1,
        InvalidScreenIndex = 2,
    }
}
