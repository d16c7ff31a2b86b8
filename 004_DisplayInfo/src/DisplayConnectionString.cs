using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;

namespace DisplayInfo
{
    /// <summary>
    /// The text form of a protocol name and a display's connection info: "key=value" pairs split by
    /// ';', keys in any case. A TCP link is "Host" and "Port"; a serial link is "SerialPort" with
    /// optional "Baud" (9600), "Parity" (None), "DataBits" (8), "StopBits" (One) and "Handshake"
    /// (None). "Protocol" is optional; every other pair is a protocol argument. For example
    /// "Protocol=Samsung MDC;Host=192.168.0.10;Port=1515;Display Id=1" or
    /// "Protocol=Dummy;SerialPort=COM1;Baud=19200".
    /// </summary>
    public sealed class DisplayConnectionString
    {
        public DisplayConnectionString(string protocol, DisplayConnectionInfo connectionInfo)
        {
            Protocol = protocol;
            ConnectionInfo = connectionInfo ?? throw new ArgumentNullException(nameof(connectionInfo));
        }

        /// <summary>
        /// Null when the text names no protocol.
        /// </summary>
        public string Protocol { get; }

        public DisplayConnectionInfo ConnectionInfo { get; }

        /// <summary>
        /// Throws <see cref="FormatException"/> for text that is not of the form above.
        /// </summary>
        public static DisplayConnectionString Parse(string text)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));

            var pairs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var part in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Where(p => p.Trim().Length > 0))
            {
                var separator = part.IndexOf('=');
                if (separator <= 0)
                    throw new FormatException($"'{part.Trim()}' in display connection string '{text}' is not a key=value pair");

                var key = part.Substring(0, separator).Trim();
                if (pairs.ContainsKey(key))
                    throw new FormatException($"'{key}' appears twice in display connection string '{text}'");
                pairs.Add(key, part.Substring(separator + 1).Trim());
            }

            var protocol = Take(pairs, "Protocol");
            var host = Take(pairs, "Host");
            var port = Take(pairs, "Port");
            var serialPort = Take(pairs, "SerialPort");
            DisplayConnectionInfo connectionInfo;
            if (host != null && serialPort == null)
            {
                connectionInfo = new TcpDisplayConnectionInfo(host, ParseNumber(port, "Port", text), null);
            }
            else if (serialPort != null && host == null && port == null)
            {
                connectionInfo = new SerialDisplayConnectionInfo(serialPort,
                    ParseNumber(Take(pairs, "Baud") ?? "9600", "Baud", text),
                    ParseEnum<Parity>(Take(pairs, "Parity") ?? "None", text),
                    ParseNumber(Take(pairs, "DataBits") ?? "8", "DataBits", text),
                    ParseEnum<StopBits>(Take(pairs, "StopBits") ?? "One", text),
                    ParseEnum<Handshake>(Take(pairs, "Handshake") ?? "None", text));
            }
            else
            {
                throw new FormatException($"Display connection string '{text}' must name either Host and Port or SerialPort");
            }

            foreach (var pair in pairs)
                connectionInfo.SetParameter(pair.Key, pair.Value);

            return new DisplayConnectionString(protocol, connectionInfo);
        }

        private static string Take(Dictionary<string, string> pairs, string key)
        {
            string value;
            if (pairs.TryGetValue(key, out value))
                pairs.Remove(key);
            return value;
        }

        private static int ParseNumber(string value, string key, string text)
        {
            int number;
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                throw new FormatException($"{key} '{value}' in display connection string '{text}' is not a number");
            return number;
        }

        private static T ParseEnum<T>(string value, string text)
            where T : struct
        {
            T result;
            if (!Enum.TryParse(value, true, out result) || !Enum.IsDefined(typeof(T), result))
                throw new FormatException($"'{value}' in display connection string '{text}' is not a {typeof(T).Name}");
            return result;
        }
    }
}
