namespace Diagnostics.Shared.Services
{
    /// <summary>
    /// Where the diagnostics shown come from.
    /// </summary>
    public enum ServiceMode
    {
        /// <summary>This machine.</summary>
        Live,

        /// <summary>A snapshot file.</summary>
        Snapshot,

        /// <summary>This machine, also served to remote clients.</summary>
        Server,

        /// <summary>A remote server.</summary>
        RemoteClient
    }
}
