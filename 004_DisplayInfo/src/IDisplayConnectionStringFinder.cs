namespace DisplayInfo
{
    /// <summary>
    /// Finds the display connection string configured for a screen.
    /// </summary>
    public interface IDisplayConnectionStringFinder
    {
        string GetConnectionString(int screenIndex);

        bool IsScreenSupported(int screenIndex);

        bool IsScreenConfigured(int screenIndex);
    }
}
