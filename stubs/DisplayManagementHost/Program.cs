// Stand-in for the display-management host, the program that serves this machine's displays to
// Diagnostics (DisplayInfo.Wcf.RemoteDisplayConnectionManager). It serves the DisplayInfo
// connection manager at net.pipe://localhost/DDCT/DisplayConnectionManager until Enter is
// pressed. Named pipes need Windows (Mono's WCF has no duplex named-pipe channel).
using System;
using System.ServiceModel;
using DisplayInfo;
using DisplayInfo.Wcf.Remote;

namespace DisplayManagementHost
{
    internal static class Program
    {
        private static void Main()
        {
            using (var manager = new DisplayConnectionManager())
            using (var service = new ConnectionManagerService(manager))
            {
                var host = new ServiceHost(service);
                host.AddServiceEndpoint(typeof(IRemoteDisplayConnectionHandler), new NetNamedPipeBinding(), "net.pipe://localhost/DDCT/DisplayConnectionManager");
                host.Open();
                Console.WriteLine("Serving the display connection manager at net.pipe://localhost/DDCT/DisplayConnectionManager; Enter stops.");
                Console.ReadLine();
                host.Close();
            }
        }
    }
}
