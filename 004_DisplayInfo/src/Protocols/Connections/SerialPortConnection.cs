/*
 * Exposes a System.IO.Ports serial port through the shared connection contract. The settings
 * passed in are stored for comparison and used to build the port, which stays closed until
 * Connect. Status queries, connect and all byte I/O run inside WithLock and trace every byte they
 * send or receive. The lock uses a named mutex derived from the port name.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace DisplayInfo.Protocols.Connections
{
    public class SerialPortConnection
        : BaseConnection, ISerialPortConnection
    {
        private readonly SerialPort _serialPort;

        public SerialPortConnection(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits, Handshake handshake)
        {
            this.PortName = portName;
            this.Baud = baudRate;
            this.Parity = parity;
            this.DataBits = dataBits;
            this.StopBits = stopBits;
            this.Handshake = handshake;
            // The port is created closed, with 3000 ms read and write timeouts; Handshake is set
            // separately because the constructor takes no handshake argument.
            this._serialPort = new SerialPort(portName, baudRate, parity, dataBits, stopBits)
            {
                ReadTimeout = 3000,
                WriteTimeout = 3000,
                Handshake = handshake
            };
        }

        public string PortName { get; }

        public int Baud { get; }

        public Parity Parity { get; }

        public int DataBits { get; }

        public StopBits StopBits { get; }

        public Handshake Handshake { get; }

        public override bool IsConnected
        {
            get
            {
                this.ThrowIfDisposed();
                // Reports open state under the lock, so the check does not interleave with a
                // connect in progress.
                return WithLock(() =>
                {
                    return _serialPort != null && _serialPort.IsOpen;
                });
            }
        }

        /// <summary>
        /// The getter reads only ReadTimeout, while the setter writes both, keeping them equal.
        /// Fractional milliseconds are truncated; for example, 1.5009 s becomes 1500 ms.
        /// </summary>
        public override TimeSpan Timeout
        {
            get { return TimeSpan.FromMilliseconds(_serialPort.ReadTimeout); }
            set
            {
                _serialPort.ReadTimeout = (int)value.TotalMilliseconds;
                _serialPort.WriteTimeout = (int)value.TotalMilliseconds;
            }
        }

        public override bool Connect()
        {
            this.ThrowIfDisposed();
            return WithLock(ConnectInternal);
        }

        /// <summary>
        /// Disconnect neither takes the lock nor checks disposal, and closing an already closed
        /// port is skipped, so it always returns true.
        /// </summary>
        public override bool Disconnect()
        {
            if (_serialPort.IsOpen)
            {
                _serialPort.Close();
            }
            return true;
        }

        public override Task<bool> ConnectAsync()
        {
            this.ThrowIfDisposed();
            // Opening is synchronous; the result is only wrapped in a completed task.
            return Task.FromResult(WithLock(ConnectInternal));
        }

        public override bool HasReadableData()
        {
            this.ThrowIfDisposed();
            return WithLock(() =>
            {
                return _serialPort.BytesToRead > 0;
            });
        }

        public override void WriteByte(byte value)
        {
            this.ThrowIfDisposed();
            WithLock(() =>
            {
                // The byte is traced before it is written, so a failed write still shows in the
                // trace.
                Logger.TraceBytes(PortName, "sent", new[] { value }, 0, 1);
                _serialPort.Write(new byte[] { value }, 0, 1);
            });
        }

        public override byte ReadByte()
        {
            this.ThrowIfDisposed();
            return WithLock(() =>
            {
                var value = (byte)_serialPort.ReadByte();
                Logger.TraceBytes(PortName, "received", new[] { value }, 0, 1);
                return value;
            });
        }

        public override void Write(byte[] data, int index, int length)
        {
            this.ThrowIfDisposed();
            WithLock(() =>
            {
                Logger.TraceBytes(PortName, "sent", data, index, length);
                _serialPort.Write(data, index, length);
            });
        }

        public override int Read(byte[] data, int index, int length)
        {
            this.ThrowIfDisposed();
            return WithLock(() =>
            {
                // Read may return fewer bytes than requested, and only the count actually received
                // is traced.
                var count = _serialPort.Read(data, index, length);
                Logger.TraceBytes(PortName, "received", data, index, count);
                return count;
            });
        }

        /// <summary>
        /// The invariant culture keeps the mutex name stable across locales. The same port name
        /// always yields the same named mutex, for example "DisplayInfo[Serial_COM3]" for COM3.
        /// </summary>
        protected override Mutex CreateMutex()
        {
            return new Mutex(false,
                string.Format(
                    CultureInfo.InvariantCulture,
                    "DisplayInfo[Serial_{0}]",
                    PortName));
        }

        protected override void Dispose(bool isDisposing)
        {
            if (this.IsDisposed)
            {
                return;
            }
            if (isDisposing)
            {
                _serialPort.Dispose();
            }
            base.Dispose(isDisposing);
        }

        /// <summary>
        /// Returns false when the port is already open and true after opening it, so the caller can
        /// tell whether this call opened the port.
        /// </summary>
        private bool ConnectInternal()
        {
            if (_serialPort != null && _serialPort.IsOpen)
            {
                return false;
            }
            _serialPort.Open();
            return true;
        }
    }
}
