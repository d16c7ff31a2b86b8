// Stand-in for the displays themselves (Samsung MDC, LG, ...), which cannot be had here. It
// listens on a local TCP port, answers each protocol's frames for the display ids it was given
// from their kept state, can drop the link (closing it and refusing new ones, as a display that
// was switched off hard) and wakes again on a Wake-on-LAN magic packet for its MAC address that
// reaches its local UDP port.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace DisplayStandIn
{
    public sealed class StandInDisplay : IDisposable
    {
        /// <summary>
        /// The protocols answered, tried in turn on the first byte of a frame.
        /// </summary>
        public static readonly List<IProtocolFrames> Protocols = new List<IProtocolFrames>
        {
            new SamsungMdcFrames(),
            new LGFrames(),
            new MitsubishiFrames(),
        };

        private readonly object _syncRoot = new object();
        private readonly Dictionary<int, DisplayState> _displays;
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private readonly UdpClient _wakeOnLan;
        private TcpListener _listener;

        /// <param name="port">The TCP port to listen on, 0 for any free one.</param>
        /// <param name="displayIds">The ids of the displays answering on it.</param>
        /// <param name="wakeOnLanPort">The UDP port magic packets are taken on, 0 for any free one.</param>
        /// <param name="macAddress">The address a magic packet must carry to wake the displays.</param>
        public StandInDisplay(int port, IEnumerable<int> displayIds, int wakeOnLanPort = 0, PhysicalAddress macAddress = null)
        {
            Port = port;
            MacAddress = macAddress ?? PhysicalAddress.Parse("02-00-00-00-00-01");
            _displays = displayIds.ToDictionary(id => id, id => new DisplayState());
            _wakeOnLan = new UdpClient(new IPEndPoint(IPAddress.Loopback, wakeOnLanPort));
            WakeOnLanPort = ((IPEndPoint) _wakeOnLan.Client.LocalEndPoint).Port;
            new Thread(WakeOnLanLoop) {IsBackground = true}.Start();
        }

        public int Port { get; private set; }

        public int WakeOnLanPort { get; }

        public PhysicalAddress MacAddress { get; }

        public bool IsListening => _listener != null;

        /// <summary>
        /// The state of the display with this id, null when there is none.
        /// </summary>
        public DisplayState this[int displayId]
        {
            get { return _displays.TryGetValue(displayId, out var state) ? state : null; }
        }

        /// <summary>
        /// Starts taking connections on 127.0.0.1.
        /// </summary>
        public void Start()
        {
            lock (_syncRoot)
            {
                if (_listener != null)
                    return;

                var listener = new TcpListener(IPAddress.Loopback, Port);
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Start();
                Port = ((IPEndPoint) listener.LocalEndpoint).Port;
                _listener = listener;
                new Thread(() => AcceptLoop(listener)) {IsBackground = true}.Start();
            }
        }

        /// <summary>
        /// Closes every link and takes no new ones until <see cref="Start"/> or a magic packet.
        /// </summary>
        public void Drop()
        {
            lock (_syncRoot)
            {
                _listener?.Stop();
                _listener = null;
                foreach (var client in _clients)
                    client.Close();
                _clients.Clear();
            }
        }

        public void Dispose()
        {
            Drop();
            _wakeOnLan.Close();
        }

        private void AcceptLoop(TcpListener listener)
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    lock (_syncRoot)
                        _clients.Add(client);
                    new Thread(() => Serve(client)) {IsBackground = true}.Start();
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                // The listener was stopped.
            }
        }

        private void Serve(TcpClient client)
        {
            var buffer = new byte[4096];
            var count = 0;
            try
            {
                var stream = client.GetStream();
                while (true)
                {
                    var read = stream.Read(buffer, count, buffer.Length - count);
                    if (read == 0)
                        return;

                    count += read;
                    while (count > 0)
                    {
                        var protocol = Protocols.FirstOrDefault(p => p.Recognises(buffer[0]));
                        var length = protocol == null ? 1 : protocol.FrameLength(buffer, count);
                        if (length == 0)
                            break;

                        if (protocol != null)
                        {
                            byte[] reply;
                            lock (_syncRoot)
                                reply = protocol.Answer(buffer.Take(length).ToArray(), this);
                            if (reply != null)
                                stream.Write(reply, 0, reply.Length);
                        }

                        count -= length;
                        Array.Copy(buffer, length, buffer, 0, count);
                    }

                    // A frame that fills the buffer without ending is dropped.
                    if (count == buffer.Length)
                        count = 0;
                }
            }
            catch (Exception ex) when (ex is System.IO.IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                // The link was closed.
            }
            finally
            {
                lock (_syncRoot)
                    _clients.Remove(client);
                client.Close();
            }
        }

        /// <summary>
        /// A magic packet (6 x 0xFF, then the MAC address 16 times) for this display powers it on
        /// and opens its port again.
        /// </summary>
        private void WakeOnLanLoop()
        {
            var address = MacAddress.GetAddressBytes();
            var magicPacket = Enumerable.Repeat((byte) 0xFF, 6).Concat(Enumerable.Repeat(address, 16).SelectMany(b => b));
            try
            {
                while (true)
                {
                    IPEndPoint sender = null;
                    var packet = _wakeOnLan.Receive(ref sender);
                    if (!packet.SequenceEqual(magicPacket))
                        continue;

                    lock (_syncRoot)
                    {
                        foreach (var display in _displays.Values)
                            display.IsPowerOn = true;
                    }

                    Start();
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                // Disposed.
            }
        }
    }
}
