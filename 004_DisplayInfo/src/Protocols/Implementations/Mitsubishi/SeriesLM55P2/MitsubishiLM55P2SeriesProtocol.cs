/*
 * Connects to LM55P2-series displays over TCP/IP or serial and exposes each one as an IDisplay
 * with power, brightness, contrast, model, serial number and sensor readings. The protocol class
 * validates the connection info, connects an IConnection and waits 700 ms. It then builds the
 * nested display, which starts its background loops at once; the first Model, PowerState and
 * UpdateSensors calls run before the display is handed back. Each request is encoded as an LM55P2
 * message and exchanged through one BinaryMessagingProtocol under a single lock, and the reply is
 * checked by character positions in its body. A poll thread refreshes the cached power state and
 * the sensors, and on non-serial links a keep-alive thread sends a brightness read after 15
 * seconds with no traffic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DisplayInfo.Protocols.Connections;
using DisplayInfo.Protocols.Messaging;
using DisplayInfo.Protocols.Reflection;
using DisplayInfo.Utilities;

namespace DisplayInfo.Protocols.Implementations.Mitsubishi.SeriesLM55P2
{
    /// <summary>
    /// Protocol implementation for Mitsubishi LM55P2 series display
    /// </summary>
    [DisplayProtocol]
    public sealed class MitsubishiLm55P2SeriesProtocol : BaseDisplayProtocol
    {
        /// <summary>
        /// Used to create each connection, to release it when a connect fails before a display
        /// exists, and handed on to every display's messaging protocol.
        /// </summary>
        private readonly IConnectionManager _connectionManager;

        /// <summary>
        /// Default constructor for the protocol
        /// </summary>
        /// <param name="connectionManager">Connection manager for this protocol to use</param>
        public MitsubishiLm55P2SeriesProtocol(IConnectionManager connectionManager)
            : base("Mitsubishi LM55P2 Series", new[]
                     {
                         new DisplayConnectivityInfo(ConnectionInfoType.TcpIp, new TcpDisplayConnectionInfo(IPAddress.Parse("10.20.1.59"), 3007, new Dictionary<string, string>{{"Monitor Id","1"}}), true, new ExpectedConnectionArgument("Monitor Id", typeof(int))),
                         new DisplayConnectivityInfo(ConnectionInfoType.Serial, new SerialDisplayConnectionInfo(SerialDisplayConnectionInfo.DefaultPortName ?? "COM1", 19200, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One, System.IO.Ports.Handshake.None, new Dictionary<string, string>{{"Monitor Id","1"}}), true, new ExpectedConnectionArgument("Monitor Id", typeof(int)))
                     })
        {
            if (connectionManager == null)
            {
                throw new ArgumentNullException("connectionManager");
            }
            _connectionManager = connectionManager;
        }

        /// <summary>
        /// Creates an <see cref="IDisplay" /> for a display given the appropriate display connection information
        /// </summary>
        /// <param name="connectionInfo">Display connection information</param>
        /// <returns>Display connection</returns>
        public override IDisplay ConnectToDisplay(DisplayConnectionInfo connectionInfo)
        {
            // Validation happens before any connection is created, so invalid info never needs
            // cleanup.
            ThrowIfInvalidConnectionInfo(connectionInfo);
            IConnection connection = null;
            MitsubishiLm55P2SeriesDisplay display = null;
            try
            {
                // A missing "Monitor Id" yields 0. The display constructor rejects that as out of
                // range after the connection is already open, so the catch block below releases
                // the connection.
                var monitorIndex = connectionInfo.GetParameterOrDefault("Monitor Id", 0);
                connection = connectionInfo.CreateConnection(_connectionManager);
                connection.Connect();

                //Wait some for the display to fully power on
                Thread.Sleep(700);

                // The constructor starts the background threads, so from here on a failure must
                // dispose the display (stopping the threads) rather than only release the
                // connection.
                display = new MitsubishiLm55P2SeriesDisplay(connection, _connectionManager, monitorIndex);
                // Reading Model and PowerState sends real requests, so this trace line is also the
                // first round trip; a display that does not answer throws here and is disposed.
                System.Diagnostics.Trace.WriteLine(String.Format("Connected to display {0} power state {1}", display.Model, display.PowerState));
                // Fills the cached power state and all sensors before the caller sees the display,
                // so the PowerState getter never needs its own request afterwards.
                display.UpdateSensors();
                return display;
            }
            catch
            {
                // Ownership rule: before the display exists the connection belongs to this method;
                // afterwards it belongs to the display, whose Dispose tears it down.
                if (display == null)
                {
                    if (connection != null) _connectionManager.Release(connection);
                }
                else display.Dispose();
                // A bare throw rethrows the original exception with its stack trace intact.
                throw;
            }
        }

        /// <summary>
        /// Creates an <see cref="IDisplay" /> for a display given the appropriate display connection information
        /// </summary>
        /// <param name="connectionInfo">Display connection information</param>
        /// <returns>Display connection</returns>
        public override async Task<IDisplay> ConnectToDisplayAsync(DisplayConnectionInfo connectionInfo)
        {
            ThrowIfInvalidConnectionInfo(connectionInfo);
            IConnection connection = null;
            MitsubishiLm55P2SeriesDisplay display = null;
            try
            {
                // Same defaulting as the synchronous version: a missing id becomes 0 and fails in
                // the constructor, which triggers cleanup.
                var monitorid = connectionInfo.GetParameterOrDefault("Monitor Id", 0);
                connection = connectionInfo.CreateConnection(_connectionManager);
                await connection.ConnectAsync();

                //Wait some for the display to fully power on
                await Task.Delay(700);

                // Only the connect and the 700 ms wait are awaited; construction, the Model and
                // PowerState reads and UpdateSensors still block the calling thread.
                display = new MitsubishiLm55P2SeriesDisplay(connection, _connectionManager, monitorid);
                System.Diagnostics.Trace.WriteLine(String.Format("Connected to display {0} power state {1}", display.Model, display.PowerState));
                display.UpdateSensors();
                return display;
            }
            catch
            {
                if (display == null)
                {
                    if (connection != null) _connectionManager.Release(connection);
                }
                else display.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Auto-generates a list of display connection information for use with user interface
        /// </summary>
        /// <param name="baseConnectionInfo">Base connection info that auto generation will be based on</param>
        /// <param name="displayCount">Number of displays that should be connected up to</param>
        /// <returns>A list of display connection information for use with user interface</returns>
        public override IList<DisplayConnectionInfo> AutoGenerateConnectionInfo(DisplayConnectionInfo baseConnectionInfo, int displayCount)
        {
            // The loop below indexes result from 0 to displayCount - 1 and overwrites only the
            // "Monitor Id" in each entry.
            var result = AutoGenerateIncrementedConnectionInfo(baseConnectionInfo, displayCount);
            
            // Example: a base id of 3 with displayCount 3 gives ids "3", "4" and "5". A base
            // without the key starts at 0, and that first entry fails the 1–998 check when it is
            // connected.
            var minMonitorId = baseConnectionInfo.GetParameterOrDefault("Monitor Id", 0);
            for (var i = 0; i < displayCount; i++)
            {
                var monitorId = minMonitorId + i;
                result[i].SetParameter("Monitor Id", monitorId.ToString());
            }
            
            return result;
        }

        /// <summary>
        /// An implementation of <see cref="IDisplay" /> for a Mitsubishi LM55P2 display
        /// </summary>
        private sealed class MitsubishiLm55P2SeriesDisplay : BaseDisplay,
                                                             IDisplayHasManufacturer,
                                                             IDisplayHasModel,
                                                             IDisplayHasSerialNumber,
                                                             IDisplayHasPowerState,
                                                             IDisplayHasBrightness,
                                                             IDisplayHasContrast,
                                                             IDisplayHasSafeDefaults
        {
            /// <summary>
            /// Passed as the retry count on every SendMessage call to the messaging protocol.
            /// </summary>
            private const int MessageRetryCount = 3;
            /// <summary>
            /// Every byte exchanged with the display goes through this instance, always inside
            /// _syncRoot via SendMessage.
            /// </summary>
            private readonly BinaryMessagingProtocol MessagingProtocol;
            /// <summary>
            /// The loop wakes every 10 s but sends only after 15 s idle. Example: with the last
            /// command at t=0, the check at t=10 skips and the check at t=20 sends, so keep-alive
            /// gaps fall between 15 and about 25 s.
            /// </summary>
            private static readonly TimeSpan KeepAliveSleepTime = TimeSpan.FromSeconds(10);
            /// <summary>
            /// The sleep is added after each UpdateSensors pass, so the real period is 5 s plus the
            /// time the queries take.
            /// </summary>
            private static readonly TimeSpan QuerySensorsSleepTime = TimeSpan.FromSeconds(5);

            /// <summary>
            /// Serialises every request/reply pair among caller threads, the keep-alive loop and
            /// the poll loop. C# locks are re-entrant, so code already holding it (UpdateSensors,
            /// KeepAliveLoop) can call SendMessage.
            /// </summary>
            private readonly object _syncRoot;
            /// <summary>
            /// Serial links get no keep-alive thread; only the sensor poll runs on them.
            /// </summary>
            private readonly bool _usingSerial;
            /// <summary>
            /// Always between 1 and 998, enforced in the constructor.
            /// </summary>
            private readonly int _monitorId;
            private DateTime _lastCommandSent;
            /// <summary>
            /// A single flag stops both loops; it is cleared only by Dispose.
            /// </summary>
            private bool _keepAliveRunning;
            private Thread _keepAliveThread;
            private Thread _querySensorsThread;
            private readonly MitsubishiBacklightSensor _backlightSensor;
            /// <summary>
            /// Fixed at two temperature sensors and two fans; list index i corresponds to display
            /// sensor number i + 1 and to the Fan1/Fan2 status flags.
            /// </summary>
            private readonly List<MitsubishiTemperatureSensor> _temperatureSensors;
            private readonly List<MitsubishiFan> _fans;
            /// <summary>
            /// Null until the first poll. It holds the last polled state, or
            /// StartingUp/ShuttingDown while a power change is pending, and the PowerState getter
            /// returns it without querying.
            /// </summary>
            private PowerState? _lastPowerState;

            public MitsubishiLm55P2SeriesDisplay(IConnection connection, IConnectionManager connectionManager, int monitorId, bool keepOpen = false)
                : base(connection)
            {
                // Checked before anything is allocated, so an invalid id never starts threads.
                if (monitorId > 998 || monitorId < 1) throw new ProtocolException("Monitor index is out of range");
                _syncRoot = new object();
                _usingSerial = connection is ISerialPortConnection;
                _monitorId = monitorId;
                // keepOpen is passed straight through; the protocol class never sets it, so it is
                // false there.
                MessagingProtocol = new BinaryMessagingProtocol(Connection, connectionManager, 0x0D, keepOpen);
                // Starts the idle clock at construction, so the first keep-alive waits a full 15
                // s.
                _lastCommandSent = DateTime.Now;
                connection.Timeout = TimeSpan.FromSeconds(30);

                _temperatureSensors = new List<MitsubishiTemperatureSensor>();
                for (var i = 0; i < 2; i++)
                    _temperatureSensors.Add(new MitsubishiTemperatureSensor(i, String.Format("Temperature Sensor {0}", i + 1)));

                _fans = new List<MitsubishiFan>();
                for (var i = 0; i < 2; i++)
                    _fans.Add(new MitsubishiFan(i, String.Format("Fan {0}", i + 1)));
                _backlightSensor = new MitsubishiBacklightSensor("Backlight");

                // Must stay last: both loops read the fields above as soon as they start.
                StartThreads();
            }
            public override DisplayType DisplayType
            {
                get
                {
                    ThrowIfDisposed();
                    return DisplayType.Lcd;
                }
            }

            public override IReadOnlyList<ISensor> Sensors
            {
                get
                {
                    ThrowIfDisposed();
                    // Builds a new list on each call, in a fixed order: both temperature sensors,
                    // the backlight, then both fans.
                    return _temperatureSensors.Cast<ISensor>().Concat(new ISensor[] {_backlightSensor}).Concat(_fans).ToList();
                }
            }

            public override IReadOnlyList<ITemperatureSensor> TemperatureSensors
            {
                get
                {
                    ThrowIfDisposed();
                    // Returns the live internal list, whose entries the poll thread keeps
                    // updating.
                    return _temperatureSensors;
                }
            }

            public override IReadOnlyList<IFanSensor> Fans
            {
                get
                {
                    ThrowIfDisposed();
                    return _fans;
                }
            }

            public string Manufacturer
            {
                get
                {
                    ThrowIfDisposed();
                    return "Mitsubishi";
                }
            }

            public string Model
            {
                get
                {
                    ThrowIfDisposed();
                    // Not cached; each read sends a request to the display.
                    return ReadModelSerialNumberCommand(LM55P2Constants.ReadModelCommand, LM55P2Constants.ReadModelCommandReply);
                }
            }

            public string SerialNumber
            {
                get
                {
                    ThrowIfDisposed();
                    return ReadModelSerialNumberCommand(LM55P2Constants.ReadSerialNumberCommand, LM55P2Constants.ReadSerialNumberCommandReply);
                }
            }

            public PowerState PowerState
            {
                get
                {
                    ThrowIfDisposed();
                    // After the first UpdateSensors the cache is always set, so this returns a
                    // value that may be up to one poll old, or a transitional state.
                    if (_lastPowerState.HasValue) return _lastPowerState.Value;
                    return GetPowerState();
                }
                set
                {
                    ThrowIfDisposed();
                    // Only On and Standby can be requested, matching ValidPowerStates.
                    if (value == PowerState.ShuttingDown || value == PowerState.StartingUp)
                        throw new ArgumentException("Cannot set the current power state to a transitioning state", "value");
                    if (value == PowerState.Off)
                        throw new ArgumentException("Mitsubishi LM552 displays cannot be turned off via the control interface", "value");
                    SetPowerState(value);
                    OnPropertyChanged("PowerState");
                }
            }

            public IReadOnlyList<PowerState> ValidPowerStates
            {
                get
                {
                    ThrowIfDisposed();
                    // A new list on each call, so callers cannot change the shared set.
                    return new List<PowerState>{PowerState.On, PowerState.Standby};
                }
            }

            public float Brightness
            {
                get
                {
                    ThrowIfDisposed();
                    // Uses the cached power state, so a display that is StartingUp, ShuttingDown
                    // or in Standby also throws here.
                    ThrowIfDisplayIsOff();
                    return GetParameterPercent(LM55P2Constants.BrightnessParameter);
                }
                set
                {
                    ThrowIfDisposed();
                    ThrowIfDisplayIsOff();
                    // Both ends are inclusive: 0 and 1 are accepted.
                    if (value > 1f || value < 0f)
                        throw new ArgumentOutOfRangeException("value");
                    // This does a get and then a set, because the display's maximum for the
                    // parameter is needed to scale the fraction.
                    SetParameterPercent(LM55P2Constants.BrightnessParameter, value);
                    OnPropertyChanged("Brightness");
                }
            }

            public float Contrast
            {
                get
                {
                    ThrowIfDisposed();
                    ThrowIfDisplayIsOff();
                    return GetParameterPercent(LM55P2Constants.ContrastParameter);
                }
                set
                {
                    ThrowIfDisposed();
                    ThrowIfDisplayIsOff();
                    if (value > 1f || value < 0f)
                        throw new ArgumentOutOfRangeException("value");
                    SetParameterPercent(LM55P2Constants.ContrastParameter, value);
                    OnPropertyChanged("Contrast");
                }
            }

            /// <summary>
            /// Sets display settings to "safe" defaults with regard to burn in
            /// </summary>
            public void SetDisplayDefaults()
            {
                ThrowIfDisposed();
                // Writes the raw value 0 rather than a percentage, so no preliminary read of the
                // maximum is made.
                SetParameter(LM55P2Constants.PowerSaveParameter, 0);
            }

            private PowerState GetPowerState()
            {
                // The command code is sent as its ASCII characters, not as binary bytes.
                var command = new LM55P2CommandMessage(_monitorId, 0, System.Text.Encoding.ASCII.GetBytes(LM55P2Constants.GetPowerStateCommand));
                var bytes = command.Encode();
                
                var replyMsg = LM55P2Message.Decode(SendMessage(bytes)) as LM55P2CommandReplyMessage;
                if (replyMsg == null) throw new ProtocolException("Received an improper reponse");

                // Body characters 2–3 must decode to 0 and characters 4–5 to the expected reply
                // code; any other reply throws.
                if (LM55P2Helpers.DecodeHex(new[] {replyMsg.MessageBody[2], replyMsg.MessageBody[3]}) != 0x00) throw new ProtocolException("Request to get power state failed");
                if (LM55P2Helpers.DecodeHex(new[] {replyMsg.MessageBody[4], replyMsg.MessageBody[5]}) != LM55P2Constants.GetPowerStateCommandReply) throw new ProtocolException("Request to get power state failed");

                // Characters 12–15 are decoded as one four-character number and mapped to a
                // PowerState. This method does not update _lastPowerState; UpdateSensors does
                // that.
                return LM55P2Helpers.DecodePowerState(LM55P2Helpers.DecodeHex(new[] {replyMsg.MessageBody[12], replyMsg.MessageBody[13], replyMsg.MessageBody[14], replyMsg.MessageBody[15]}));
            }

            private void SetPowerState(PowerState powerState)
            {
                // Queries the display rather than the cache. If it is already in the requested
                // state, nothing is sent and no transitional state is published.
                if (GetPowerState() == powerState) return;

                // "X4" gives four upper-case hex digits with zero padding; an encoded value of 1
                // would give "C203D60001".
                var msg = String.Format("{0}{1}", LM55P2Constants.SetPowerStateCommand, LM55P2Helpers.EncodePowerState(powerState).ToString("X4"));

                var command = new LM55P2CommandMessage(_monitorId, 0, System.Text.Encoding.ASCII.GetBytes(msg));
                var bytes = command.Encode();

                // The transitional state is published before the send, so listeners see StartingUp
                // or ShuttingDown during the wait. It remains until the next poll replaces it,
                // even if the send throws.
                if (powerState == PowerState.On)
                {
                    _lastPowerState = PowerState.StartingUp;
                    OnNamedPropertyChanged("PowerState");
                }
                else if (powerState == PowerState.Standby)
                {
                    _lastPowerState = PowerState.ShuttingDown;
                    OnNamedPropertyChanged("PowerState");
                }
                
                var replyMsg = LM55P2Message.Decode(SendMessage(bytes)) as LM55P2CommandReplyMessage;
                if (replyMsg == null) throw new ProtocolResponseException("Received an improper reponse", false);

                var cmdAckBytes = System.Text.Encoding.ASCII.GetBytes(LM55P2Constants.SetPowerStateCommand);
                // The reply must echo the six ASCII characters of the command code at body
                // positions 2–7.
                if (!replyMsg.MessageBody.Skip(2).Take(6).SequenceEqual(cmdAckBytes)) throw new ProtocolResponseException("Response is of an incorrect type", false);

                // Characters 0–1 carry the result code (0 means success), and characters 8–11
                // carry the state the display reports having set.
                if (LM55P2Helpers.DecodeHex(new[] {replyMsg.MessageBody[0], replyMsg.MessageBody[1]}) != 0x00) throw new ProtocolResponseException("Request to get power state failed", false);
                if (LM55P2Helpers.DecodePowerState(LM55P2Helpers.DecodeHex(new[] {replyMsg.MessageBody[8], replyMsg.MessageBody[9], replyMsg.MessageBody[10], replyMsg.MessageBody[11]})) != powerState) throw new ProtocolResponseException("Power state set failed", false);
            }

            private LM55P2GetParameterReplyMessage GetParameter(Tuple<int, int> parameter)
            {
                // Item1 and Item2 of the pair are passed to the message as two separate numbers.
                var command = new LM55GetParameterMessage(_monitorId, 0, parameter.Item1, parameter.Item2);
                var bytes = command.Encode();
                var replyMsg = LM55P2Message.Decode(SendMessage(bytes)) as LM55P2GetParameterReplyMessage;
                if (replyMsg == null) throw new ProtocolResponseException("Received an improper reply", false);
                // A maximum of 0xFFFF is checked before the result code, so it is reported as
                // "display off" even when the result code is nonzero.
                if (replyMsg.MaximumValue == 0xFFFF) throw new ProtocolResponseException("This parameter does not have a value while the display is turned off", false);
                if (replyMsg.ResultCode != 0x00) throw new ProtocolResponseException("Request to get parameter failed", false);
                return replyMsg;
            }

            private float GetParameterPercent(Tuple<int, int> parameter)
            {
                var replyMsg = GetParameter(parameter);
                // Example: a current value of 50 and a maximum of 100 give 0.5; the clamp keeps
                // results within 0–1 if current exceeds maximum.
                return MathHelpers.Clamp((float)replyMsg.CurrentValue / (float)replyMsg.MaximumValue, 0f, 1f);
            }
            
            private void SetParameter(Tuple<int, int> parameter, int value)
            {
                var command = new LM55P2SetParameterMessage(_monitorId, 0, parameter.Item1, parameter.Item2, value);
                var bytes = command.Encode();
                var replyMsg = LM55P2Message.Decode(SendMessage(bytes)) as LM55P2SetParameterReplyMessage;
                if (replyMsg == null) throw new ProtocolResponseException("Received an improper reply", false);
                // Only the result code is checked; the value actually stored is not read back.
                if (replyMsg.ResultCode != 0x00) throw new ProtocolResponseException("Request to set parameter failed", false);
            }

            private void SetParameterPercent(Tuple<int, int> parameter, float percentage)
            {
                var replyMsg = GetParameter(parameter);
                // The cast truncates toward zero: a maximum of 100 and 0.555 give 55.5, so 55 is
                // written.
                var value = (int) MathHelpers.Clamp(replyMsg.MaximumValue*percentage, 0f, replyMsg.MaximumValue);
                SetParameter(parameter, value);
            }

            private string ReadModelSerialNumberCommand(string commandCode, string replyCommandCode)
            {
                var command = new LM55P2CommandMessage(_monitorId, 0, System.Text.Encoding.ASCII.GetBytes(commandCode));
                var bytes = command.Encode();

                var replyMsg = LM55P2Message.Decode(SendMessage(bytes)) as LM55P2CommandReplyMessage;
                if (replyMsg == null) throw new ProtocolResponseException("Received an improper reponse", false);
                // The first four body characters must spell the expected reply code exactly.
                if (System.Text.Encoding.ASCII.GetString(replyMsg.MessageBody.Take(4).ToArray()) != replyCommandCode) throw new ProtocolResponseException("Received a reponse to a different message", false);
                // The rest of the body is read two characters at a time, each pair decoded to one
                // byte and then one ASCII character, stopping at the first zero. Pairs decoding to
                // 0x41, 0x42, 0x00, 0x43 give "AB".
                return new string(replyMsg.MessageBody.Skip(4).Batch(2).Select(xs => (byte)LM55P2Helpers.DecodeHex(xs.ToArray())).SelectMany((byte c) => 
                                                                                                                                      System.Text.Encoding.ASCII.GetChars(new[] {c})).TakeWhile((char c) => c != 0).ToArray());
            }

            private LM55P2StatusFlags GetSelfCheckStatus()
            {
                var command = new LM55P2CommandMessage(_monitorId, 0, System.Text.Encoding.ASCII.GetBytes(LM55P2Constants.GetSelfCheckStatusCommand));
                var bytes = command.Encode();

                var replyMsg = LM55P2Message.Decode(SendMessage(bytes)) as LM55P2CommandReplyMessage;
                if (replyMsg == null) throw new ProtocolResponseException("Received an improper reponse", false);
                // The first two characters must decode to 0xA1; everything after them is a
                // sequence of two-character codes.
                if (LM55P2Helpers.DecodeHex(new[] { replyMsg.MessageBody[0], replyMsg.MessageBody[1] }) != LM55P2Constants.GetSelfCheckStatusCommandReply) throw new ProtocolResponseException("Received an improper reponse", false);
                // Starts at Normal and ORs in a flag for each recognised code; codes other than
                // 0x80, 0x81 and 0x90 are ignored, and repeated codes set the same flag again.
                var statusFlag = LM55P2StatusFlags.Normal;
                foreach (var b in replyMsg.MessageBody.Skip(2).Batch(2).Select(xs => xs.ToArray()))
                {
                    switch(LM55P2Helpers.DecodeHex(new[] {b[0], b[1]}))
                    {
                        case 0x80:
                            statusFlag |= LM55P2StatusFlags.Fan1;
                            break;
                        case 0x81:
                            statusFlag |= LM55P2StatusFlags.Fan2;
                            break;
                        case 0x90:
                            statusFlag |= LM55P2StatusFlags.Backlight;
                            break;
                    }
                }
                return statusFlag;
            }

            private void SendNoOp()
            {
                // A brightness read serves as harmless traffic. When the display reports a maximum
                // of 0xFFFF this read throws, and the keep-alive loop logs it and passes it to
                // CommunicationException.
                GetParameterPercent(LM55P2Constants.BrightnessParameter);
            }

            /// <summary>
            /// Every command stamps the time it was sent, so the keep-alive loop only sends when
            /// the link has been idle, and is exchanged under the lock that the loops hold.
            /// </summary>
            private byte[] SendMessage(byte[] message)
            {
                // Checked before taking the lock, so the loops' requests after disposal throw
                // instead of using the disposed messaging protocol.
                ThrowIfDisposed();
                lock (_syncRoot)
                {
                    _lastCommandSent = DateTime.Now;
                    // The reply from the messaging protocol, sent with 3 retries, is handed with
                    // the connection to LM55P2Message.ReadRemainder; its result is what every
                    // caller decodes.
                    return LM55P2Message.ReadRemainder(MessagingProtocol.SendMessage(message, MessageRetryCount, true), MessagingProtocol.Connection);
                }
            }

            private void StartThreads()
            {
                // Set before either thread starts, so neither loop exits on its first check.
                _keepAliveRunning = true;
                if (!_usingSerial)
                {
                    // Threads created this way are foreground by default, so a display that is
                    // never disposed keeps the process alive.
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
                    try
                    {
                        // The idle check and the send happen under one lock, so no other command
                        // can slip in between them.
                        lock (_syncRoot)
                        {
                            var now = DateTime.Now;
                            if ((now - _lastCommandSent) >= TimeSpan.FromSeconds(15))
                            {
                                SendNoOp();
                                // Overwrites the stamp SendMessage just set with the slightly
                                // earlier time taken before the send.
                                _lastCommandSent = now;
                            }
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        // Dispose stops the loop by aborting the thread; breaking out ends it
                        // cleanly.
                        break;
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Trace.WriteLine(String.Format("An exception occurred during the keep-alive loop for a Mitsubishi display: {0}", e));
                        // Any other failure is logged and reported, and the loop keeps running, so
                        // a dropped link is reported again on every later pass.
                        CommunicationException(e);
                    }

                    Thread.Sleep(KeepAliveSleepTime);
                }
            }

            private void QuerySensorsThread()
            {
                while (_keepAliveRunning)
                {
                    try
                    {
                        lock (_syncRoot)
                            UpdateSensors();
                    }
                    catch (ThreadAbortException)
                    {
                        break;
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Trace.WriteLine(String.Format("An exception occurred during the query sensors loop for a Mitsubishi display: {0}", e));
                        CommunicationException(e);
                    }

                    Thread.Sleep(QuerySensorsSleepTime);
                }
            }

            /// <summary>
            /// This is also called once during connect, before the caller gets the display, while
            /// the poll loop may already run; the lock keeps each sensor's select and read together.
            /// </summary>
            public void UpdateSensors()
            {
                lock (_syncRoot)
                {
                    //Deal with the power state 
                    var currPowerState = GetPowerState();
                    // The change event fires only on the first poll or when the state differs.
                    // Example: a cached StartingUp followed by a polled On raises one event.
                    if (!_lastPowerState.HasValue || _lastPowerState != currPowerState)
                    {
                        _lastPowerState = currPowerState;
                        OnNamedPropertyChanged("PowerState");
                    }

                    // Reads the cache that was just set, so no second power request is made.
                    if (PowerState == PowerState.On)
                    {
                        for (var i = 0; i < 2; i++)
                        {
                            // Display sensor numbers are 1 and 2, while list indices are 0 and 1.
                            SetParameter(LM55P2Constants.SelectedTemperatureSensorParameter, i + 1);
                            var replyMsg = GetParameter(LM55P2Constants.TemperatureValueParameter);
                            _temperatureSensors[i].UpdateValue(replyMsg.CurrentValue);
                        }
                    }
                    else
                    {
                        _temperatureSensors[0].UpdateValue();
                        _temperatureSensors[1].UpdateValue();
                    }
                    // The self-check runs in every power state. A fan fault maps to Warning and a
                    // backlight fault to Danger; a missing flag resets the part to Safe.
                    var status = GetSelfCheckStatus();
                    if (status.HasFlag(LM55P2StatusFlags.Fan1))
                    {
                        _fans[0].IsSpinning = false;
                        _fans[0].AlarmState = AlarmState.Warning;
                    }
                    else
                    {
                        _fans[0].IsSpinning = true;
                        _fans[0].AlarmState = AlarmState.Safe;
                    }
                    if (status.HasFlag(LM55P2StatusFlags.Fan2))
                    {
                        _fans[1].IsSpinning = false;
                        _fans[1].AlarmState = AlarmState.Warning;
                    }
                    else
                    {
                        _fans[1].IsSpinning = true;
                        _fans[1].AlarmState = AlarmState.Safe;
                    }
                    if (status.HasFlag(LM55P2StatusFlags.Backlight))
                    {
                        _backlightSensor.IsIlluminated = false;
                        _backlightSensor.AlarmState = AlarmState.Danger;
                    }
                    else
                    {
                        _backlightSensor.IsIlluminated = true;
                        _backlightSensor.AlarmState = AlarmState.Safe;
                    }
                }
            }

            protected override void Dispose(bool isDisposing)
            {
                // Repeat calls return immediately, so disposing twice never aborts or disposes
                // again.
                if (IsDisposed) return;
                if (isDisposing)
                {
                    _keepAliveRunning = false;
                    // The flag is cleared first, so a loop that is between passes exits even if
                    // the abort does not reach it.
                    if (_keepAliveThread != null) _keepAliveThread.Abort();
                    if (_querySensorsThread != null) _querySensorsThread.Abort();
                    // Taking the lock waits for any in-progress exchange to finish before the
                    // messaging protocol is disposed underneath it.
                    lock (_syncRoot)
                    {
                        MessagingProtocol.Dispose();
                    }
                }
                base.Dispose(isDisposing);
            }

            private void ThrowIfDisplayIsOff()
            {
                // Anything other than On throws, including Standby and the transitional states;
                // with no cached state yet this sends a power query.
                if (PowerState != PowerState.On)
                    throw new ProtocolResponseException("Cannot perform this action while the display is turned off", false);
            }
        }
    }
}
