// Stand-in display (stubs/DisplayStandIn): LG frames. A request is ASCII
// "{command1}{command2} {set id} {data}\r", data "ff" reading a value and anything else (hex)
// setting it; the reply is "{command2} {set id} OK{data}x", or NG for a refused request.
using System;
using System.Linq;
using System.Text;

namespace DisplayStandIn
{
    public sealed class LGFrames : IProtocolFrames
    {
        public bool Recognises(byte first) => first >= 'a' && first <= 'z';

        public int FrameLength(byte[] buffer, int count)
        {
            return Array.IndexOf(buffer, (byte) '\r', 0, count) + 1;
        }

        public byte[] Answer(byte[] frame, StandInDisplay display)
        {
            var fields = Encoding.ASCII.GetString(frame).TrimEnd('\r').Split(' ');
            int setId;
            if (fields.Length != 3 || fields[0].Length != 2 || !int.TryParse(fields[1], out setId))
                return null;

            var state = display[setId];
            if (state == null)
                return null;

            var data = fields[2] == "ff" ? null : fields[2];
            string value;
            try
            {
                // A display that is off answers only power commands.
                value = fields[0] == "ka" || state.IsPowerOn ? Execute(fields[0], data, state) : null;
            }
            catch (FormatException)
            {
                value = null;
            }

            return Encoding.ASCII.GetBytes($"{fields[0][1]} {setId:D2} {(value == null ? "NG" + fields[2] : "OK" + value)}x");
        }

        private static string Execute(string command, string data, DisplayState state)
        {
            var number = data == null ? (int?) null : Convert.ToInt32(data, 16);
            switch (command)
            {
                case "ka":
                    if (number.HasValue)
                        state.IsPowerOn = number == 1;
                    return Hex(state.IsPowerOn ? 1 : 0);
                case "fy":
                    return data == null ? state.SerialNumber : null;
                case "fv":
                    return data == null ? string.Concat(Encoding.ASCII.GetBytes(state.Model).Select(b => b.ToString("X2"))) : null;
                case "fz":
                    return data == null ? state.SoftwareVersion : null;
                case "dn":
                    return data == null ? Hex(state.Temperature) : null;
                case "fi":
                    if (number.HasValue)
                        state.Language = number.Value;
                    return Hex(state.Language);
                case "fc":
                    if (number.HasValue)
                        state.IsOffTimeScheduleEnabled = number == 1;
                    return Hex(state.IsOffTimeScheduleEnabled ? 1 : 0);
                case "fw":
                    if (number.HasValue)
                        state.IsWakeOnLanEnabled = number == 1;
                    return Hex(state.IsWakeOnLanEnabled ? 1 : 0);
                default:
                    return null;
            }
        }

        private static string Hex(int value) => value.ToString("X2");
    }
}
