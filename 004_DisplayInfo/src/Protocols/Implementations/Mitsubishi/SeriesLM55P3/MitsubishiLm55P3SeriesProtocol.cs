using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DisplayInfo.Protocols.Connections;
using DisplayInfo.Protocols.Messaging;
using DisplayInfo.Protocols.Implementations.Mitsubishi.SeriesLM55P2;
using DisplayInfo.Utilities;

namespace DisplayInfo.Protocols.Implementations.Mitsubishi.SeriesLM55P3
{
    /// <summary>
    /// The display protocol for the Mitsubishi LM55P3 panels.
    /// This is identical to the LM55P2 protocol at the messaging level
    /// but has a few features removed and added.
    /// </summary>
    public sealed class MitsubishiLm55P3SeriesProtocol : BaseDisplayProtocol
    {
        private readonly IConnectionManager _connectionManager;

        /// <summary>
        /// Creates a new <see cref="MitsubishiLm55P3SeriesProtocol" /> for use.
        /// </summary>
        /// <param name="connectionManager">The connection manager to use when establishing connections.</param>
        public MitsubishiLm55P3SeriesProtocol(IConnectionManager connectionManager)
            : base("Mitsubishi LM55P3 Series", new DisplayConnectivityInfo[]
            {
                new DisplayConnectivityInfo(
                    ConnectionInfoType.TcpIp,
                    new TcpDisplayConnectionInfo(
                        IPAddress.Parse("10.20.1.83"),
                        63007,
                        new Dictionary<string, string>
                        {
                            { "Monitor Id", "1" }
                        }),
                    true,
                    new[] { new ExpectedConnectionArgument("Monitor Id", typeof(int)) }),
                new DisplayConnectivityInfo(
                    ConnectionInfoType.Serial,
                    new SerialDisplayConnectionInfo(
                        SerialDisplayConnectionInfo.DefaultPortName ?? "COM1",
                        9600,
                        System.IO.Ports.Parity.None,
                        8,
                        System.IO.Ports.StopBits.One,
                        System.IO.Ports.Handshake.None,
                        new Dictionary<string, string>
                        {
                            { "Monitor Id", "1" }
                        }),
                    true,
                    new[] { new ExpectedConnectionArgument("Monitor Id", typeof(int)) })
            })
        {
            if (connectionManager == null)
                throw new ArgumentNullException("connectionManager");

            _connectionManager = connectionManager;
        }

        /// <summary>
        /// Connects to the display.
        /// </summary>
        /// <param name="connectionInfo">Info about the connection to connect to the display as.</param>
        /// <returns>The display.</returns>
        /// <exception cref="IOException">If communicating to the display failed.</exception>
        public override IDisplay ConnectToDisplay(DisplayConnectionInfo connectionInfo)
        {
            ThrowIfInvalidConnectionInfo(connectionInfo);

            IConnection connection = null;
            MitsubishiLm55P3SeriesDisplay display = null;

            try
            {
                var monitorId = connectionInfo.GetParameterOrDefault("Monitor Id", 0);

                connection = connectionInfo.CreateConnection(_connectionManager);
                connection.Connect();

                // A 700 millisecond pause follows the connection before the first command is sent.
                // The async version waits the same time without blocking a thread.
                Thread.Sleep(700);

                display = new MitsubishiLm55P3SeriesDisplay(connection, _connectionManager, monitorId);
                Trace.WriteLine(string.Format("Connected to display {0} power state {1}", display.Model, display.PowerState));
                // A first synchronous poll fills the power state and sensors before the display is
                // returned, and any failure there goes through the cleanup below.
                display.UpdateSensors();

                return display;
            }
            catch
            {
                // Once the display exists it owns the connection, so disposing it releases the
                // connection. Before that, the connection is released directly. The exception is
                // then rethrown unchanged.
                if (display == null)
                {
                    if (connection != null)
                        _connectionManager.Release(connection);
                }
                else
                    display.Dispose();

                throw;
            }
        }

        /// <summary>
        /// Connects to the display.
        /// </summary>
        /// <param name="connectionInfo">Info about the connection to connect to the display as.</param>
        /// <returns>The display.</returns>
        /// <exception cref="IOException">If communicating to the display failed.</exception>
        public async override Task<IDisplay> ConnectToDisplayAsync(DisplayConnectionInfo connectionInfo)
        {
            ThrowIfInvalidConnectionInfo(connectionInfo);

            IConnection connection = null;
            MitsubishiLm55P3SeriesDisplay display = null;

            try
            {
                var monitorId = connectionInfo.GetParameterOrDefault("Monitor Id", 0);

                connection = connectionInfo.CreateConnection(_connectionManager);
                await connection.ConnectAsync();

                await Task.Delay(700);

                display = new MitsubishiLm55P3SeriesDisplay(connection, _connectionManager, monitorId);
                Trace.WriteLine(string.Format("Connected to display {0} power state {1}", display.Model, display.PowerState));
                display.UpdateSensors();

                return display;
            }
            catch
            {
                if (display == null)
                {
                    if (connection != null)
                        _connectionManager.Release(connection);
                }
                else
                    display.Dispose();

                throw;
            }
        }

        /// <summary>
        /// Generates a list of connection info to control monitors.
        /// </summary>
        /// <param name="baseConnectionInfo">The base connection.</param>
        /// <param name="displayCount">The number of displays.</param>
        /// <returns>The list of connection info.</returns>
        public override IList<DisplayConnectionInfo> AutoGenerateConnectionInfo(DisplayConnectionInfo baseConnectionInfo, int displayCount)
        {
            var connectionInfos = AutoGenerateIncrementedConnectionInfo(baseConnectionInfo, displayCount);

            var monitorId = baseConnectionInfo.GetParameterOrDefault("Monitor Id", 0);
            // Display i gets the base monitor id plus i. For example, a base id of 3 with four
            // displays gives ids 3, 4, 5 and 6.
            for (var i = 0; i < displayCount; ++i)
            {
                var newMonitorId = monitorId + i;
                connectionInfos[i].SetParameter("Monitor Id", newMonitorId.ToString());
            }

            return connectionInfos;
        }

        /// <summary>
        /// This display class serves the LM55P3 protocol, reusing the LM55P2 message types with
        /// the LM55 command constants.
        /// </summary>
        private sealed class MitsubishiLm55P3SeriesDisplay : BaseDisplay, IDisplayHasManufacturer, IDisplayHasModel,
            IDisplayHasSerialNumber, IDisplayHasPowerState, IDisplayHasReadOnlyPowerState,
            IDisplayHasBacklightBrightness, IDisplayHasReadOnlyBacklightBrightness, IDisplayHasBrightness,
            IDisplayHasReadOnlyBrightness, IDisplayHasContrast, IDisplayHasReadOnlyContrast, IDisplayHasReverseScan,
            IDisplayHasReadOnlyReverseScan, IDisplayHasSafeDefaults
        {
            private const int MessageRetryCount = 3;
            private static readonly TimeSpan KeepAliveSleepTime = TimeSpan.FromSeconds(10);
            private static readonly TimeSpan QuerySensorsSleepTime = TimeSpan.FromSeconds(5);
            private static readonly List<ReverseScan> _supportedReverseScanStates = new List<ReverseScan>
            {
                ReverseScan.On, ReverseScan.Off
            };


            private readonly object _syncRoot;
            private readonly bool _usingSerial;
            private readonly int _monitorId;
            private DateTime _lastCommandSent;
            private bool _keepAliveRunning;
            private Thread _keepAliveThread;
            private Thread _querySensorsThread;
            private readonly MitsubishiBacklightSensor _backlightSensor;
            private readonly List<MitsubishiTemperatureSensor> _temperatureSensors;
            private readonly List<MitsubishiFan> _fans;
            private PowerState? _lastPowerState;

            private BinaryMessagingProtocol MessagingProtocol { get; set; }

            /// <summary>
            /// Creates a new <see cref="MitsubishiLm55P3SeriesDisplay" /> for use.
            /// </summary>
            /// <param name="connection">The connection to use to communicate with the display.</param>
            /// <param name="connectionManager">The connection manager to use to release connections.</param>
            /// <param name="monitorId">The monitor Id to communicate with.  This is different then the monitor network Id.</param>
            /// <param name="keepOpen">True to keep the connection open after disposal so that it can be reused.</param>
            /// <exception cref="ArgumentNullException">connection is null.</exception>
            /// <exception cref="ArgumentException">connection is not open.</exception>
            public MitsubishiLm55P3SeriesDisplay(IConnection connection, IConnectionManager connectionManager, int monitorId, bool keepOpen = false)
                : base(connection)
            {
                // Monitor ids are accepted only from 1 to 998. The protocol's default lookup of 0
                // therefore throws here unless a "Monitor Id" is supplied.
                if (monitorId > 998 || monitorId < 1)
                    throw new ProtocolException("Monitor index is out of range");

                _syncRoot = new object();
                // Serial connections are detected by interface and skip the keep-alive thread.
                _usingSerial = connection is ISerialPortConnection;
                _monitorId = monitorId;
                // Replies are framed by the 0x0D terminator; keepOpen decides whether disposal
                // releases the connection.
                MessagingProtocol = new BinaryMessagingProtocol(Connection, connectionManager, 0x0D, keepOpen);
                _lastCommandSent = DateTime.Now;

                // This raises the connection timeout to 30 seconds for every exchange on this
                // display.
                connection.Timeout = TimeSpan.FromSeconds(30);

                _temperatureSensors = new List<MitsubishiTemperatureSensor>();
                for (var i = 0; i < 2; ++i)
                {
                    _temperatureSensors.Add(new MitsubishiTemperatureSensor(i, string.Format("Temperature Sensor {0}", i + 1)));
                }

                _fans = new List<MitsubishiFan>();
                for (var i = 0; i < 2; ++i)
                {
                    _fans.Add(new MitsubishiFan(i, string.Format("Fan {0}", i + 1)));
                }

                _backlightSensor = new MitsubishiBacklightSensor("Backlight");

                // The threads start last, after every list they poll has been created.
                StartThreads();
            }

            /// <summary>
            /// Gets the display type.
            /// </summary>
            /// <exception cref="ObjectDisposedException">This object has been disposed.</exception>
            public override DisplayType DisplayType
            {
                get
                {
                    ThrowIfDisposed();
                    return DisplayType.Lcd;
                }
            }

            /// <summary>
            /// Gets the sensors available.
            /// </summary>
            /// <exception cref="ObjectDisposedException">This object has been disposed.</exception>
            public override IReadOnlyList<ISensor> Sensors
            {
                get
                {
                    ThrowIfDisposed();
                    return _temperatureSensors.Cast<ISensor>()
                        .Concat(new ISensor[] {_backlightSensor})
                        .Concat(_fans)
                        .ToList();
                }
            }

            /// <summary>
            /// Gets the temperature sensors.
            /// </summary>
            /// <exception cref="ObjectDisposedException">This object has been disposed.</exception>
            public override IReadOnlyList<ITemperatureSensor> TemperatureSensors
            {
                get
                {
                    ThrowIfDisposed();
                    return _temperatureSensors;
                }
            }

            /// <summary>
            /// Gets the fans.
            /// </summary>
            /// <exception cref="ObjectDisposedException">This object has been disposed.</exception>
            public override IReadOnlyList<IFanSensor> Fans
            {
                get
                {
                    ThrowIfDisposed();
                    return _fans;
                }
            }
            /// <summary>
            /// Gets the manufacturer of the display.
            /// </summary>
            /// <exception cref="ObjectDisposedException">This object has been disposed.</exception>
            public string Manufacturer
            {
                get
                {
                    ThrowIfDisposed();
                    return "Mitsubishi";
                }
            }

            /// <summary>
            /// Gets the model of the display.
            /// </summary>
            /// <exception cref="ObjectDisposedException">This object has been disposed.</exception>
            public string Model
            {
                get
                {
                    ThrowIfDisposed();
                    return ReadModelSerialNumberCommand(LM55Constants.ReadModelCommand,
                        LM55Constants.ReadModelCommandReply);
                }
            }

            /// <summary>
            /// Gets the serial number of the display.  This may not always be available depending on the
            /// display.  Check for null before using.
            /// </summary>
            /// <exception cref="ObjectDisposedException">This object has been disposed.</exception>
            public string SerialNumber
            {
                get
                {
                    ThrowIfDisposed();
                    return ReadModelSerialNumberCommand(LM55Constants.ReadSerialNumberCommand,
                        LM55Constants.ReadSerialNumberCommandReply);
                }
            }

            /// <summary>
            /// Gets or sets the current power state of the display.
            /// </summary>
            /// <exception cref="ObjectDisposedException">This object has been disposed.</exception>
            /// <exception cref="ArgumentException"><paramref name="value" /> is <see cref="PowerState.StartingUp" />
            /// or <see cref="PowerState.ShuttingDown" />.
            /// -or- <paramref name="value" /> is not supported by this display.
            /// Check <see cref="ValidPowerStates" />.</exception>
            /// <exception cref="IOException">If communicating to the display failed.</exception>
            public PowerState PowerState
            {
                get
                {
                    ThrowIfDisposed();

                    // Once any poll or set has run, the getter returns the cached state and sends
                    // nothing. This keeps ThrowIfDisplayIsOff cheap, but the value can lag the
                    // panel by up to one sensor poll.
                    if (_lastPowerState != null)
                        return _lastPowerState.Value;

                    return GetPowerState();
                }
                set
                {
                    ThrowIfDisposed();

                    if (value == PowerState.ShuttingDown || value == PowerState.StartingUp)
                        throw new ArgumentException("Cannot set the current power state to a transitioning state", "value");

                    if (value == PowerState.Off)
                        throw new ArgumentException("Mitsubishi LM55P3 displays cannot be turned off via the control interface", "value");

                    SetPowerState(value);
                    OnPropertyChanged("PowerState");
                }
            }

            /// <summary>
            /// Gets a list of power states that can be set on this display.
            /// </summary>
            /// <exception cref="ObjectDisposedException">This object has been disposed.</exception>
            public IReadOnlyList<PowerState> ValidPowerStates
            {
                get
                {
                    ThrowIfDisposed();
                    return new List<PowerState>
                    {
                        PowerState.On,
                        PowerState.Standby
                    };
                }
            }

            /// <summary>
            /// Gets or sets the current brightness level.
            /// </summary>
            /// <returns>The value must be between 0.0 (minimum) and 1.0 (maximum).</returns>
            /// <exception cref="ObjectDisposedException">This object has been disposed.</exception>
            /// <exception cref="ArgumentOutOfRangeException">value is less then zero (0) or
            /// greater then one (1) for get/set appropriately.</exception>
            /// <exception cref="IOException">If communicating to the display failed.</exception>
            public float Brightness
            {
                get
                {
                    ThrowIfDisposed();
                    ThrowIfDisplayIsOff();
                    return GetParameterPercent(LM55Constants.BrightnessParameter);
                }
                set
                {
                    ThrowIfDisposed();
                    ThrowIfDisplayIsOff();

                    if (value > 1 || value < 0)
                        throw new ArgumentOutOfRangeException("value");

                    SetParameterPercent(LM55Constants.BrightnessParameter, value);
                    OnPropertyChanged("Brightness");
                }
            }

            /// <summary>
            /// Gets or sets the backlight brightness level.  This should only be set on displays that
            /// have an adjustable backlight.
            /// </summary>
            /// <returns>Also known as the pixel intensity, this is between
            /// 0.0 (minimum light) and 1.0 (maximum light).</returns>
            /// <exception cref="ObjectDisposedException">This object has been disposed.</exception>
            /// <exception cref="ArgumentOutOfRangeException">value is less then zero (0) or
            /// greater then one (1) for get/set appropriately.</exception>
            /// <exception cref="IOException">If communicating to the display failed.</exception>
            public float BacklightBrightness
            {
                get
                {
                    ThrowIfDisposed();
                    ThrowIfDisplayIsOff();
                    return GetParameterPercent(LM55Constants.BacklightParameter);
                }
                set
                {
                    ThrowIfDisposed();
                    ThrowIfDisplayIsOff();

                    if (value > 1 || value < 0)
                        throw new ArgumentOutOfRangeException("value");

                    SetParameterPercent(LM55Constants.BacklightParameter, value);
                    OnPropertyChanged("BacklightBrightness");
                }
            }

            /// <summary>
            /// Gets or sets the pixel color intensity.
            /// </summary>
            /// <returns>The value must be between 0.0 (minimum intensity) and 1.0 (maximum intensity).</returns>
            /// <exception cref="ObjectDisposedException">This object has been disposed.</exception>
            /// <exception cref="ArgumentOutOfRangeException">value is less then zero (0) or
            /// greater then one (1) for get/set appropriately.</exception>
            /// <exception cref="IOException">If communicating to the display failed.</exception>
            public float Contrast
            {
                get
                {
                    ThrowIfDisposed();
                    ThrowIfDisplayIsOff();
                    return GetParameterPercent(LM55Constants.ContrastParameter);
                }
                set
                {
                    ThrowIfDisposed();
                    ThrowIfDisplayIsOff();

                    if (value > 1 || value < 0)
                        throw new ArgumentOutOfRangeException("value");

                    SetParameterPercent(LM55Constants.ContrastParameter, value);
                    OnPropertyChanged("Contrast");
                }
            }

            /// <summary>
            /// Gets or sets the current orientation of the display.
            /// </summary>
            /// <exception cref="ObjectDisposedException">This object has been disposed.</exception>
            /// <exception cref="ArgumentException"><paramref name="value" /> is not supported by this display.
            /// Check <see cref="ValidReverseScanStates" />.</exception>
            /// <exception cref="IOException">If communicating to the display failed.</exception>
            public ReverseScan ReverseScan
            {
                get
                {
                    ThrowIfDisposed();
                    ThrowIfDisplayIsOff();
                    return IsScanInverted() ? ReverseScan.On : ReverseScan.Off;
                }
                set
                {
                    ThrowIfDisposed();
                    ThrowIfDisplayIsOff();

                    if (!_supportedReverseScanStates.Exists(x => x == value))
                        throw new ArgumentException(string.Format("Invalid reverse scan state for LM55P3 display: {0}", value), "value");

                    // Reading the current state costs a round trip, but it avoids rewriting three
                    // parameters when nothing would change.
                    if (value == ReverseScan)
                        return;

                    // The scan inversion and both multi-angle parameters are written together for
                    // either direction, so the multi-angle setting is reset alongside the scan
                    // inversion on every change.
                    if (value == ReverseScan.On)
                    {
                        SetParameter(LM55Constants.ScanInversionParameter, 2);
                        SetParameter(LM55Constants.MultiAngleEnabledParameter, 2);
                        SetParameter(LM55Constants.MultiAngleValueParameter, 0);
                    }
                    else if (value == ReverseScan.Off)
                    {
                        SetParameter(LM55Constants.ScanInversionParameter, 1);
                        SetParameter(LM55Constants.MultiAngleEnabledParameter, 1);
                        SetParameter(LM55Constants.MultiAngleValueParameter, 0);
                    }

                    OnPropertyChanged("ReverseScan");
                }
            }

            /// <summary>
            /// Gets a list of supported reverse scan states that can be applied to this display.
            /// </summary>
            /// <exception cref="ObjectDisposedException">This object has been disposed.</exception>
            public IReadOnlyList<ReverseScan> ValidReverseScanStates
            {
                get
                {
                    ThrowIfDisposed();
                    return _supportedReverseScanStates;
                }
            }

            /// <summary>
            /// Sets the display to its defaults.
            /// </summary>
            /// <exception cref="ObjectDisposedException">This object has been disposed.</exception>
            /// <exception cref="IOException">If communicating to the display failed.</exception>
            public void SetDisplayDefaults()
            {
                ThrowIfDisposed();

                // Restoring defaults only writes the standby mode parameter with the value 2.
                SetParameter(LM55Constants.StandbyModeParameter, 2);
            }

            private PowerState GetPowerState()
            {
                var command = new LM55P2CommandMessage(_monitorId, 0, Encoding.ASCII.GetBytes(LM55Constants.GetPowerStateCommand));
                var messageBytes = command.Encode();

                var reply = LM55P2Message.Decode(SendMessage(messageBytes)) as LM55P2CommandReplyMessage;
                if (reply == null)
                    throw new ProtocolException("Received an improper reponse");

                // For this reply the result code sits in bytes 2 and 3 and the reply code in bytes
                // 4 and 5. The power value is the four hex characters in bytes 12 to 15, so a
                // shorter body throws IndexOutOfRangeException.
                if (LM55P2Helpers.DecodeHex(new[] {reply.MessageBody[2], reply.MessageBody[3]}) != 0)
                    throw new ProtocolException("Request to get power state failed");

                if (LM55P2Helpers.DecodeHex(new[] { reply.MessageBody[4], reply.MessageBody[5] }) != LM55Constants.GetPowerStateCommandReply)
                    throw new ProtocolException("Request to get power state failed");

                return LM55P2Helpers.DecodePowerState(LM55P2Helpers.DecodeHex(new[]
                {
                    reply.MessageBody[12],
                    reply.MessageBody[13],
                    reply.MessageBody[14],
                    reply.MessageBody[15]
                }));
            }

            private void SetPowerState(PowerState powerState)
            {
                // Sending the command is skipped entirely when the panel already reports the
                // requested state, so no transitional state is published in that case.
                if (GetPowerState() == powerState)
                    return;

                var powerValue = LM55P2Helpers.EncodePowerState(powerState).ToString("X4");

                var command = new LM55P2CommandMessage(_monitorId, 0, Encoding.ASCII.GetBytes(String.Format("{0}{1}", LM55Constants.SetPowerStateCommand, powerValue)));
                var messageBytes = command.Encode();

                if (powerState == PowerState.On)
                {
                    // The transitional state is published before the command is sent, so listeners
                    // see StartingUp or ShuttingDown while the reply is awaited. If the send
                    // throws, the cache keeps the transitional state until the next sensor poll
                    // replaces it.
                    _lastPowerState = PowerState.StartingUp;
                    OnNamedPropertyChanged("PowerState");
                }
                else if (powerState == PowerState.Standby)
                {
                    _lastPowerState = PowerState.ShuttingDown;
                    OnNamedPropertyChanged("PowerState");
                }

                var reply = LM55P2Message.Decode(SendMessage(messageBytes)) as LM55P2CommandReplyMessage;
                if (reply == null)
                    throw new ProtocolResponseException("Received an improper reponse");

                var expectedMessageBody = Encoding.ASCII.GetBytes(LM55Constants.SetPowerStateCommand);
                // The reply echoes the command code in bytes 2 to 7, after a two-character result
                // code. The new power state follows as four hex characters in bytes 8 to 11.
                if (!reply.MessageBody.Skip(2).Take(6).SequenceEqual(expectedMessageBody))
                    throw new ProtocolResponseException("Response is of an incorrect type");

                if (LM55P2Helpers.DecodeHex(new[] {reply.MessageBody[0], reply.MessageBody[1]}) != 0)
                    throw new ProtocolResponseException("Request to get power state failed");

                if (LM55P2Helpers.DecodePowerState(LM55P2Helpers.DecodeHex(new[] {reply.MessageBody[8], reply.MessageBody[9], reply.MessageBody[10], reply.MessageBody[11]})) != powerState)
                    throw new ProtocolResponseException("Power state set failed");
            }

            private LM55P2GetParameterReplyMessage GetParameter(Tuple<int, int> parameter, bool ignoreMaxValue = false)
            {
                var command = new LM55GetParameterMessage(_monitorId, 0, parameter.Item1, parameter.Item2);
                var messageBytes = command.Encode();

                var reply = LM55P2Message.Decode(SendMessage(messageBytes)) as LM55P2GetParameterReplyMessage;
                if (reply == null)
                    throw new ProtocolResponseException("Received an improper reply");

                // A maximum of 65535 is treated as the panel saying the parameter has no value in
                // its current power state. Callers that want the raw value regardless pass
                // ignoreMaxValue.
                if (!ignoreMaxValue && reply.MaximumValue == 65535)
                    throw new ProtocolResponseException("This parameter does not have a value while the display is turned off");

                if (reply.ResultCode != 0)
                    throw new ProtocolResponseException("Request to get parameter failed");

                return reply;
            }

            private float GetParameterPercent(Tuple<int, int> parameter)
            {
                var reply = GetParameter(parameter);
                // The value is scaled by the panel's own maximum and then clamped. For example, a
                // current value of 60 with a maximum of 100 gives 0.6, and a value above the
                // maximum still gives 1. A maximum of zero would give an infinity or NaN before
                // the clamp.
                return MathHelpers.Clamp(reply.CurrentValue / (float)(reply.MaximumValue), 0, 1);
            }

            private void SetParameter(Tuple<int, int> parameter, int value)
            {
                var command = new LM55P2SetParameterMessage(_monitorId, 0, parameter.Item1, parameter.Item2, value);
                var messageBytes = command.Encode();

                var reply = LM55P2Message.Decode(SendMessage(messageBytes)) as LM55P2SetParameterReplyMessage;
                if (reply == null)
                    throw new ProtocolResponseException("Received an improper reply");

                if (reply.ResultCode != 0)
                    throw new ProtocolResponseException("Request to set parameter failed");
            }

            private void SetParameterPercent(Tuple<int, int> parameter, float percentage)
            {
                var originalData = GetParameter(parameter);
                // The current value is read first only to learn the parameter's maximum; the
                // fraction is then truncated, not rounded. For example, 0.5 with a maximum of 31
                // gives 15.
                var newValue = (int)(MathHelpers.Clamp(originalData.MaximumValue * percentage, 0, (float)originalData.MaximumValue));
                SetParameter(parameter, newValue);
            }

            private string ReadModelSerialNumberCommand(string commandCode, string replyCommandCode)
            {
                var command = new LM55P2CommandMessage(_monitorId, 0, Encoding.ASCII.GetBytes(commandCode));
                var messageBytes = command.Encode();

                var reply = LM55P2Message.Decode(SendMessage(messageBytes)) as LM55P2CommandReplyMessage;
                if (reply == null)
                    throw new ProtocolResponseException("Received an improper reponse");

                if (Encoding.ASCII.GetString(reply.MessageBody.Take(4).ToArray()) != replyCommandCode)
                    throw new ProtocolResponseException("Received a reponse to a different message");

                // The text starts after the four-character reply code as pairs of hex characters,
                // one per character, and stops at the first zero. A body with no zero is read to its end.
                return new string(Encoding.ASCII.GetChars(reply.MessageBody.Skip(4).Batch(2).Select(xs => (byte)LM55P2Helpers.DecodeHex(xs.ToArray())).TakeWhile(x => x != 0x00).ToArray()));
            }

            private LM55P2StatusFlags GetSelfCheckStatus()
            {
                var command = new LM55P2CommandMessage(_monitorId, 0, Encoding.ASCII.GetBytes(LM55Constants.GetSelfCheckStatusCommand));
                var messageBytes = command.Encode();

                var reply = LM55P2Message.Decode(SendMessage(messageBytes)) as LM55P2CommandReplyMessage;
                if (reply == null)
                    throw new ProtocolResponseException("Received an improper reponse");

                if (LM55P2Helpers.DecodeHex(new[] { reply.MessageBody[0], reply.MessageBody[1] }) != LM55Constants.GetSelfCheckStatusCommandReply)
                    throw new ProtocolResponseException("Received an improper reponse");

                var status = LM55P2StatusFlags.Normal;
                // After the two-character reply code, the body is read as pairs of hex characters,
                // each pair being one fault code. Unknown codes are ignored, and an odd trailing
                // character would fail at xs[1].
                foreach (var xs in reply.MessageBody.Skip(2).Batch(2).Select(xs => xs.ToArray()))
                {
                    switch (LM55P2Helpers.DecodeHex(new[] { xs[0], xs[1] }))
                    {
                        case 0x80:
                            status |= LM55P2StatusFlags.Fan1;
                            break;
                        case 0x81:
                            status |= LM55P2StatusFlags.Fan2;
                            break;
                        case 0x90:
                            status |= LM55P2StatusFlags.Backlight;
                            break;
                    }
                }

                return status;
            }

            private void SendNoOp()
            {
                // Any request that gets a reply keeps the link busy. Brightness is used here, but
                // it throws while the panel is not on, which the keep-alive loop then reports.
                GetParameterPercent(LM55Constants.BrightnessParameter);
            }

            private bool IsScanInverted()
            {
                // A raw value of 2 means inverted, matching what the setter writes for
                // ReverseScan.On. The maximum-value check is skipped so the read works even when
                // the parameter reports no maximum.
                return GetParameter(LM55Constants.ScanInversionParameter, true).CurrentValue == 2;
            }

            private byte[] SendMessage(byte[] message)
            {
                ThrowIfDisposed();

                // The exchange runs under the lock that the keep-alive and sensor loops hold around
                // theirs, so a caller's request never comes between the poll's.
                lock (_syncRoot)
                {
                    _lastCommandSent = DateTime.Now;
                    return LM55P2Message.ReadRemainder(MessagingProtocol.SendMessage(message, MessageRetryCount, true), MessagingProtocol.Connection);
                }
            }

            private void StartThreads()
            {
                _keepAliveRunning = true;

                // The keep-alive loop runs only on network connections; serial links get only the
                // sensor poll.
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
                    try
                    {
                        lock (_syncRoot)
                        {
                            var now = DateTime.Now;
                            // A keep-alive is sent only after 15 seconds without traffic. Since
                            // the loop wakes every 10 seconds, the gap before a no-op can reach
                            // about 25 seconds.
                            if (now - _lastCommandSent >= TimeSpan.FromSeconds(15))
                            {
                                SendNoOp();
                                _lastCommandSent = now;
                            }
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        break;
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(string.Format("An exception occurred during the keep-alive loop for a Mitsubishi display: {0}", e));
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
                        {
                            UpdateSensors();
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        break;
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(string.Format("An exception occurred during the query sensors loop for a Mitsubishi display: {0}", e));
                        CommunicationException(e);
                    }

                    Thread.Sleep(QuerySensorsSleepTime);
                }
            }

            /// <summary>
            /// Updates the sensor values with the latest values.
            /// </summary>
            public void UpdateSensors()
            {
                var powerState = GetPowerState();
                // The change event fires only on a real change or on the first poll, so listeners
                // are not flooded every five seconds.
                if (_lastPowerState == null || _lastPowerState != powerState)
                {
                    _lastPowerState = powerState;
                    OnNamedPropertyChanged("PowerState");
                }

                // This reads the property rather than the local value, so during a transition set
                // by SetPowerState it reports StartingUp or ShuttingDown until the poll below
                // overwrites it; temperatures are only queried when the cached state is exactly
                // On.
                if (PowerState == PowerState.On)
                {
                    // The maximum-value check is skipped here because this parameter is read for
                    // its packed raw value, not scaled as a percentage.
                    var reply = GetParameter(LM55Constants.TemperatureValueParameter, true);
                    // The two temperatures arrive packed in one parameter value: the low byte is
                    // sensor 1 and the next byte is sensor 2. For example, a CurrentValue of
                    // 0x2A1E gives 30 for sensor 1 and 42 for sensor 2.
                    _temperatureSensors[0].UpdateValue(reply.CurrentValue & 0xFF);
                    _temperatureSensors[1].UpdateValue((reply.CurrentValue >> 8) & 0xFF);
                }
                else
                {
                    // With the display not on, the sensors are updated with no value rather than
                    // keeping stale readings.
                    _temperatureSensors[0].UpdateValue();
                    _temperatureSensors[1].UpdateValue();
                }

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

            /// <summary>
            /// Disposes of the underlying resources used by this object.
            /// </summary>
            /// <param name="isDisposing">True if the object is being disposed, false if it is being finalized.</param>
            protected override void Dispose(bool isDisposing)
            {
                if (IsDisposed)
                    return;

                if (isDisposing)
                {
                    // The flag is cleared before the aborts so that any loop not yet aborted also
                    // exits at its next check.
                    _keepAliveRunning = false;
                    if (_keepAliveThread != null) _keepAliveThread.Abort();
                    if (_querySensorsThread != null) _querySensorsThread.Abort();

                    // The messaging protocol is disposed under the lock, so it is not torn down in
                    // the middle of a keep-alive or sensor exchange that holds the same lock.
                    lock (_syncRoot)
                    {
                        MessagingProtocol.Dispose();
                    }
                }

                base.Dispose(isDisposing);
            }

            private void ThrowIfDisplayIsOff()
            {
                if (PowerState != PowerState.On)
                    throw new ProtocolResponseException("Cannot perform this action while the display is turned off");
            }
        }
    }
}
