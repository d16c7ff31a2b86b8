using System;
using System.Diagnostics;
using System.Linq;
using DisplayInfo;

namespace DisplayInfo.Example
{
    /// <summary>
    /// Connects to a display through the connection manager and prints its properties:
    ///     DisplayInfo.Example [--trace] &lt;protocol&gt; &lt;connection string&gt;
    ///     DisplayInfo.Example [--trace] &lt;connection string naming its protocol&gt;
    ///     DisplayInfo.Example [--trace] &lt;screen index&gt;
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.FirstOrDefault() == "--trace")
            {
                Logger.TraceMessages = true;
                Trace.Listeners.Add(new ConsoleTraceListener());
                args = args.Skip(1).ToArray();
            }

            if (args.Length < 1 || args.Length > 2)
            {
                Console.Error.WriteLine("usage: DisplayInfo.Example [--trace] (<protocol> <connection string> | <connection string> | <screen index>)");
                return 2;
            }

            try
            {
                using (var manager = new DisplayConnectionManager())
                using (var display = args.Length == 2 ? manager.ConnectToDisplay(args[0], args[1])
                    : int.TryParse(args[0], out var screenIndex) ? manager.ConnectToDisplay(screenIndex)
                    : manager.ConnectToDisplay(args[0]))
                {
                    Console.WriteLine($"DisplayType: {display.DisplayType}");
                    foreach (var property in display.GetType().GetInterfaces()
                        .Where(i => i.Name.StartsWith("IDisplayHas"))
                        .SelectMany(i => i.GetProperties()).GroupBy(p => p.Name).Select(g => g.First()).OrderBy(p => p.Name))
                    {
                        object value;
                        try
                        {
                            value = property.GetValue(display);
                        }
                        catch (Exception ex)
                        {
                            value = "(" + (ex.InnerException ?? ex).Message + ")";
                        }

                        var list = value as System.Collections.IEnumerable;
                        Console.WriteLine($"{property.Name}: {(list != null && !(value is string) ? string.Join(", ", list.Cast<object>()) : value)}");
                    }

                    foreach (var sensor in display.TemperatureSensors)
                        Console.WriteLine($"{sensor.Name}: {sensor.CurrentTemperature?.ToString("0.0") ?? "-"} °C ({sensor.AlarmState})");
                    foreach (var fan in display.Fans)
                        Console.WriteLine($"{fan.Name}: {fan.Rpm?.ToString() ?? "-"} rpm ({fan.AlarmState})");
                }

                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
