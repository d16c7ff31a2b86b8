using System;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace DisplayInfo.Protocols.Connections
{
    /// <summary>
    /// A byte link to a display. <see cref="AquireLock"/>/<see cref="ReleaseLock"/> hold the link
    /// across processes for an exchange of several operations.
    /// </summary>
    public interface IConnection
        : IDisposable
    {
        bool IsConnected { get; }

        TimeSpan Timeout { get; set; }

        /// <summary>
        /// Returns false when the link was already open.
        /// </summary>
        bool Connect();

        bool Disconnect();

        Task<bool> ConnectAsync();

        bool HasReadableData();

        void WriteByte(byte value);

        byte ReadByte();

        void Write(byte[] data, int index, int length);

        int Read(byte[] data, int index, int length);

        void AquireLock();

        void ReleaseLock();
    }

    public interface ITcpConnection
        : IConnection
    {
        string RemoteHost { get; }

        int RemotePort { get; }

        PhysicalAddress PhysicalAddress { get; }
    }

    public interface ISerialPortConnection
        : IConnection
    {
        string PortName { get; }

        int Baud { get; }

        Parity Parity { get; }

        int DataBits { get; }

        StopBits StopBits { get; }

        Handshake Handshake { get; }
    }

    /// <summary>
    /// Creates new, unshared connections.
    /// </summary>
    public interface IConnectionFactory
    {
        IConnection CreateSerialConnection(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits, Handshake handshake);

        IConnection CreateTcpConnection(string remoteHost, int remotePort, PhysicalAddress macAddress = null);
    }

    /// <summary>
    /// Hands out one shared connection per serial port or TCP endpoint; each acquire is matched by
    /// one release.
    /// </summary>
    public interface IConnectionManager
        : IDisposable
    {
        IConnection AquireSerialPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits, Handshake handshake);

        void ReleaseSerialPort(IConnection serialPort);

        IConnection AquireTcpClient(string remoteHost, int remotePort, PhysicalAddress macAddress = null);

        void ReleaseTcpClient(string remoteHost, int remotePort);

        void Release(IConnection connection);
    }
}
