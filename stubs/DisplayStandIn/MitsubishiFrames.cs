// Stand-in display (stubs/DisplayStandIn): Mitsubishi LM55P2/LM55P3 frames, which are NEC
// frames: SOH '0' destination source type LL STX body ETX BCC CR, the destination 'A' + id - 1,
// LL two hex digits counting STX to ETX, BCC the XOR of the bytes from '0' through ETX, the
// body ASCII hex. Type 'A' commands are answered by 'B', 'C' get parameter by 'D' and 'E' set
// parameter by 'F', from '0' (the controller) back to the display's address.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DisplayStandIn
{
    public sealed class MitsubishiFrames : IProtocolFrames
    {
        private const int HeaderSize = 7;

        /// <summary>
        /// Parameters by page and code: maximum, read and write (null when read-only).
        /// </summary>
        private static readonly Dictionary<int, Tuple<int, Func<DisplayState, int>, Action<DisplayState, int>>> Parameters =
            new Dictionary<int, Tuple<int, Func<DisplayState, int>, Action<DisplayState, int>>>
            {
                [0x0010] = Parameter(100, s => s.Backlight, (s, v) => s.Backlight = v),
                [0x0092] = Parameter(100, s => s.Brightness, (s, v) => s.Brightness = v),
                [0x0012] = Parameter(100, s => s.Contrast, (s, v) => s.Contrast = v),
                [0x00E1] = Parameter(1, s => s.PowerSave, (s, v) => s.PowerSave = v),
                [0x0278] = Parameter(2, s => s.SelectedTemperatureSensor, (s, v) => s.SelectedTemperatureSensor = v),
                // LM55P2: the selected sensor; LM55P3: sensor 1 in the low byte, sensor 2 above it.
                [0x0279] = Parameter(0xFF, s => s.PackedTemperatures ? s.Temperature | s.SecondTemperature << 8
                    : s.SelectedTemperatureSensor == 2 ? s.SecondTemperature : s.Temperature, null),
                [0x0314] = Parameter(2, s => s.ScanInversion, (s, v) => s.ScanInversion = v),
                [0x0315] = Parameter(2, s => s.MultiAngleEnabled, (s, v) => s.MultiAngleEnabled = v),
                [0x0316] = Parameter(100, s => s.MultiAngleValue, (s, v) => s.MultiAngleValue = v),
                [0x0323] = Parameter(3, s => s.StandbyMode, (s, v) => s.StandbyMode = v),
            };

        public bool Recognises(byte first) => first == 0x01;

        public int FrameLength(byte[] buffer, int count)
        {
            if (count < HeaderSize)
                return 0;

            int length;
            if (!int.TryParse(Encoding.ASCII.GetString(buffer, 5, 2), System.Globalization.NumberStyles.HexNumber, null, out length))
                return 1;

            return count >= HeaderSize + length + 2 ? HeaderSize + length + 2 : 0;
        }

        public byte[] Answer(byte[] frame, StandInDisplay display)
        {
            var text = Encoding.ASCII.GetString(frame);
            var id = text[2] - 'A' + 1;
            var state = id >= 1 && id <= 100 ? display[id] : null;
            if (state == null || text[HeaderSize] != '\x02' || text[frame.Length - 3] != '\x03' || Bcc(text.Substring(1, frame.Length - 3)) != text[frame.Length - 2])
                return null;

            var body = text.Substring(HeaderSize + 1, frame.Length - HeaderSize - 4);
            switch (text[4])
            {
                case 'A':
                    return Reply(text[2], 'B', Command(body, state));
                case 'C':
                case 'E':
                    int parameter = Convert.ToInt32(body.Substring(0, 4), 16), value = text[4] == 'E' ? Convert.ToInt32(body.Substring(4, 4), 16) : -1;
                    return Reply(text[2], (char) (text[4] + 1), ParameterReply(parameter, value, state));
                default:
                    return null;
            }
        }

        private static string Command(string body, DisplayState state)
        {
            if (body == "01D6")
                return "0200D6000004" + (state.IsPowerOn ? 1 : 4).ToString("X4");

            if (body.StartsWith("C203D6") && body.Length == 10)
            {
                state.IsPowerOn = Convert.ToInt32(body.Substring(6), 16) == 1;
                return "00" + body;
            }

            if (body == "C217")
                return "C317" + Hex(state.Model);
            if (body == "C216")
                return "C316" + Hex(state.SerialNumber);

            // Self-check: fault codes, e.g. 80 fan 1, 81 fan 2, 90 backlight, or 00 for none.
            if (body == "B1")
                return "A1" + (state.SelfCheckFaults.Length == 0 ? "00" : state.SelfCheckFaults);

            return "BE";
        }

        /// <summary>
        /// Result, page and code, type, maximum and current value. While in stand-by a parameter
        /// has no value: its maximum reads FFFF.
        /// </summary>
        private static string ParameterReply(int parameter, int value, DisplayState state)
        {
            Tuple<int, Func<DisplayState, int>, Action<DisplayState, int>> p;
            if (!Parameters.TryGetValue(parameter, out p) || value >= 0 && p.Item3 == null)
                return "01" + parameter.ToString("X4") + "0000000000";

            if (value >= 0)
                p.Item3(state, Math.Min(value, p.Item1));

            return "00" + parameter.ToString("X4") + "00" + (state.IsPowerOn ? p.Item1 : 0xFFFF).ToString("X4") + p.Item2(state).ToString("X4");
        }

        private static string Hex(string text) => string.Concat(Encoding.ASCII.GetBytes(text + "\0").Select(b => b.ToString("X2")));

        private static byte[] Reply(char address, char type, string body)
        {
            var frame = "0" + "0" + address + type + (body.Length + 2).ToString("X2") + "\x02" + body + "\x03";
            return Encoding.ASCII.GetBytes("\x01" + frame + Bcc(frame) + "\r");
        }

        private static char Bcc(string text) => text.Aggregate('\0', (bcc, c) => (char) (bcc ^ c));

        private static Tuple<int, Func<DisplayState, int>, Action<DisplayState, int>> Parameter(int maximum, Func<DisplayState, int> read, Action<DisplayState, int> write)
        {
            return Tuple.Create(maximum, read, write);
        }
    }

    /// <summary>
    /// What the Mitsubishi frames keep beyond the common state; Temperature is sensor 1.
    /// </summary>
    public sealed partial class DisplayState
    {
        public int Backlight = 70;
        public int PowerSave = 1;
        public int SelectedTemperatureSensor = 1;
        public int SecondTemperature = 41;
        public int ScanInversion = 1;
        public int MultiAngleEnabled = 1;
        public int MultiAngleValue;
        public int StandbyMode = 1;

        /// <summary>
        /// True for an LM55P3, which reads both temperatures in one parameter.
        /// </summary>
        public bool PackedTemperatures;

        /// <summary>
        /// The self-check's fault codes as hex pairs, e.g. "8190" (fan 2 and backlight).
        /// </summary>
        public string SelfCheckFaults = "";
    }
}
