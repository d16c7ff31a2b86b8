/*
 * Decorates another connection and forwards every call to it unchanged. When a call fails, it
 * reports the exception to its display before rethrowing it. Reports run on the thread pool, so
 * the caller gets the original exception right away. ThreadAbortException is never reported. The
 * byte-level I/O methods also let IOException pass unreported, while connect, disconnect and lock
 * failures report it. Disposing this wrapper also disposes the wrapped connection.
 */
using DisplayInfo.Protocols.Implementations;
using DisplayInfo.Utilities;
using System;
using System.Threading.Tasks;

namespace DisplayInfo.Protocols.Connections
{
    public sealed class MonitoredConnection
        : BaseDisposable, IConnection
    {
        /// <summary>
        /// The display whose CommunicationException handler receives every reported failure.
        /// </summary>
        private readonly BaseDisplay _displayInstance;

        public MonitoredConnection(IConnection connection, BaseDisplay displayInstance)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }
            if (displayInstance == null)
            {
                throw new ArgumentNullException(nameof(displayInstance));
            }
            // Both arguments are required; null throws here, so no later forwarding call has to
            // check them.
            this.ProxyConnection = connection;
            this._displayInstance = displayInstance;
        }

        public IConnection ProxyConnection { get; }

        /// <summary>
        /// Even a failing status query is reported to the display before the exception reaches the
        /// caller.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                try
                {
                    return ProxyConnection.IsConnected;
                }
                catch (System.Threading.ThreadAbortException)
                {
                    // A thread abort is rethrown without notifying the display; this catch must
                    // come before the general Exception catch to take effect.
                    throw;
                }
                catch (Exception ex)
                {
                    // The report is fire-and-forget, and the bare throw keeps the original stack
                    // trace for the caller.
                    _ = Task.Run(() => this._displayInstance.CommunicationException(ex));
                    throw;
                }
            }
        }

        /// <summary>
        /// Timeout is forwarded with no exception handling, so failures here are never reported.
        /// </summary>
        public TimeSpan Timeout
        {
            get { return ProxyConnection.Timeout; }
            set { ProxyConnection.Timeout = value; }
        }

        public bool Connect()
        {
            try
            {
                return ProxyConnection.Connect();
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _ = Task.Run(() =>
                {
                    this._displayInstance.CommunicationException(ex);
                });
                throw;
            }
        }

        public bool Disconnect()
        {
            try
            {
                return ProxyConnection.Disconnect();
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _ = Task.Run(() => this._displayInstance.CommunicationException(ex));
                throw;
            }
        }

        /// <summary>
        /// Unlike the synchronous methods, this one awaits the report, so the handler finishes
        /// before the exception reaches the awaiting caller.
        /// </summary>
        public async Task<bool> ConnectAsync()
        {
            try
            {
                return await ProxyConnection.ConnectAsync();
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                await Task.Run(() => this._displayInstance.CommunicationException(ex));
                throw;
            }
        }

        public void AquireLock()
        {
            try
            {
                ProxyConnection.AquireLock();
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _ = Task.Run(() => this._displayInstance.CommunicationException(ex));
                throw;
            }
        }

        public void ReleaseLock()
        {
            try
            {
                ProxyConnection.ReleaseLock();
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _ = Task.Run(() => this._displayInstance.CommunicationException(ex));
                throw;
            }
        }

        /// <summary>
        /// From here on, IOException is rethrown without a report, so read and write timeouts or
        /// stream errors do not reach the display handler; other exception types still do.
        /// </summary>
        public bool HasReadableData()
        {
            try
            {
                return ProxyConnection.HasReadableData();
            }
            catch (System.IO.IOException)
            {
                throw;
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _ = Task.Run(() => this._displayInstance.CommunicationException(ex));
                throw;
            }
        }

        public void WriteByte(byte value)
        {
            try
            {
                ProxyConnection.WriteByte(value);
            }
            catch (System.IO.IOException)
            {
                throw;
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _ = Task.Run(() => this._displayInstance.CommunicationException(ex));
                throw;
            }
        }

        public byte ReadByte()
        {
            try
            {
                return ProxyConnection.ReadByte();
            }
            catch (System.IO.IOException)
            {
                throw;
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _ = Task.Run(() => this._displayInstance.CommunicationException(ex));
                throw;
            }
        }

        public void Write(byte[] data, int index, int length)
        {
            try
            {
                ProxyConnection.Write(data, index, length);
            }
            catch (System.IO.IOException)
            {
                throw;
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _ = Task.Run(() => this._displayInstance.CommunicationException(ex));
                throw;
            }
        }

        public int Read(byte[] data, int index, int length)
        {
            try
            {
                return ProxyConnection.Read(data, index, length);
            }
            catch (System.IO.IOException)
            {
                throw;
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _ = Task.Run(() => this._displayInstance.CommunicationException(ex));
                throw;
            }
        }

        /// <summary>
        /// The wrapper owns the wrapped connection, so disposing it disposes the connection too,
        /// including one that ConnectionManager may still be counting.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (this.IsDisposed)
            {
                return;
            }
            if (isDisposing)
            {
                ProxyConnection.Dispose();
            }
            base.Dispose(isDisposing);
        }
    }
}
