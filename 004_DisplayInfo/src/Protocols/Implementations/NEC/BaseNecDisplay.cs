#region

using System;
using System.Text;
using System.Threading;
using DisplayInfo.Protocols.Connections;
using DisplayInfo.Protocols.Messaging;

#endregion

namespace DisplayInfo.Protocols.Implementations.NEC
{
    internal abstract class BaseNecDisplay : BaseDisplay
    {
        public const int Timeout_Default = 3000;
        public const int Timeout_SettingPowerState = 30000;
        public const int CommsDelayAfter_Default = 0;
        public const int CommsDelayAfter_SettingPowerState = 4000;
        public const int CommsDelayAfter_SelectingTempSensor = 1000;

        private readonly object _syncRoot;
        private readonly bool _usingSerial;
        private readonly int _monitorId;
        private DateTime _nextCommandAfter;

        private bool _keepAliveRunning;
        private Thread _keepAliveThread;
        private Thread _querySensorsThread;

        protected BaseNecDisplay(IConnection connection, IConnectionManager connectionManager, int monitorId, bool keepOpen = false) : base(connection)
        {
            _syncRoot = new object();
            _usingSerial = connection is ISerialPortConnection;
            _monitorId = monitorId;

            MessagingProtocol = new GranularBinaryMessagingProtocol(13, Connection, connectionManager, keepOpen);

            // Starting at now means the first command does not wait.
            _nextCommandAfter = DateTime.Now;
        }

        protected GranularBinaryMessagingProtocol MessagingProtocol { get; }
        public abstract void UpdateSensors();

        protected string SendMessageAndGetResponse(string message, string responseMustBeginWith = "",
            int timeoutInMillis = Timeout_Default, int commsDelayAfterInMillis = CommsDelayAfter_Default)
        {
            ThrowIfDisposed();
            // _syncRoot is always taken before the protocol lock. Dispose takes _syncRoot too, so
            // it waits for any command in flight.
            lock (_syncRoot)
            {
                try
                {
                    // Ensure that previous commands have finished executing before accepting new commands
                    var now = DateTime.Now;
                    // The subtraction is positive here, so the cast to int never yields a negative
                    // sleep.
                    if (now < _nextCommandAfter)
                    {
                        Thread.Sleep((int) (_nextCommandAfter - now).TotalMilliseconds);
                    }

                    // Acquire the lock on the messaging protocol instance so queries don't interfere with this message
                    MessagingProtocol.AcquireLock();
                    MessagingProtocol.Timeout = TimeSpan.FromMilliseconds(timeoutInMillis);
                    MessagingProtocol.RetryCount = 3;

                    // Send the message
                    MessagingProtocol.SendMessage(Encoding.ASCII.GetBytes(message));
                    // The pause is measured from the end of this send. After a power-state change,
                    // for example, the next command waits 4000 ms.
                    _nextCommandAfter = DateTime.Now + TimeSpan.FromMilliseconds(commsDelayAfterInMillis);

                    // Get a response
                    const int m_iMaxAttempts = 3;
                    var attempts = m_iMaxAttempts;
                    // A reply that is valid but has the wrong prefix triggers a reconnect and a
                    // 500 ms pause, then the message is sent again, for at most three tries. A
                    // malformed reply throws at once and is not retried here.
                    while (attempts > 0)
                    {
                        var data = MessagingProtocol.ReceiveResponse();

                        // Encode the byte back into a string (for easy inspection) and validate it
                        var returnMessage = Encoding.ASCII.GetString(data);
                        ThrowIfInvalidReturnMessage(returnMessage);

                        // Extract the inner string and return it to the caller
                        var returnPayload = ExtractPayloadFromMessage(returnMessage);
                        // With no prefix required, the first valid payload is returned.
                        if (responseMustBeginWith.Length == 0) return returnPayload;
                        if (responseMustBeginWith.Length <= returnPayload.Length &&
                            ValidateString(returnPayload, responseMustBeginWith))
                        {
                            return returnPayload;
                        }
                        else
                        {
                            attempts--;
                            MessagingProtocol.Connection.Disconnect();
                            Thread.Sleep(500);
                            MessagingProtocol.Connection.Connect();
                            if (attempts > 0) MessagingProtocol.SendMessage(Encoding.ASCII.GetBytes(message));
                        }
                    }

                    // Couldn't get the response expected
                    return string.Empty;
                }
                finally
                {
                    // Release the MessagingProtocol object so other threads can use it again
                    MessagingProtocol.ReleaseLock();
                }
            }
        }

        /// <summary>
        /// '?' in the pattern matches any char. Only the shorter length is compared, so callers
        /// must check the length first.
        /// </summary>
        private static bool ValidateString(string s, string validation)
        {
            for (var i = 0; i < s.Length && i < validation.Length; i++)
            {
                if (validation[i] == '?') continue;
                if (validation[i] != s[i]) return false;
            }
            return true;
        }

        protected string MakeCommandMessage(string payloadData, bool allMonitors = false)
        {
            return MakeMessage(payloadData, 'A', allMonitors);
        }

        protected string MakeGetParameterMessage(string payloadData, bool allMonitors = false)
        {
            return MakeMessage(payloadData, 'C', allMonitors);
        }

        protected string MakeSetParameterMessage(string payloadData, bool allMonitors = false)
        {
            return MakeMessage(payloadData, 'E', allMonitors);
        }

        private string MakeMessage(string payloadData, char messageType, bool allMonitors = false)
        {
            return MakeMessage(payloadData, messageType, allMonitors ? -1 : _monitorId, 0);
        }

        /// <summary>
        /// Builds the frame STX, '0', monitor id, source id, message type, two hex length digits,
        /// control char, payload, ETX, checksum, CR. The length counts the payload plus the control
        /// char and ETX, so a four-char payload gives "06". The Mitsubishi messages use it too.
        /// </summary>
        internal static string MakeMessage(string payloadData, char messageType, int monitorId, int sourceId)
        {
            const char stx = '\x01';
            const char rx = '0';
            const char ctrl = '\x02';
            const char etx = '\x03';
            const char dividerChar = '\r';

            var monitorIdString = EncodeMonitorId(monitorId);
            var dataLength = (payloadData.Length + 2).ToString("X2");
            var sb = new StringBuilder();
            sb.Append(stx);
            sb.Append(rx);
            sb.Append(monitorIdString);
            sb.Append((char) (rx + sourceId));
            sb.Append(messageType);

            sb.Append(dataLength);
            sb.Append(ctrl);
            sb.Append(payloadData);
            sb.Append(etx);
            // Substring(1) leaves STX out, so the XOR covers everything from the first '0' through
            // ETX. Replies are checked over the same span.
            sb.Append(CalcXORChecksum(sb.ToString().Substring(1)));
            sb.Append(dividerChar);
            return sb.ToString();
        }

        internal static void ThrowIfInvalidReturnMessage(string message)
        {
            if (message.Length < 8)
                throw new ProtocolResponseException("Return message is too short!", false);

            var index = 0;
            if (message[index++] != '\x0001')
                throw new ProtocolResponseException("Return message is corrupt: STX incorrect", false);
            if (message[index++] != '0')
                throw new ProtocolResponseException("Return message is corrupt: reserved byte isn't 0x30", false);

            // Skip monitor address and reserved byte
            index++;
            index++;

            // Get response code
            var responseCode = message[index++];
            switch (responseCode)
            {
                case 'B':
                    // Command message reply, payload is optional
                case 'D':
                    // Get parameter reply
                case 'F':
                    // Set parameter reply

                    // Payload data length
                    var payloadLength = Convert.ToInt32(message.Substring(index, 2), 16);
                    index += 2;

                    if (payloadLength > 0)
                    {
                        // The seven header chars, the payloadLength chars from STX to ETX, the
                        // checksum and the CR make nine beyond payloadLength.
                        if (message.Length < payloadLength + 9)
                            throw new ProtocolResponseException(
                                "Return message is corrupt: too small for expected payload", false);

                        // STX before payload
                        if (message[index++] != '\x02')
                            throw new ProtocolResponseException("Return message is corrupt: STX corrupt before payload",
                                false);

                        // Skip payload data
                        index += payloadLength - 2;
                    }

                    // ETX after payload
                    if (message[index++] != '\x03')
                        throw new ProtocolResponseException("Return message is corrupt: ETX corrupt after payload",
                            false);

                    // Checksum
                    if (CalcXORChecksum(message.Substring(1, index - 1)) != message[index++])
                        throw new ProtocolResponseException("Return message is corrupt: checksum mismatch", false);

                    // Delimiter character
                    if (message[index++] != '\r')
                        throw new ProtocolResponseException("Return message is corrupt: delimiter corrupt", false);

                    break;
                default:
                    throw new ProtocolResponseException("Return message is corrupt: unexpected response code", false);
            }
        }

        protected internal static string ExtractPayloadFromMessage(string message)
        {
            // Get payload length. We know this is the right location since we validated the return message.
            var length = Convert.ToInt32(message.Substring(5, 2), 16);
            // Valid only for a message that has passed ThrowIfInvalidReturnMessage. The data
            // starts after the seven header chars and the STX at index 7, and the length less 2
            // strips STX and ETX. A length of 0 is a reply without payload.
            return length > 0 ? message.Substring(8, length - 2) : string.Empty;
        }

        protected static char EncodeMonitorId(int monitorId)
        {
            // Ids 1 to 100 map to char code id + 64, so 1 becomes 'A'. Any other id, including the
            // -1 used for allMonitors, becomes the '*' broadcast address.
            if (monitorId >= 1 && monitorId <= 100)
            {
                var stationAddressByte = monitorId + 64;
                return (char) stationAddressByte;
            }
            const char broadcastEncoded = '*';
            return broadcastEncoded; // Broadcast
        }

        private static char CalcXORChecksum(string s)
        {
            var ret = '\0';
            foreach (var c in s)
            {
                ret ^= c;
            }
            return ret;
        }

        /// <summary>
        /// For example, a maximum of "0064" (100) and a current value of "0032" (50) give 0.5.
        /// </summary>
        protected static float GetParameterResultNormalised(string returnPayload)
        {
            var result = GetParameterResult(returnPayload);
            var maxValue = Convert.ToInt32(returnPayload.Substring(8, 4), 16);
            return (float) result/maxValue;
        }

        /// <summary>
        /// The reply payload is hex text. The first two chars are a result code where "01" means
        /// unsupported, chars 8-11 hold the maximum and chars 12-15 hold the current value.
        /// </summary>
        protected static int GetParameterResult(string returnPayload)
        {
            if (returnPayload.Length < 16)
                throw new ProtocolResponseException("Return message is too short", false);
            if (returnPayload.Substring(0, 2) == "01")
                throw new ProtocolResponseException("Not supported", false);
            var maxValue = Convert.ToInt32(returnPayload.Substring(8, 4), 16);
            var result = Convert.ToInt32(returnPayload.Substring(12, 4), 16);
            // A maximum of 0xFFFF is taken to mean the display is off, so no value is returned.
            if (maxValue == 0xFFFF)
                throw new ProtocolResponseException("Cannot perform this action while the display is turned off",
                    false);
            return result;
        }

        protected void StartThreads()
        {
            _keepAliveRunning = true;
            // Only non-serial links run the keep-alive thread. The sensor thread always runs.
            if (!_usingSerial)
            {
                _keepAliveThread = new Thread(KeepAliveLoop);
                _keepAliveThread.Start();
            }
            _querySensorsThread = new Thread(QuerySensorsThread);
            _querySensorsThread.Start();
        }

        private void KeepAliveLoop()
        {
            while (_keepAliveRunning)
            {
                // While the displays are hooked up to a PC through a serial board, they don't require a keep-alive query
                // If we're not hooked up through serial we may need a query every few minutes or the display may disconnect
                Thread.Sleep(TimeSpan.FromSeconds(1));
            }
        }

        private void QuerySensorsThread()
        {
            while (_keepAliveRunning)
            {
                try
                {
                    UpdateSensors();
                }
                catch (ThreadAbortException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(
                        string.Format("An exception occurred during the query sensors loop for a NEC display: {0}", ex));
                }

                Thread.Sleep(TimeSpan.FromSeconds(10));
            }
        }

        protected override void Dispose(bool isDisposing)
        {
            if (IsDisposed) return;

            if (isDisposing)
            {
                // Flag the keep-alive thread to exit, and abort it
                _keepAliveRunning = false;
                if (_keepAliveThread != null)
                    _keepAliveThread.Abort();
                if (_querySensorsThread != null)
                    _querySensorsThread.Abort();

                // Acquire the instance lock and close the connection
                lock (_syncRoot)
                {
                    MessagingProtocol.Dispose();
                }
            }

            base.Dispose(isDisposing);
        }
    }
}
