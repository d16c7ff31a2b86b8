/*
 * Describes the entry point that turns a screen index, a connection string, or a protocol name
 * plus connection details into a connected IDisplay. Each of the six connect forms has a
 * synchronous overload and a task-returning overload. KnownProtocols lists the protocols it can
 * use. IsScreenSupported and IsScreenConfigured let a caller check a screen index before
 * connecting by index. The manager is disposable, so it owns resources beyond a single call.
 */
using DisplayInfo.Protocols;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DisplayInfo
{
    public interface IDisplayConnectionManager
        : IDisposable
    {
        IReadOnlyList<DisplayProtocolInfo> KnownProtocols { get; }

        IDisplay ConnectToDisplay(int screenIndex);

        bool IsScreenSupported(int screenIndex);

        bool IsScreenConfigured(int screenIndex);

        IDisplay ConnectToDisplay(string connectionString);

        IDisplay ConnectToDisplay(DisplayConnectionString connectionString);

        IDisplay ConnectToDisplay(string protocol, string connectionString);

        IDisplay ConnectToDisplay(string protocol, DisplayConnectionString connectionString);

        IDisplay ConnectToDisplay(string protocol, DisplayConnectionInfo connectionInfo);

        Task<IDisplay> ConnectToDisplayAsync(int screenIndex);

        Task<IDisplay> ConnectToDisplayAsync(string connectionString);

        Task<IDisplay> ConnectToDisplayAsync(DisplayConnectionString connectionString);

        Task<IDisplay> ConnectToDisplayAsync(string protocol, string connectionString);

        Task<IDisplay> ConnectToDisplayAsync(string protocol, DisplayConnectionString connectionString);

        Task<IDisplay> ConnectToDisplayAsync(string protocol, DisplayConnectionInfo connectionInfo);

        /// <summary>
        /// Builds displayCount connection infos for the named protocol, starting from the base
        /// connection details.
        /// </summary>
        IList<DisplayConnectionInfo> AutoGenerateConnectionInfo(string protocol, DisplayConnectionInfo baseConnectionInfo, int displayCount);
    }
}
