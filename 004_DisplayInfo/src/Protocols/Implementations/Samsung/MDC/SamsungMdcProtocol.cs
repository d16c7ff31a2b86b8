/*
 * Connects to Samsung displays over TCP/IP or serial with the MDC binary protocol and exposes
 * model, serial number, power, input, picture and audio settings.
 * SamsungMdcProtocol.ConnectToDisplay and its async twin open a raw connection through the
 * connection manager, record each TCP display's MAC in the shared MacAddressCache, and fall back
 * to an unconnected MAC-bound connection when a known display does not answer. The resulting
 * SamsungMdcDisplay turns each property get or set into one framed request: BuildMessage builds
 * it, SendMessage sends it under _syncRoot, and ParseResponse and ProcessResponse check the reply.
 * A background thread polls power state and temperature once a second until disposal. Powering on
 * over TCP/IP runs as a background wake-on-LAN task that reconnects the same messaging connection.
 */
namespace DisplayInfo.Protocols.Implementations.Samsung.MDC
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using DisplayInfo.Protocols.Connections;
    using DisplayInfo.Protocols.Messaging;
    using DisplayInfo.Utilities;

    /// <summary>
    /// Declares two connectivity options, TCP/IP and serial, each with a default "Display Id"
    /// parameter of 1 and an expected int argument of that name. The serial defaults are 9600 baud,
    /// no parity, 8 data bits, one stop bit and no handshake, and the port falls back to COM1 when
    /// no default port name exists.
    /// </summary>
    public sealed class SamsungMdcProtocol : BaseDisplayProtocol
    {
        public SamsungMdcProtocol(IConnectionManager connectionManager, MacAddressCache macAddressCache)
            : base(
                "Samsung MDC",
                new DisplayConnectivityInfo(
                    ConnectionInfoType.TcpIp,
                    new TcpDisplayConnectionInfo(
                        System.Net.IPAddress.Parse("192.168.0.10"),
                        1515,
                        new Dictionary<string, string>
                        {
                            {"Display Id", "1"}
                        }),
                    true,
                    new ExpectedConnectionArgument("Display Id", typeof(int))),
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
                            {"Display Id", "1"}
                        }),
                    true,
                    new ExpectedConnectionArgument("Display Id", typeof(int))))
        {
            // Both dependencies are required, and a null one throws before either field is
            // assigned.
            if (connectionManager == null)
            {
                throw new ArgumentNullException(nameof(connectionManager));
            }

            if (macAddressCache == null)
            {
                throw new ArgumentNullException(nameof(macAddressCache));
            }

            _connectionManager = connectionManager;
            _macAddressCache = macAddressCache;
        }

        /// <summary>
        /// Validates the info and opens the raw connection, with the MAC fallback for TCP/IP only.
        /// It caches the MAC and wraps the connection in a SamsungMdcDisplay that owns it from then
        /// on. Any failure releases or disposes whatever was created and rethrows the original
        /// exception.
        /// </summary>
        public override IDisplay ConnectToDisplay(DisplayConnectionInfo connectionInfo)
        {
            ThrowIfInvalidConnectionInfo(connectionInfo);

            IConnection rawConnection = null;
            SamsungMdcDisplay display = null;
            try
            {
                // A missing "Display Id" gives 0; the display constructor later rejects anything
                // outside 0 to 255.
                var displayId = connectionInfo.GetParameterOrDefault("Display Id", 0);

                // Try to connect to the display's TCP/IP port if using TCP/IP. If the connection fails, fall back to
                // a connection using the cached MAC address. Save the MAC address of the display whenever we connect.
                var tcpConnectionInfo = connectionInfo as TcpDisplayConnectionInfo;
                if (tcpConnectionInfo != null)
                {
                    rawConnection = connectionInfo.CreateConnection(_connectionManager);
                    try
                    {
                        // Only a failure here can trigger the fallback; failures in
                        // CreateConnection above go straight to the outer catch.
                        rawConnection.Connect();
                    }
                    catch
                    {
                        PhysicalAddress cachedPhysicalAddress;
                        // The cache is keyed by the display's IP address, so the fallback works
                        // only if an earlier connect to the same address stored a MAC.
                        if (!_macAddressCache.TryGetPhysicalAddress(tcpConnectionInfo.Address, out cachedPhysicalAddress))
                        {
                            // A bare throw keeps the original connect exception and stack, and the
                            // outer catch then releases the failed connection.
                            throw;
                        }

                        // This connection is returned unconnected. Later power-on sends a
                        // wake-on-LAN packet to the given MAC and then connects. The failed one is
                        // released first, else the manager hands it back without the MAC.
                        _connectionManager.Release(rawConnection);
                        // rawConnection now refers to the new connection, so if anything below
                        // throws, the outer catch releases this one rather than the one already
                        // released.
                        rawConnection = tcpConnectionInfo.CreateConnection(_connectionManager, cachedPhysicalAddress);
                    }
                }
                else
                {
                    // Serial connections have no fallback, and a failed Connect propagates to the
                    // outer catch, which releases the connection.
                    rawConnection = connectionInfo.CreateConnection(_connectionManager);
                    rawConnection.Connect();
                }

                var tcpRawConnection = rawConnection as ITcpConnection;
                // The cache is refreshed on every TCP/IP connect, but only when the connection
                // also implements ITcpConnection, so a later fallback for the same address has a
                // MAC to use.
                if (tcpConnectionInfo != null && tcpRawConnection != null)
                {
                    _macAddressCache.AddPhysicalAddress(tcpConnectionInfo.Address, tcpRawConnection.PhysicalAddress);
                }

                // Constructing the display starts its polling thread. From here on, cleanup goes
                // through display.Dispose instead of releasing rawConnection directly.
                display = new SamsungMdcDisplay(rawConnection, _connectionManager, displayId);
                // Reading Model requires the display to be on; a display reached only through the
                // MAC fallback is off.
                Trace.WriteLine($"Connected to display {(display.PowerState == PowerState.On ? display.Model : displayId.ToString())}");
                return display;
            }
            catch
            {
                // Exactly one cleanup path runs. Without a display, the raw connection (if one was
                // created) is released; with a display, Dispose handles the connection through the
                // base class. This keeps the same connection from being released twice.
                if (display == null)
                {
                    if (rawConnection != null)
                    {
                        _connectionManager.Release(rawConnection);
                    }
                }
                else
                {
                    display.Dispose();
                }

                // The caller always sees the original exception, never one from cleanup.
                throw;
            }
        }

        /// <summary>
        /// Follows the same steps and cleanup as ConnectToDisplay, but awaits ConnectAsync. The
        /// catch also covers exceptions raised after an await, and the rethrown exception surfaces
        /// through the returned task.
        /// </summary>
        public override async Task<IDisplay> ConnectToDisplayAsync(DisplayConnectionInfo connectionInfo)
        {
            ThrowIfInvalidConnectionInfo(connectionInfo);

            IConnection rawConnection = null;
            SamsungMdcDisplay display = null;
            try
            {
                var displayId = connectionInfo.GetParameterOrDefault("Display Id", 0);

                // Try to connect to the display's TCP/IP port if using TCP/IP. If the connection fails, fall back to
                // a connection using the cached MAC address. Save the MAC address of the display whenever we connect.
                var tcpConnectionInfo = connectionInfo as TcpDisplayConnectionInfo;
                if (tcpConnectionInfo != null)
                {
                    rawConnection = connectionInfo.CreateConnection(_connectionManager);
                    try
                    {
                        await rawConnection.ConnectAsync();
                    }
                    catch
                    {
                        PhysicalAddress cachedPhysicalAddress;
                        if (!_macAddressCache.TryGetPhysicalAddress(tcpConnectionInfo.Address, out cachedPhysicalAddress))
                        {
                            throw;
                        }

                        // Uses the same release-then-recreate order as the synchronous path, and
                        // for the same reason.
                        _connectionManager.Release(rawConnection);
                        rawConnection = tcpConnectionInfo.CreateConnection(_connectionManager, cachedPhysicalAddress);
                    }
                }
                else
                {
                    rawConnection = connectionInfo.CreateConnection(_connectionManager);
                    await rawConnection.ConnectAsync();
                }

                var tcpRawConnection = rawConnection as ITcpConnection;
                if (tcpConnectionInfo != null && tcpRawConnection != null)
                {
                    _macAddressCache.AddPhysicalAddress(tcpConnectionInfo.Address, tcpRawConnection.PhysicalAddress);
                }

                display = new SamsungMdcDisplay(rawConnection, _connectionManager, displayId);
                // Costs one PowerState round trip, plus a Model round trip when the display is on.
                Trace.WriteLine($"Connected to display {(display.PowerState == PowerState.On ? display.Model : displayId.ToString())}");
                return display;
            }
            catch
            {
                if (display == null)
                {
                    if (rawConnection != null)
                    {
                        _connectionManager.Release(rawConnection);
                    }
                }
                else
                {
                    display.Dispose();
                }

                throw;
            }
        }

        /// <summary>
        /// Takes the helper's list and overwrites each entry's "Display Id" with consecutive
        /// numbers. For example, a base id of 3 and a count of 4 give ids 3, 4, 5 and 6. A base
        /// without the parameter starts at 0. Ids above 255 are written here but rejected later
        /// when a display is constructed.
        /// </summary>
        public override IList<DisplayConnectionInfo> AutoGenerateConnectionInfo(
            DisplayConnectionInfo baseConnectionInfo,
            int displayCount)
        {
            var resultList = AutoGenerateIncrementedConnectionInfo(baseConnectionInfo, displayCount);

            var baseDisplayId = baseConnectionInfo.GetParameterOrDefault("Display Id", 0);
            // Indexes resultList up to displayCount - 1, so it relies on the helper returning at
            // least displayCount entries.
            for (var i = 0; i < displayCount; ++i)
            {
                var displayId = baseDisplayId + i;
                resultList[i].SetParameter("Display Id", displayId.ToString());
            }

            return resultList;
        }

        /// <summary>
        /// Shared by every display this protocol creates; connections are created from it and
        /// released back to it.
        /// </summary>
        private readonly IConnectionManager _connectionManager;

        /// <summary>
        /// Shared across all connect calls and keyed by IP address, so one display's MAC survives
        /// between connections.
        /// </summary>
        private readonly MacAddressCache _macAddressCache;

        /// <summary>
        /// Each public member checks disposal, usually checks that the display is on, and then
        /// performs one request/response round trip through ProcessMessage. Setters raise
        /// property-change notifications only after the display acknowledges.
        /// </summary>
        private sealed class SamsungMdcDisplay
            : BaseDisplay,
              IDisplayHasManufacturer,
              IDisplayHasModel,
              IDisplayHasSerialNumber,
              IDisplayHasPowerState,
              IDisplayHasSignalSource,
              IDisplayHasBrightness,
              IDisplayHasContrast,
              IDisplayHasVolume,
              IDisplayHasVolumeMute
        {
            /// <summary>
            /// The display id travels in a single frame byte, so valid ids are 0 through 255.
            /// </summary>
            private const int MaxDisplayId = 255;

            private const byte HeaderStart = 0xAA;

            /// <summary>
            /// The header holds the start byte, command, display id and data length, in that order.
            /// </summary>
            private const int HeaderLength = 4;

            /// <summary>
            /// The footer is a single checksum byte.
            /// </summary>
            private const int FooterLength = 1;

            /// <summary>
            /// Every reply must carry this command byte; the command being answered is echoed
            /// inside the body.
            /// </summary>
            private const int AckResponseCommand = 0xFF;

            /// <summary>
            /// These are the 'A' or 'N' byte and the echoed command byte, which are stripped before
            /// the payload is returned.
            /// </summary>
            private const int AckOrNakDataBodyLength = 2;

            /// <summary>
            /// The serial number reply is cut to its first 15 bytes before zero bytes are removed.
            /// </summary>
            private const int MaxSerialNumberLength = 15;

            private const int CommandSerialNumber = 0x0B;

            private const int CommandStatusGet = 0x0D;

            private const int CommandDisplaySpeciesQuery = 0x10;

            private const int CommandPowerState = 0x11;

            private const int CommandVolume = 0x12;

            private const int CommandAudioMute = 0x13;

            private const int CommandInputSource = 0x14;

            private const int CommandContrast = 0x24;

            private const int CommandBrightness = 0x25;

            private const int CommandProductNameGet = 0x8A;

            /// <summary>
            /// Maps display names to the codes sent with the input source command. The getter does
            /// a reverse lookup by value, so each code must stay unique. Keys added here also
            /// appear in AvailableSignalSources.
            /// </summary>
            private static readonly Dictionary<string, int> DisplaySignalSources = new Dictionary<string, int>
            {
                {"AV 1", 0x0C},
                {"AV 2", 0x0D},
                {"HDMI 1", 0x21},
                {"HDMI 2", 0x23},
                {"HDMI 3", 0x31},
                {"HDMI 4", 0x33},
                {"HDMI 1 PC", 0x22},
                {"HDMI 2 PC", 0x24},
                {"HDMI 3 PC", 0x32},
                {"HDMI 4 PC", 0x34},
                {"DisplayPort 1", 0x25},
                {"DisplayPort 2", 0x26},
                {"DisplayPort 3", 0x27},
                {"DTV", 0x40},
                {"S-Video", 0x04},
                {"Component", 0x08},
                {"SCART 1", 0x0E},
                {"DVI", 0x18},
                {"DVI VIDEO", 0x1F},
                {"PC", 0x14},
                {"BNC", 0x1E},
            };

            /// <summary>
            /// Serializes each request/response pair between callers and the polling thread. It
            /// also guards the check-and-set of _sendingWakeOnLan and makes Dispose wait for any
            /// exchange in flight.
            /// </summary>
            private readonly object _syncRoot;

            /// <summary>
            /// Serial connections power on with the direct power command rather than wake-on-LAN.
            /// </summary>
            private readonly bool _usingSerial;

            /// <summary>
            /// Captured once at construction from a TCP connection and stays null for serial. The
            /// TCP power-on path requires it.
            /// </summary>
            private readonly PhysicalAddress _displayMacAddress;

            private readonly int _displayId;

            private readonly BinaryMessagingProtocol _messagingProtocol;

            private readonly List<SamsungMdcTemperatureSensor> _temperatureSensors;

            /// <summary>
            /// Started by StartThreads and stopped in Dispose.
            /// </summary>
            private Thread _querySensorsThread;

            /// <summary>
            /// The polling loop condition; Dispose clears it.
            /// </summary>
            private bool _keepAliveRunning;

            /// <summary>
            /// Set while a wake-on-LAN task runs. During that time the PowerState getter reports
            /// StartingUp and the setter rejects changes.
            /// </summary>
            private bool _sendingWakeOnLan;

            /// <summary>
            /// Stays null until the first poll, so the first reading raises no change notification.
            /// </summary>
            private PowerState? _prevPowerState;

            /// <summary>
            /// Validates the arguments and fills every field before StartThreads runs, because the
            /// polling thread reads them immediately. For example, a displayId of 256 or -1 throws
            /// ArgumentOutOfRangeException. keepOpen is passed through to BinaryMessagingProtocol.
            /// </summary>
            public SamsungMdcDisplay(
                IConnection connection,
                IConnectionManager connectionManager,
                int displayId,
                bool keepOpen = false)
                : base(connection)
            {
                if (connection == null)
                {
                    throw new ArgumentNullException(nameof(connection));
                }

                if (connectionManager == null)
                {
                    throw new ArgumentNullException(nameof(connectionManager));
                }

                if (displayId > MaxDisplayId || displayId < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(displayId));
                }

                _syncRoot = new object();
                // RawConnection comes from the base class, built from the connection argument.
                _usingSerial = RawConnection is ISerialPortConnection;
                var tcpIpConnection = RawConnection as ITcpConnection;
                if (tcpIpConnection != null)
                {
                    _displayMacAddress = tcpIpConnection.PhysicalAddress;
                }

                _displayId = displayId;
                _messagingProtocol = new BinaryMessagingProtocol(RawConnection, connectionManager, null, keepOpen);

                // Holds a single sensor; the status poll always writes to index 0.
                _temperatureSensors = new List<SamsungMdcTemperatureSensor>
                {
                    new SamsungMdcTemperatureSensor("Temperature Sensor 1"),
                };

                // Must stay the last step so the thread never sees unassigned fields.
                StartThreads();
            }

            public override DisplayType DisplayType
            {
                get
                {
                    ThrowIfDisposed();
                    ThrowIfDisplayIsOff();

                    // Sends the species query with an empty body. Execute supplies three byte
                    // values, and only the first is decoded.
                    return ProcessMessage(CommandDisplaySpeciesQuery, new byte[0])
                        .Execute<DisplayType, byte>((species, model, tv) => SamsungHelpers.DecodeDisplaySpecies(species));
                }
            }

            public override IReadOnlyList<ISensor> Sensors
            {
                get
                {
                    ThrowIfDisposed();

                    // Returns a new list on each call, while TemperatureSensors returns the live
                    // list itself.
                    return _temperatureSensors.Cast<ISensor>().ToList();
                }
            }

            public override IReadOnlyList<ITemperatureSensor> TemperatureSensors
            {
                get
                {
                    ThrowIfDisposed();

                    return _temperatureSensors;
                }
            }

            public override IReadOnlyList<IFanSensor> Fans
            {
                get
                {
                    ThrowIfDisposed();

                    // The display exposes no fans, so this is an empty array.
                    return new IFanSensor[0];
                }
            }

            public string Manufacturer
            {
                get
                {
                    ThrowIfDisposed();

                    // A constant, so it needs no round trip and works while the display is off.
                    return "Samsung";
                }
            }

            public string Model
            {
                get
                {
                    ThrowIfDisposed();
                    ThrowIfDisplayIsOff();

                    var nameBytes = ProcessMessage(CommandProductNameGet, new byte[0]);

                    // Decodes the whole payload as ASCII; unlike SerialNumber, it does not strip
                    // zero bytes.
                    return Encoding.ASCII.GetString(nameBytes);
                }
            }

            public string SerialNumber
            {
                get
                {
                    ThrowIfDisposed();
                    ThrowIfDisplayIsOff();

                    // Keeps the first 15 bytes and then drops every zero byte in them, not only
                    // trailing ones. For example, an 18-byte reply with zero padding yields at
                    // most 15 characters.
                    var serialNumberBytes =
                        ProcessMessage(CommandSerialNumber, new byte[0])
                            .Take(MaxSerialNumberLength)
                            .Where(b => b != 0)
                            .ToArray();

                    return Encoding.ASCII.GetString(serialNumberBytes);
                }
            }

            public PowerState PowerState
            {
                // Never throws for an unreachable display. A closed connection reports StartingUp
                // while a wake is pending and Off otherwise, and any failure of the power query
                // also reads as Off. ThrowIfDisplayIsOff and the polling loop both call this
                // getter, so each guarded member pays an extra round trip.
                get
                {
                    ThrowIfDisposed();

                    if (!_messagingProtocol.Connection.IsConnected)
                    {
                        return _sendingWakeOnLan ? PowerState.StartingUp : PowerState.Off;
                    }

                    try
                    {
                        return ProcessMessage(CommandPowerState, new byte[0])
                            .Execute(SamsungHelpers.ToPowerState);
                    }
                    catch
                    {
                        return PowerState.Off;
                    }
                }

                // Rejects transitional states, Standby, and any change while a wake is pending. It
                // then reads the current state (a failed read counts as Off) and sends nothing
                // when the state already matches.
                set
                {
                    ThrowIfDisposed();

                    if (value == PowerState.ShuttingDown || value == PowerState.StartingUp)
                    {
                        throw new ArgumentException(
                            "Cannot set the current power state to a transitioning state",
                            nameof(value));
                    }

                    if (value == PowerState.Standby)
                    {
                        throw new ArgumentException(
                            "Samsung displays cannot be set to standby via the control interface",
                            nameof(value));
                    }

                    if (_sendingWakeOnLan)
                    {
                        throw new ArgumentException(
                            "Cannot change display power state while it is being turned on",
                            nameof(value));
                    }

                    PowerState state;
                    try
                    {
                        state =
                            ProcessMessage(CommandPowerState, new byte[0])
                                .Execute(SamsungHelpers.ToPowerState);
                        // The change notification fires after the read whether or not the state
                        // will change, and the catch fires it too.
                        OnNamedPropertyChanged("PowerState");
                    }
                    catch
                    {
                        state = PowerState.Off;
                        OnNamedPropertyChanged("PowerState");
                    }

                    if (state != value)
                    {
                        var tcpRawConnection = RawConnection as ITcpConnection;
                        // Power-off requests, and any request over serial, send the encoded state
                        // directly; the decoded echo is discarded.
                        if (value == PowerState.Off || _usingSerial)
                        {
                            // Power-off requests and serial connections send the command directly.
                            ProcessMessage(
                                    CommandPowerState,
                                    new[] {SamsungHelpers.FromPowerState(value)})
                                .Execute(SamsungHelpers.ToPowerState);
                            return;
                        }

                        // The TCP/IP wake path needs both a TCP connection and the MAC captured at
                        // construction.
                        if (tcpRawConnection != null && _displayMacAddress != null)
                        {
                            // Powering on over TCP/IP is done with WOL packets. A background task wakes the display
                            // and waits for it to accept a connection again.

                            lock (_syncRoot)
                            {
                                // The second check under the lock means two concurrent setters
                                // start only one wake task.
                                if (_sendingWakeOnLan)
                                {
                                    return;
                                }

                                _sendingWakeOnLan = true;
                            }

                            // Listeners reading PowerState now get StartingUp because the
                            // connection is still closed.
                            OnNamedPropertyChanged("PowerState");

                            // Fire-and-forget, so the setter returns before the display is on, and
                            // callers learn the outcome only through PowerState notifications.
                            Task.Run(
                                async () =>
                                {
                                    try
                                    {
                                        // Sends one packet, then tries five reconnects one second
                                        // apart. For example, if the display accepts on the third
                                        // try, the task ends after about three seconds; if it
                                        // never accepts, the task gives up after about five.
                                        NetworkUtilities.SendWakeOnLan(_displayMacAddress);

                                        for (var i = 0; i < 5; ++i)
                                        {
                                            // Check to see if the display woke up.
                                            await Task.Delay(1000);

                                            try
                                            {
                                                // Reconnects the messaging protocol's own
                                                // connection, which is the same object the display
                                                // was built with, so later requests use it without
                                                // rebuilding anything.
                                                await _messagingProtocol.Connection.ConnectAsync();
                                                return;
                                            }
                                            catch
                                            {
                                                // It didn't wake up yet, try again.
                                            }
                                        }

                                        // Reported through CommunicationException rather than
                                        // thrown, since nothing awaits this task.
                                        CommunicationException(
                                            new ProtocolException(
                                                "Failed to reconnect to the display after it had been powered" +
                                                " on. Check that the display has been given a static IP" +
                                                " address and that all cables are still connected."));
                                    }
                                    finally
                                    {
                                        // Runs on success, on failure, and if SendWakeOnLan itself
                                        // throws, so the display never stays stuck in StartingUp.
                                        _sendingWakeOnLan = false;
                                        OnNamedPropertyChanged("PowerState");
                                    }
                                });
                            return;
                        }

                        // Reached for a TCP connection without a stored MAC, or for a connection
                        // that is neither serial nor TCP.
                        throw new ProtocolException("Cannot determine how to turn on display");
                    }
                }
            }

            public IReadOnlyList<PowerState> ValidPowerStates
            {
                get
                {
                    ThrowIfDisposed();

                    // Only On and Off can be set, matching the setter's rejection of Standby and
                    // the transitional states.
                    return new List<PowerState> {PowerState.On, PowerState.Off};
                }
            }

            public string SignalSource
            {
                get
                {
                    ThrowIfDisposed();
                    ThrowIfDisplayIsOff();

                    // Reads the raw code and maps it back to a name through the table. An unknown
                    // code throws instead of returning the number.
                    var currentSource = ProcessMessage(CommandInputSource, new byte[0])
                        .Execute(inputSource => (int) inputSource);

                    foreach (var kvp in DisplaySignalSources)
                    {
                        if (kvp.Value == currentSource)
                        {
                            return kvp.Key;
                        }
                    }

                    throw new ProtocolResponseException("Unknown current signal source", false);
                }

                set
                {
                    ThrowIfDisposed();
                    ThrowIfDisplayIsOff();

                    // Null and empty both throw ArgumentNullException. Names match the table
                    // exactly using the dictionary's default case-sensitive comparer, so "hdmi 1"
                    // is rejected.
                    if (String.IsNullOrEmpty(value))
                    {
                        throw new ArgumentNullException(nameof(value));
                    }

                    int signalSourceId;
                    if (DisplaySignalSources.TryGetValue(value, out signalSourceId))
                    {
                        ProcessMessage(
                                CommandInputSource,
                                new[] {(byte) signalSourceId})
                            .Execute(inputSource => (int) inputSource);

                        // Raised only after the display acknowledges the command; a NAK throws
                        // before this line.
                        OnPropertyChanged("SignalSource");
                    }
                    else
                    {
                        throw new ArgumentException("Unknown signal source", nameof(value));
                    }
                }
            }

            public IReadOnlyList<string> AvailableSignalSources
            {
                get
                {
                    ThrowIfDisposed();

                    return DisplaySignalSources.Keys.ToList();
                }
            }

            public float Brightness
            {
                get
                {
                    ThrowIfDisposed();
                    ThrowIfDisplayIsOff();

                    // The helpers convert between the display's byte value and a 0 to 1 float.
                    return
                        ProcessMessage(CommandBrightness, new byte[0])
                            .Execute(brightness => SamsungHelpers.ToLinearBrightness(brightness));
                }

                set
                {
                    ThrowIfDisposed();
                    ThrowIfDisplayIsOff();

                    // Values outside 0 to 1 throw before anything is sent. In-range values are
                    // converted to a byte, and the decoded echo is discarded.
                    if (value > 1.0f || value < 0.0f)
                    {
                        throw new ArgumentOutOfRangeException(nameof(value));
                    }

                    ProcessMessage(
                            CommandBrightness,
                            new[] {(byte) SamsungHelpers.FromLinearBrightness(value)})
                        .Execute(brightness => SamsungHelpers.ToLinearBrightness(brightness));

                    OnPropertyChanged("Brightness");
                }
            }

            public float Contrast
            {
                get
                {
                    ThrowIfDisposed();
                    ThrowIfDisplayIsOff();

                    // Converted to a 0 to 1 float the same way as Brightness, with its own helper.
                    return
                        ProcessMessage(CommandContrast, new byte[0])
                            .Execute(contrast => SamsungHelpers.ToLinearContrast(contrast));
                }

                set
                {
                    ThrowIfDisposed();
                    ThrowIfDisplayIsOff();

                    // Uses the same 0 to 1 bounds and convert-then-send order as Brightness.
                    if (value > 1.0f || value < 0.0f)
                    {
                        throw new ArgumentOutOfRangeException(nameof(value));
                    }

                    ProcessMessage(
                            CommandContrast,
                            new[] {(byte) SamsungHelpers.FromLinearContrast(value)})
                        .Execute(contrast => SamsungHelpers.ToLinearContrast(contrast));

                    OnPropertyChanged("Contrast");
                }
            }

            public float Volume
            {
                get
                {
                    ThrowIfDisposed();
                    ThrowIfDisplayIsOff();

                    // Converted to a 0 to 1 float with the volume helper.
                    return
                        ProcessMessage(CommandVolume, new byte[0])
                            .Execute(volume => SamsungHelpers.ToLinearVolume(volume));
                }

                set
                {
                    ThrowIfDisposed();
                    ThrowIfDisplayIsOff();

                    // Uses the same 0 to 1 bounds and convert-then-send order as Brightness.
                    if (value > 1.0f || value < 0.0f)
                    {
                        throw new ArgumentOutOfRangeException(nameof(value));
                    }

                    ProcessMessage(
                            CommandVolume,
                            new[] {(byte) SamsungHelpers.FromLinearVolume(value)})
                        .Execute(volume => SamsungHelpers.ToLinearVolume(volume));

                    OnPropertyChanged("Volume");
                }
            }

            public bool IsVolumeMuted
            {
                get
                {
                    ThrowIfDisposed();
                    ThrowIfDisplayIsOff();

                    // Any nonzero reply byte reads as muted.
                    return
                        ProcessMessage(CommandAudioMute, new byte[0])
                            .Execute(isMuted => isMuted != 0);
                }

                set
                {
                    ThrowIfDisposed();
                    ThrowIfDisplayIsOff();

                    // Sends 1 to mute and 0 to unmute.
                    ProcessMessage(CommandAudioMute, new[] {(byte) (value ? 1 : 0)})
                        .Execute(isMuted => isMuted != 0);

                    OnPropertyChanged("IsVolumeMuted");
                }
            }

            /// <summary>
            /// Sets the loop flag before starting the thread so the first loop check passes. The
            /// thread is created with default settings, so it is a foreground thread.
            /// </summary>
            private void StartThreads()
            {
                _keepAliveRunning = true;
                _querySensorsThread = new Thread(QuerySensorsThread);
                _querySensorsThread.Start();
            }

            /// <summary>
            /// Once a second, reads PowerState and raises a PowerState notification when the value
            /// differs from the previous poll. While the display is on, it also requests the status
            /// block. Of the six status values, only the temperature and its status flag are used,
            /// to update the single sensor.
            /// </summary>
            private void QuerySensorsThread()
            {
                while (_keepAliveRunning)
                {
                    var powerState = PowerState;
                    if (_prevPowerState != null && powerState != _prevPowerState.Value)
                    {
                        OnNamedPropertyChanged("PowerState");
                    }

                    _prevPowerState = powerState;

                    if (powerState == PowerState.On)
                    {
                        try
                        {
                            // A failed status query is only traced, so one bad reply never ends
                            // the loop.
                            ProcessMessage(CommandStatusGet, new byte[0])
                                .Execute(
                                    (lampStatus, tempStatus, brightSensor, noSync, temperature, fanStatus) =>
                                    {
                                        _temperatureSensors[0].UpdateTemperature(temperature, tempStatus != 0);
                                        return true;
                                    });
                        }
                        catch (Exception ex)
                        {
                            // Don't do anything here due to the nature of this loop
                            Trace.WriteLine(
                                $"An exception occurred during the query sensors loop for a Samsung MDC display: {ex}");
                        }
                    }

                    Thread.Sleep(TimeSpan.FromSeconds(1));
                }
            }

            /// <summary>
            /// Takes a command byte and request body, and returns the payload left after the ack
            /// bytes. For example, Model sends command 0x8A with an empty body as a 5-byte frame,
            /// and gets back the product name bytes.
            /// </summary>
            private byte[] ProcessMessage(int command, byte[] bodyBytes)
            {
                ThrowIfDisposed();

                if (bodyBytes == null)
                {
                    throw new ArgumentNullException(nameof(bodyBytes));
                }

                var message = BuildMessage(command, bodyBytes);
                var response = SendMessage(message);
                return ProcessResponse(command, response);
            }

            /// <summary>
            /// Accepts only the ack command, a body of at least 2 bytes, and an 'A' that echoes the
            /// request command. For example, a body of 'A', 0x11, 0x01 for request 0x11 returns
            /// {0x01}. A body of 'N', 0x11, r throws with r in hex. A NAK with only 2 bytes throws
            /// without a reason.
            /// </summary>
            private byte[] ProcessResponse(int requestCommand, byte[] responseBytes)
            {
                int responseCommand;
                int displayId;
                byte[] responseBodyBytes;

                ParseResponse(responseBytes, out responseCommand, out displayId, out responseBodyBytes);

                if (responseCommand != AckResponseCommand)
                {
                    throw new ProtocolResponseException(
                        $"Unexpected response command type: {responseCommand:X}, expected: {AckResponseCommand:X}",
                        false);
                }

                if (responseBodyBytes.Length < AckOrNakDataBodyLength)
                {
                    throw new ProtocolResponseException("Response body is too small", false);
                }

                // Convert.ToChar maps the byte straight to the character with that code, so 'A'
                // and 'N' compare directly.
                var ackOrNakResponse = Convert.ToChar(responseBodyBytes[0]);
                if (ackOrNakResponse == 'A')
                {
                    var respondedCommand = (int) responseBodyBytes[1];
                    if (requestCommand != respondedCommand)
                    {
                        throw new ProtocolResponseException(
                            $"Display responded to command type {respondedCommand:X} but we sent command type {requestCommand:X}",
                            false);
                    }

                    return responseBodyBytes.Skip(AckOrNakDataBodyLength).ToArray();
                }

                if (ackOrNakResponse == 'N')
                {
                    // The error reason is optional. On some Nak reasons, only the first two bytes are given.
                    if (responseBodyBytes.Length < 3)
                    {
                        throw new ProtocolResponseException(
                            "Display responded with error but did not specify a reason",
                            false);
                    }

                    throw new ProtocolResponseException($"Display responded with error {responseBodyBytes[2]:X}", false);
                }

                throw new ProtocolResponseException(
                    $"Unexpected response from NakAck message: {ackOrNakResponse}",
                    false);
            }

            /// <summary>
            /// The lock spans the whole send and receive, so a reply can never be matched to
            /// another thread's request.
            /// </summary>
            private byte[] SendMessage(byte[] messageBytes)
            {
                ThrowIfDisposed();

                if (messageBytes == null)
                {
                    throw new ArgumentNullException(nameof(messageBytes));
                }

                lock (_syncRoot)
                {
                    return _messagingProtocol.SendMessage(messageBytes, 0, false);
                }
            }

            /// <summary>
            /// Builds start byte, command, display id, data length, data and checksum. For example,
            /// command 0x11 with data {0x01} for display 1 gives AA 11 01 01 01 followed by the
            /// checksum of 11 01 01 01. Commands outside 0 to 255 throw.
            /// </summary>
            private byte[] BuildMessage(int command, byte[] data)
            {
                ThrowIfDisposed();

                if (command > byte.MaxValue || command < byte.MinValue)
                {
                    throw new ArgumentOutOfRangeException(nameof(command));
                }

                // The frame length is the data length plus 5; for an empty body it is 5 bytes.
                var messageBytes = new byte[HeaderLength + data.Length + FooterLength];
                messageBytes[0] = HeaderStart;
                messageBytes[1] = (byte) command;
                messageBytes[2] = (byte) _displayId;
                messageBytes[3] = (byte) data.Length;
                data.CopyTo(messageBytes, HeaderLength);

                // Can compute checksum only on the command + display ID (2 bytes), data length (1 byte),
                // and data bytes
                var checksummedBytes =
                    messageBytes.Skip(1).Take(HeaderLength - 1 + data.Length).ToArray();
                // The checksum is always the final byte, at index HeaderLength + data.Length.
                messageBytes[data.Length + HeaderLength] =
                    SamsungHelpers.ComputeChecksum(checksummedBytes);

                return messageBytes;
            }

            /// <summary>
            /// Checks, in order: at least 5 bytes, the start byte, a matching display id, enough
            /// bytes for the declared length, and then the checksum. The out parameters are set
            /// only on success, and bytes past the footer are ignored. For example, AA FF 01 03 41
            /// 11 01 followed by a checksum gives command 0xFF, id 1, and body 41 11 01, with the
            /// footer at index 7.
            /// </summary>
            private void ParseResponse(byte[] responseBytes, out int command, out int displayId, out byte[] bodyBytes)
            {
                ThrowIfDisposed();

                // Minimum length is 4 bytes for the header and 1 for the footer
                if (responseBytes.Length < 5)
                {
                    throw new ProtocolResponseException("Response message is too small to be valid", false);
                }

                if (responseBytes[0] != HeaderStart)
                {
                    throw new ProtocolResponseException("Invalid header value in response", false);
                }

                command = responseBytes[1];
                displayId = responseBytes[2];
                if (displayId != _displayId)
                {
                    throw new ProtocolResponseException("Response message is for a different display", false);
                }

                // The declared length is one byte, so a body is at most 255 bytes.
                var dataLength = responseBytes[3];
                if (responseBytes.Length < HeaderLength + dataLength + FooterLength)
                {
                    throw new ProtocolResponseException(
                        "Response message is too small to contain the data body",
                        false);
                }

                bodyBytes = responseBytes.Skip(HeaderLength).Take(dataLength).ToArray();
                var footerByte = responseBytes[HeaderLength + dataLength];

                // Checksum includes command + display id, data length, and body bytes.
                var checksumBytes = responseBytes.Skip(1).Take(HeaderLength - 1 + dataLength).ToArray();
                var expectedChecksum = SamsungHelpers.ComputeChecksum(checksumBytes);
                if (footerByte != expectedChecksum)
                {
                    throw new ProtocolResponseException("Response checksum is invalid", false);
                }
            }

            /// <summary>
            /// Anything other than On throws, including StartingUp during a wake. Each check costs
            /// a power query round trip.
            /// </summary>
            private void ThrowIfDisplayIsOff()
            {
                if (PowerState != PowerState.On)
                {
                    throw new ProtocolResponseException(
                        "Cannot perform this action while the display is turned off",
                        false);
                }
            }

            /// <summary>
            /// Does nothing on repeated calls. It clears the loop flag, stops the polling thread,
            /// and disposes the messaging protocol under _syncRoot so any exchange in flight
            /// finishes first. base.Dispose then handles the connection.
            /// </summary>
            protected override void Dispose(bool isDisposing)
            {
                if (IsDisposed)
                {
                    return;
                }

                if (isDisposing)
                {
                    _keepAliveRunning = false;
                    if (_querySensorsThread != null)
                    {
                        _querySensorsThread.Abort();
                    }

                    lock (_syncRoot)
                    {
                        _messagingProtocol.Dispose();
                    }

                    // Base class handles disposing the connection
                }

                base.Dispose(isDisposing);
            }
        }
    }
}
