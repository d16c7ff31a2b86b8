// Stand-in display (stubs/DisplayStandIn): Samsung MDC frames. A request is
// AA cmd id len data... checksum, the checksum being the low byte of the sum of the bytes
// after AA. The reply is AA FF id len 'A' cmd payload... checksum, or 'N' cmd reason for a
// refused request. A request with no data reads a value, with data sets it.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DisplayStandIn
{
    public sealed class SamsungMdcFrames : IProtocolFrames
    {
        private const byte Header = 0xAA;

        public bool Recognises(byte first) => first == Header;

        public int FrameLength(byte[] buffer, int count)
        {
            return count >= 4 && count >= 5 + buffer[3] ? 5 + buffer[3] : 0;
        }

        public byte[] Answer(byte[] frame, StandInDisplay display)
        {
            int command = frame[1], id = frame[2];
            var data = frame.Skip(4).Take(frame[3]).ToArray();
            var state = display[id];
            if (state == null || Checksum(frame.Skip(1).Take(frame.Length - 2)) != frame[frame.Length - 1])
                return null;

            // A display that is off answers only power commands.
            var payload = command == 0x11 || state.IsPowerOn ? Execute(command, data, state) : null;
            return payload == null
                ? Reply(id, (byte) 'N', command, new byte[] {0x01})
                : Reply(id, (byte) 'A', command, payload);
        }

        private static byte[] Execute(int command, byte[] data, DisplayState state)
        {
            var set = data.Length > 0;
            switch (command)
            {
                case 0x11:
                    if (set)
                        state.IsPowerOn = data[0] == 1;
                    return new[] {(byte) (state.IsPowerOn ? 1 : 0)};
                case 0x8A:
                    return Encoding.ASCII.GetBytes(state.Model);
                case 0x0B:
                    // Padded with zeros to 18 bytes.
                    return Encoding.ASCII.GetBytes(state.SerialNumber).Concat(new byte[18]).Take(18).ToArray();
                case 0x10:
                    // Species LCD, model code, not a TV.
                    return new byte[] {0x01, 0x10, 0x00};
                case 0x14:
                    if (set && !state.Sources.Contains(data[0]))
                        return null;
                    if (set)
                        state.Source = data[0];
                    return new[] {state.Source};
                case 0x25:
                    return Level(ref state.Brightness, data);
                case 0x24:
                    return Level(ref state.Contrast, data);
                case 0x12:
                    return Level(ref state.Volume, data);
                case 0x13:
                    if (set)
                        state.IsMuted = data[0] != 0;
                    return new[] {(byte) (state.IsMuted ? 1 : 0)};
                case 0x0D:
                    // Lamp, temperature error, bright sensor, no sync, temperature, fan.
                    return new byte[] {0, (byte) (state.TemperatureError ? 1 : 0), 0, 0, (byte) state.Temperature, 0};
                default:
                    return null;
            }
        }

        private static byte[] Level(ref int level, byte[] data)
        {
            if (data.Length > 0)
            {
                if (data[0] > 100)
                    return null;
                level = data[0];
            }

            return new[] {(byte) level};
        }

        private static byte[] Reply(int id, byte ackOrNak, int command, byte[] payload)
        {
            var reply = new List<byte> {Header, 0xFF, (byte) id, (byte) (2 + payload.Length), ackOrNak, (byte) command};
            reply.AddRange(payload);
            reply.Add(Checksum(reply.Skip(1)));
            return reply.ToArray();
        }

        private static byte Checksum(IEnumerable<byte> bytes) => (byte) bytes.Sum(b => b);
    }
}
