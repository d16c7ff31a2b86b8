// Stand-in display (stubs/DisplayStandIn): the command line.
//     DisplayStandIn <tcp port> [display id ...] [--wol <udp port>] [--mac <address>]
// Ids default to 1. An empty address (--mac "") is the one the library finds for 127.0.0.1: the
// loopback has none. Then, one a line on standard input: "drop" closes the link and refuses new
// ones, "start" listens again, "set <id> <field> <value>" changes a display's state (e.g.
// "set 1 TemperatureError true"), "quit" ends.
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading;

namespace DisplayStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 0 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: DisplayStandIn <tcp port> [display id ...] [--wol <udp port>] [--mac <address>]");
                return 2;
            }

            var ids = new List<int>();
            int wakeOnLanPort = 0;
            PhysicalAddress macAddress = null;
            for (var i = 1; i < args.Length; ++i)
            {
                if (args[i] == "--wol")
                    wakeOnLanPort = int.Parse(args[++i]);
                else if (args[i] == "--mac")
                    macAddress = args[++i].Length == 0 ? PhysicalAddress.None : PhysicalAddress.Parse(args[i].ToUpperInvariant().Replace(':', '-'));
                else
                    ids.Add(int.Parse(args[i]));
            }

            if (ids.Count == 0)
                ids.Add(1);

            using (var display = new StandInDisplay(port, ids, wakeOnLanPort, macAddress))
            {
                display.Start();
                Console.WriteLine($"Displays {string.Join(", ", ids)} on 127.0.0.1:{display.Port}, Wake-on-LAN on UDP 127.0.0.1:{display.WakeOnLanPort} for {display.MacAddress}");

                string line;
                while ((line = Console.ReadLine()) != "quit")
                {
                    if (line == null)
                    {
                        // No console: run until killed.
                        Thread.Sleep(Timeout.Infinite);
                    }

                    var words = line.Split(' ');
                    if (words[0] == "drop")
                        display.Drop();
                    else if (words[0] == "start")
                        display.Start();
                    else if (words[0] == "set" && words.Length == 4 && display[int.Parse(words[1])] is DisplayState state)
                    {
                        var field = typeof(DisplayState).GetField(words[2]);
                        field?.SetValue(state, Convert.ChangeType(words[3], field.FieldType));
                    }
                }
            }

            return 0;
        }
    }
}
