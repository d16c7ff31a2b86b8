using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using DisplayInfo.Protocols.Connections;
using Xunit;

namespace DisplayInfo.Tests
{
    public class ConnectionManagerTests
    {
        [Fact]
        public void OneLinkIsSharedPerAddressAndClosedAfterTheLastRelease()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var trace = new StringWriter();
            var traceListener = new TextWriterTraceListener(trace);
            Trace.Listeners.Add(traceListener);
            Logger.TraceMessages = true;
            try
            {
                using (var manager = new ConnectionManager())
                {
                    var first = manager.AquireTcpClient("127.0.0.1", port);
                    var second = manager.AquireTcpClient("localhost", port);
                    Assert.Same(first, second);

                    Assert.True(first.Connect());
                    using (var peer = listener.AcceptTcpClient())
                    {
                        first.Write(new byte[] { 0x41, 0x42 }, 0, 2);
                        Assert.Equal(0x41, peer.GetStream().ReadByte());
                        Assert.Contains($"127.0.0.1:{port} sent 41 42", trace.ToString());

                        manager.Release(second);
                        Assert.True(first.IsConnected);
                        manager.Release(first);
                        Assert.Throws<ObjectDisposedException>(() => first.IsConnected);
                        Assert.NotSame(first, manager.AquireTcpClient("localhost", port));
                    }
                }
            }
            finally
            {
                Logger.TraceMessages = false;
                Trace.Listeners.Remove(traceListener);
                listener.Stop();
            }
        }
    }
}
