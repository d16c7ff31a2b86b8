using System;
using CommandLine;

namespace Diagnostics.Startup
{
    /// <summary>
    /// Options of the normal start: the diagnostics of this machine in the main window.
    /// </summary>
    [Verb("normal", HelpText = "Shows the diagnostics of this machine.")]
    public sealed class StandardOptions
    {
        [Option("safemode", HelpText = "Starts in safe mode.")]
        public Boolean SafeMode { get; set; }
    }

    /// <summary>
    /// Options shared by the modes that connect to, or serve on, a host and port.
    /// </summary>
    public abstract class HostOptions
    {
        [Option("host", Required = true, HelpText = "The host name.")]
        public String Host { get; set; }

        [Option("port", Required = true, HelpText = "The TCP port.")]
        public Int32 Port { get; set; }

        [Option("page", HelpText = "The page to open, as alarm source text (e.g. ChassisDetails:0).")]
        public String Page { get; set; }
    }

    /// <summary>
    /// Options of the client mode: the main window on a remote server.
    /// </summary>
    [Verb("client", HelpText = "Shows the diagnostics of a remote server.")]
    public sealed class ClientOptions : HostOptions
    {
    }

    /// <summary>
    /// Options of the server mode: the diagnostics of this machine served to clients.
    /// </summary>
    [Verb("server", HelpText = "Serves the diagnostics of this machine.")]
    public sealed class ServerOptions : HostOptions
    {
    }

    /// <summary>
    /// Options of the print mode: the back panel of this machine, or of the remote server given.
    /// </summary>
    [Verb("print", HelpText = "Prints the back panel of this machine or of a remote server.")]
    public sealed class PrintOptions
    {
        [Option("host", HelpText = "The remote host; none for this machine.")]
        public String Host { get; set; }

        [Option("port", HelpText = "The remote TCP port.")]
        public Int32 Port { get; set; }
    }

    /// <summary>
    /// Options of the dump mode: a snapshot's raw files written next to it.
    /// </summary>
    [Verb("dump", HelpText = "Writes the raw files of a snapshot to a folder next to it.")]
    public sealed class DumpOptions
    {
    }

    /// <summary>
    /// Options of the setup mode, run after installation.
    /// </summary>
    [Verb("setup", HelpText = "Prepares the first run after installation.")]
    public sealed class SetupOptions
    {
    }
}
