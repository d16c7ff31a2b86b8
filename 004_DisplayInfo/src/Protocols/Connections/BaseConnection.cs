namespace DisplayInfo.Protocols.Connections
{
	using System;
	using System.Threading;
	using System.Threading.Tasks;
	using DisplayInfo.Utilities;
	using JetBrains.Annotations;


	/// <summary>
	/// Provides a base class for a connection.
	/// </summary>
	public abstract class BaseConnection
		: BaseDisposable, IConnection
	{
		#region Construction

		/// <summary>
		/// Constructs a new instance of the <see cref="BaseConnection"/> class.
		/// </summary>
		protected BaseConnection()
		{
			_syncRoot = new object();
		}

		#endregion

		#region IConnection Implementation

		/// <inheritdoc />
		public abstract bool IsConnected { get; }

		/// <inheritdoc />
		[NotNull]
		public abstract TimeSpan Timeout { get; set; }

		/// <inheritdoc />
		public abstract bool Connect();

		/// <inheritdoc />
		public abstract bool Disconnect();

		/// <inheritdoc />
		public abstract Task<bool> ConnectAsync();

		/// <inheritdoc />
		public abstract bool HasReadableData();

		/// <inheritdoc />
		public abstract void WriteByte(byte value);

		/// <inheritdoc />
		[NotNull]
		public abstract byte ReadByte();

		/// <inheritdoc />
		[NotNull]
		public abstract void Write(byte[] data, int index, int length);

		/// <inheritdoc />
		public abstract int Read(byte[] data, int index, int length);

		#endregion

		#region Locking

		/// <inheritdoc />
		public virtual void AquireLock()
		{
			// The mutex is created lazily under the local lock so concurrent first calls make only
			// one.
			lock (_syncRoot)
			{
				if (_mutex == null)
					_mutex = CreateMutex();
			}

			// Waits outside the local lock so a thread blocked on the mutex never holds _syncRoot.
			_mutex.WaitOne();
		}

		/// <inheritdoc />
		public virtual void ReleaseLock()
		{
			lock (_syncRoot)
			{
				// Also created here in case release is reached before any acquire.
				if (_mutex == null)
					_mutex = CreateMutex();
			}

			_mutex.ReleaseMutex();
		}


		/// <summary>
		/// Creates a new named system mutex.
		/// </summary>
		/// <returns>The new system mutex.</returns>
		[NotNull]
		protected abstract Mutex CreateMutex();


		/// <summary>
		/// Locks the specified action so that only one thread can run at a time.
		/// </summary>
		/// <param name="action">The action to run on one thread at a time.</param>
		protected void WithLock([NotNull] Action action)
		{
			// Acquired before the try: a wait that fails or is aborted (a display's poll thread on
			// dispose) holds no mutex to release.
			AquireLock();
			try
			{
				// The system mutex guards across processes, the monitor across threads in this
				// one.
				lock (_syncRoot)
					action.Invoke();
			}
			finally
			{
				ReleaseLock();
			}
		}

		/// <summary>
		/// Locks the specified action so that only one thread can run at a time.
		/// </summary>
		/// <param name="action">The action to run on one thread at a time.</param>
		protected T WithLock<T>([NotNull] Func<T> action)
		{
			AquireLock();
			try
			{
				lock (_syncRoot)
					return action.Invoke();
			}
			finally
			{
				ReleaseLock();
			}
		}

		#endregion

		#region IDisposable Implementation

		/// <inheritdoc />
		protected override void Dispose(bool isDisposing)
		{
			if (IsDisposed)
				return;

			if (isDisposing)
				_mutex?.Dispose();

			base.Dispose(isDisposing);
		}

		#endregion

		#region Fields

		private readonly object _syncRoot;
		[CanBeNull]
		private Mutex _mutex;

		#endregion
	}
}
