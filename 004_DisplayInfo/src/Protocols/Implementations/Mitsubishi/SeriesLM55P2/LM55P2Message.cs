using System.Globalization;
using System.Linq;
using System.Text;
using DisplayInfo.Protocols.Connections;
using DisplayInfo.Protocols.Implementations.NEC;

namespace DisplayInfo.Protocols.Implementations.Mitsubishi.SeriesLM55P2
{
    /// <summary>
    /// A message of the LM55 series. The displays use the NEC frame (see <see cref="BaseNecDisplay" />):
    /// message type 'A' command, 'C' get parameter, 'E' set parameter, answered by 'B', 'D' and 'F',
    /// each with an ASCII hex body.
    /// </summary>
    internal abstract class LM55P2Message
    {
        /// <summary>
        /// Validates a received frame and returns the reply it holds.
        /// </summary>
        /// <exception cref="ProtocolResponseException">The frame is corrupt or not a reply.</exception>
        public static LM55P2Message Decode(byte[] data)
        {
            var message = Encoding.ASCII.GetString(data);
            BaseNecDisplay.ThrowIfInvalidReturnMessage(message);
            var body = Encoding.ASCII.GetBytes(BaseNecDisplay.ExtractPayloadFromMessage(message));
            switch (message[4])
            {
                case 'B':
                    return new LM55P2CommandReplyMessage(body);
                case 'D':
                    return new LM55P2GetParameterReplyMessage(body);
                default:
                    return new LM55P2SetParameterReplyMessage(body);
            }
        }

        /// <summary>
        /// Completes a reply that ended early: replies are read up to the first CR, but the block
        /// check just before the closing CR may itself be CR. The length in the header tells how
        /// many bytes are still to come.
        /// </summary>
        public static byte[] ReadRemainder(byte[] reply, IConnection connection)
        {
            int length;
            if (reply.Length < LM55Constants.HeaderSize || !int.TryParse(Encoding.ASCII.GetString(reply, 5, 2), NumberStyles.HexNumber, null, out length))
                return reply;

            var frame = reply.ToList();
            while (frame.Count < LM55Constants.HeaderSize + length + 2)
                frame.Add(connection.ReadByte());
            return frame.ToArray();
        }

        /// <summary>
        /// Reads the hex number in the body characters from <paramref name="start" />.
        /// </summary>
        protected static int ReadHex(byte[] body, int start, int length)
        {
            if (body.Length < start + length) throw new ProtocolResponseException("Reply body is too short", false);
            return LM55P2Helpers.DecodeHex(body.Skip(start).Take(length).ToArray());
        }
    }

    /// <summary>
    /// A message sent to one monitor.
    /// </summary>
    internal abstract class LM55P2RequestMessage : LM55P2Message
    {
        private readonly int _monitorId;
        private readonly int _sourceId;
        private readonly char _messageType;

        protected LM55P2RequestMessage(int monitorId, int sourceId, char messageType)
        {
            _monitorId = monitorId;
            _sourceId = sourceId;
            _messageType = messageType;
        }

        protected abstract string Body { get; }

        public byte[] Encode()
        {
            return Encoding.ASCII.GetBytes(BaseNecDisplay.MakeMessage(Body, _messageType, _monitorId, _sourceId));
        }
    }

    internal sealed class LM55P2CommandMessage : LM55P2RequestMessage
    {
        private readonly byte[] _body;

        public LM55P2CommandMessage(int monitorId, int sourceId, byte[] body)
            : base(monitorId, sourceId, 'A')
        {
            _body = body;
        }

        protected override string Body => Encoding.ASCII.GetString(_body);
    }

    internal sealed class LM55GetParameterMessage : LM55P2RequestMessage
    {
        private readonly int _page;
        private readonly int _code;

        public LM55GetParameterMessage(int monitorId, int sourceId, int page, int code)
            : base(monitorId, sourceId, 'C')
        {
            _page = page;
            _code = code;
        }

        protected override string Body => _page.ToString("X2") + _code.ToString("X2");
    }

    internal sealed class LM55P2SetParameterMessage : LM55P2RequestMessage
    {
        private readonly int _page;
        private readonly int _code;
        private readonly int _value;

        public LM55P2SetParameterMessage(int monitorId, int sourceId, int page, int code, int value)
            : base(monitorId, sourceId, 'E')
        {
            _page = page;
            _code = code;
            _value = value;
        }

        protected override string Body => _page.ToString("X2") + _code.ToString("X2") + _value.ToString("X4");
    }

    /// <summary>
    /// The reply to a command; the caller reads its body.
    /// </summary>
    internal sealed class LM55P2CommandReplyMessage : LM55P2Message
    {
        public LM55P2CommandReplyMessage(byte[] messageBody)
        {
            MessageBody = messageBody;
        }

        public byte[] MessageBody { get; }
    }

    /// <summary>
    /// The reply to a get parameter: result code, page, code, type, maximum and current value.
    /// </summary>
    internal sealed class LM55P2GetParameterReplyMessage : LM55P2Message
    {
        public LM55P2GetParameterReplyMessage(byte[] body)
        {
            ResultCode = ReadHex(body, 0, 2);
            MaximumValue = ReadHex(body, 8, 4);
            CurrentValue = ReadHex(body, 12, 4);
        }

        public int ResultCode { get; }

        public int MaximumValue { get; }

        public int CurrentValue { get; }
    }

    /// <summary>
    /// The reply to a set parameter, laid out as the get parameter reply.
    /// </summary>
    internal sealed class LM55P2SetParameterReplyMessage : LM55P2Message
    {
        public LM55P2SetParameterReplyMessage(byte[] body)
        {
            ResultCode = ReadHex(body, 0, 2);
        }

        public int ResultCode { get; }
    }
}
