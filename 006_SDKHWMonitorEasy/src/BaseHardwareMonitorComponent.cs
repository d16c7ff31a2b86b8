using System;

namespace SDK.HWMonitorEasy
{
	/// <summary>
	/// Base type for all hardware monitor components, eg. CPU, GPU... Implements the <see cref="IDisposable" /> pattern and
	/// the <see cref="IHardwareMonitorParameterSource{ParamT}" /> interface.
	/// </summary>
	public abstract class BaseHardwareMonitorComponent<ParamT> : IDisposable, IHardwareMonitorParameterSource<ParamT>
	{
		/// <summary>
		/// The <see cref="IHardwareMonitor" /> instance provided in the constructor.
		/// </summary>
		private readonly IHardwareMonitor _hardwareMonitor;

		/// <summary>
		/// See <see cref="IHardwareMonitorParameterSource{ParamT}.ParameterChanged" />.
		/// </summary>
		public event EventHandler<HardwareMonitorParameterChangedEventArgs<ParamT>> ParameterChanged;

		/// <summary>
		/// See <see cref="IHardwareMonitorParameterSource{ParamT}.IsParameterSupported" />.
		/// </summary>
		public abstract bool IsParameterSupported( ParamT param );

		/// <summary>
		/// See <see cref="IHardwareMonitorParameterSource{ParamT}.GetParameterValue" />.
		/// </summary>
		public abstract int GetParameterValue( ParamT param );

		/// <summary>
		/// See <see cref="IHardwareMonitorParameterSource{ParamT}.GetParameterMaxValue" />.
		/// </summary>
		public abstract int GetParameterMaxValue( ParamT param );

		/// <summary>
		/// See <see cref="IHardwareMonitorParameterSource{ParamT}.GetParameterMinValue" />.
		/// </summary>
		public abstract int GetParameterMinValue( ParamT param );

		/// <summary>
		/// Initializes a new instance of the <see cref="BaseHardwareMonitorComponent{PT}" /> class.
		/// </summary>
		/// <param name="hardwareMonitor">The <see cref="IHardwareMonitor" /> instance.</param>
		protected BaseHardwareMonitorComponent( IHardwareMonitor hardwareMonitor )
		{
			// Stored as given; null is not rejected.
			_hardwareMonitor = hardwareMonitor;
		}

		/// <summary>
		/// Finalizes an instance of the <see cref="BaseHardwareMonitorComponent{PT}" /> class.
		/// </summary>
		~BaseHardwareMonitorComponent()
		{
			// Passes false because other managed objects may already be finalized when this runs,
			// so overrides must touch only unmanaged state on this path.
			Dispose( false );
		}

		/// <summary>
		/// Gets a value indicating whether this instance has already been disposed.
		/// </summary>
		/// <value><c>true</c> if this instance is disposed; otherwise, <c>false</c>.</value>
		public bool IsDisposed { get; private set; }

		/// <summary>
		/// Called when a value of a monitored hardware parameter changes.
		/// </summary>
		/// <param name="parameter">The parameter identifier.</param>
		/// <param name="newValue">The new value.</param>
		protected void OnParameterChanged( ParamT parameter, int newValue )
		{
			// An event with no subscribers is null, and raising it without this check would throw
			// NullReferenceException.
			if ( ParameterChanged != null )
				ParameterChanged( this, new HardwareMonitorParameterChangedEventArgs<ParamT>( parameter, newValue ) );
		}

		/// <summary>
		/// See <see cref="IDisposable.Dispose" />.
		/// </summary>
		public void Dispose()
		{
			// Cleanup runs before SuppressFinalize, so if it throws, the finalizer still gets a
			// chance to run.
			Dispose( true );
			// Cleanup is done, so the finalizer must not run Dispose(false) a second time.
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// See <see cref="IDisposable.Dispose" />.
		/// </summary>
		/// <param name="isDisposing">If <c>false</c>, only clean unmanaged resources</param>
		protected virtual void Dispose( bool isDisposing )
		{
			// Repeated Dispose calls, explicit or from the finalizer, do nothing after the first.
			if ( IsDisposed )
			{
				return;
			}

			IsDisposed = true;
		}
	}
}
