using System;
using Diagnostics.Startup;
using Xunit;

namespace Diagnostics.Tests
{
    public sealed class StartupTests
    {
        [Theory]
        [InlineData(typeof(NormalStartupHandler), "normal", "--safemode")]
        [InlineData(typeof(ClientStartupHandler), "client", "--host", "viewer", "--port", "8000")]
        [InlineData(typeof(ServerStartupHandler), "server", "--host", "127.0.0.1", "--port", "8000", "--page", "Alarms:0")]
        [InlineData(typeof(PrinterStartupHandler), "print")]
        [InlineData(typeof(DumpDiagnosticsStartupHandler), "dump")]
        [InlineData(typeof(SetupStartupHandler), "setup")]
        [InlineData(typeof(RawArgumentsStartupHandler), @"C:\Snapshots\Snapshot 1.snpx")]
        [InlineData(typeof(RawArgumentsStartupHandler))]
        [InlineData(typeof(RawArgumentsStartupHandler), "frobnicate")]
        [InlineData(typeof(RawArgumentsStartupHandler), "client", "--port", "8000")]
        public void TheCommandLineChoosesTheHandler(Type handler, params string[] args)
        {
            Assert.IsType(handler, StartupCommandLine.CreateHandler(args));
        }

        [Fact]
        public void TheVerbsCarryTheirOptions()
        {
            var client = Assert.IsType<ClientOptions>(StartupCommandLine.ParseOptions(new[] { "client", "--host", "viewer", "--port", "8000", "--page", "ChassisDetails:0" }));
            Assert.Equal(("viewer", 8000, "ChassisDetails:0"), (client.Host, client.Port, client.Page));
            var print = Assert.IsType<PrintOptions>(StartupCommandLine.ParseOptions(new[] { "print", "--host", "server", "--port", "8001" }));
            Assert.Equal(("server", 8001), (print.Host, print.Port));
            Assert.Null(Assert.IsType<PrintOptions>(StartupCommandLine.ParseOptions(new[] { "print" })).Host);
            Assert.True(Assert.IsType<StandardOptions>(StartupCommandLine.ParseOptions(new[] { "normal", "--safemode" })).SafeMode);
        }

        [Fact]
        public void TheSetupModeEndsTheProgram()
        {
            Assert.True(StartupCommandLine.Run(new[] { "setup" }));
        }
    }
}
