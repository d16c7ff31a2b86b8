using System;
using System.Net;
using Xunit;

namespace DisplayInfo.Controls.Tests
{
    /// <summary>
    /// A Dummy display, connected through the connection manager as a host connects it.
    /// </summary>
    public sealed class DummyDisplay : IDisposable
    {
        private readonly DisplayConnectionManager _manager = new DisplayConnectionManager();

        public DummyDisplay()
        {
            Display = _manager.ConnectToDisplay("Dummy", new TcpDisplayConnectionInfo(IPAddress.Loopback, 1000));
        }

        public IDisplay Display { get; }

        public void Dispose()
        {
            Display.Dispose();
            _manager.Dispose();
        }
    }

    /// <summary>
    /// A test of WPF-bound code (the overview's dispatcher awaits and the WPF type scan, the
    /// generator's TextBox editors): Mono here cannot load those, so it runs on Windows only.
    /// </summary>
    public sealed class WindowsFactAttribute : FactAttribute
    {
        public WindowsFactAttribute()
        {
            if (Type.GetType("Mono.Runtime") != null)
                Skip = "WPF does not load under Mono";
        }
    }
}
