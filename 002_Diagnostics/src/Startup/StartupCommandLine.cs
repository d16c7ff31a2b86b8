using System;
using CommandLine;

namespace Diagnostics.Startup
{
    /// <summary>
    /// Chooses the startup handler from the command line: a verb with its options, or else the raw arguments
    /// (a snapshot file path, or nothing).
    /// </summary>
    public static class StartupCommandLine
    {
        /// <summary>
        /// Runs the startup handler that the arguments choose.
        /// </summary>
        /// <returns>True if the application should exit, false if a window now keeps it running</returns>
        public static Boolean Run(String[] args)
        {
            return CreateHandler(args).Startup();
        }

        public static IStartupHandler CreateHandler(String[] args)
        {
            switch (ParseOptions(args))
            {
                case StandardOptions options: return new NormalStartupHandler(options);
                case ClientOptions options: return new ClientStartupHandler(options);
                case ServerOptions options: return new ServerStartupHandler(options);
                case PrintOptions options: return new PrinterStartupHandler(options);
                case DumpOptions options: return new DumpDiagnosticsStartupHandler(options);
                case SetupOptions options: return new SetupStartupHandler(options);
                default: return new RawArgumentsStartupHandler(args);
            }
        }

        /// <summary>
        /// Parses the verb and its options.
        /// </summary>
        /// <returns>The options of the verb, or null when the arguments are no verb or its options are wrong</returns>
        public static Object ParseOptions(String[] args)
        {
            using (var parser = new Parser(settings => settings.HelpWriter = null))
            {
                return parser.ParseArguments<StandardOptions, ClientOptions, ServerOptions, PrintOptions, DumpOptions, SetupOptions>(args)
                    .MapResult(options => options, errors => null);
            }
        }
    }
}
