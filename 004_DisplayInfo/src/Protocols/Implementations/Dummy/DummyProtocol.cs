/*
 * Simulates a display protocol for testing without hardware. Connecting validates the connection
 * info, waits 700 ms, then builds an in-memory DummyDisplay and seeds its sensors. The nested
 * display keeps all of its state in fields set in its constructor. It starts a background thread
 * that re-rolls six fan and four temperature sensors every five seconds and stops that thread on
 * dispose. Several getters and setters sleep 400 to 500 ms to imitate device latency, and most
 * picture and input settings throw ProtocolException unless the power state is On. Power changes
 * pass through a transitional state for five seconds on a background task, which raises
 * PropertyChanged a second time.
 */
namespace DisplayInfo.Protocols.Implementations.Dummy
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Threading;
	using System.Threading.Tasks;
	using DisplayInfo.Utilities;
	using JetBrains.Annotations;


	/// <summary>
	/// Provides an interface to non-existant displays. This is only used for testing when you don't have a display to connect to.
	/// </summary>
	public sealed class DummyProtocol
		: BaseDisplayProtocol
	{
		/// <summary>
		/// Constructs a new instance of the <see cref="DummyProtocol"/> class.
		/// </summary>
		public DummyProtocol()
			: base("Dummy", new DisplayConnectivityInfo(ConnectionInfoType.TcpIp,
				new TcpDisplayConnectionInfo(IPAddress.Parse("1.1.1.1"), 1000)),
				new DisplayConnectivityInfo(ConnectionInfoType.Serial,
					new SerialDisplayConnectionInfo(SerialDisplayConnectionInfo.DefaultPortName ?? "COM1")))
		{ }


		/// <inheritdoc />
		public override IDisplay ConnectToDisplay(DisplayConnectionInfo connectionInfo)
		{
			// Validation runs before the delay, so bad connection info fails at once instead of
			// after 700 ms.
			ThrowIfInvalidConnectionInfo(connectionInfo);

			// Blocks the calling thread to imitate connection time; the async variant waits with
			// Task.Delay instead.
			Thread.Sleep(700);

			// Declared outside the try so the catch can dispose a display whose constructor
			// already started its polling thread.
			DummyDisplay display = null;
			try
			{
				display = new DummyDisplay();
				// Seeding here means the returned display already holds readings, whenever the
				// polling thread first gets to run.
				display.UpdateSensors();
			}
			catch
			{
				// display is still null if the constructor itself threw, so there is nothing to
				// dispose in that case.
				display?.Dispose();

				throw;
			}

			return display;
		}

		/// <inheritdoc />
		public override async Task<IDisplay> ConnectToDisplayAsync(DisplayConnectionInfo connectionInfo)
		{
			ThrowIfInvalidConnectionInfo(connectionInfo);

			// Task.Delay frees the calling thread during the simulated connection time rather than
			// blocking it.
			await Task.Delay(700);

			DummyDisplay display = null;
			try
			{
				display = new DummyDisplay();
				display.UpdateSensors();
			}
			catch
			{
				display?.Dispose();

				throw;
			}

			return display;
		}

		/// <inheritdoc />
		public override IList<DisplayConnectionInfo> AutoGenerateConnectionInfo(DisplayConnectionInfo baseConnectionInfo,
			int displayCount)
		{
			// Uses the base class's incremented generation unchanged; the dummy adds no rules of
			// its own.
			return AutoGenerateIncrementedConnectionInfo(baseConnectionInfo, displayCount);
		}


		/// <summary>
		/// Provides an interface to a dummy, non-existant display. This class is only used for testing when you don't have
		/// a display to connect to.
		/// </summary>
		private sealed class DummyDisplay
			: ReferenceCountedDisposable, IDisplay, IDisplayHasManufacturer, IDisplayHasModel, IDisplayHasSerialNumber,
				IDisplayHasPowerState, IDisplayHasPowerLevel, IDisplayHasTotalRunningTime, IDisplayHasSignalSource,
				IDisplayHasTestPatterns, IDisplayHasVolume, IDisplayHasVolumeMute, IDisplayHasWriteAllInfo,
				IDisplayHasBacklightBrightness, IDisplayHasBrightness, IDisplayHasContrast,
				IDisplayHasMitsubishiDisplayMemory, IDisplayHasSaveFunction, IDisplayHasLampTotalRunTime,
				IDisplayHasProjectionType, IDisplayHasIsLightSourceLit
		{
			#region Construction

			/// <summary>
			/// Fields are assigned in dependency order. The fan and temperature lists come before
			/// _sensors, and StartThreads runs last.
			/// </summary>
			public DummyDisplay()
				: base()
			{
				// A fixed starting point: TotalRunningTime and LampTotalRunTime both subtract it
				// from DateTime.Now, so both grow with wall-clock time and always report the same
				// value.
				_startTime = new DateTime(2018, 6, 28, 15, 28, 00);
				_displayType = DisplayType.Crt;

				_manufacturer = "Dummy Corp";
				_model = "Dummy Display";
				_serialNumber = "1234567890";

				_fans = new List<DummyFanSensor>();
				for (var fanIndex = 0; fanIndex < 6; ++fanIndex)
					_fans.Add(new DummyFanSensor($"Fan {fanIndex + 1}"));

				_temperatureSensors = new List<DummyTemperatureSensor>();
				for (var sensorIndex = 0; sensorIndex < 4; ++sensorIndex)
					_temperatureSensors.Add(new DummyTemperatureSensor($"Temperature Sensor {sensorIndex + 1}"));

				// Built once from the two lists: six fans first, then four temperature sensors,
				// ten entries in all. The sensor objects are shared, so updates made in place show
				// through this list too.
				_sensors = Fans.Cast<ISensor>().Concat(TemperatureSensors).ToList();

				_validPowerStates = new List<PowerState>()
				{
					PowerState.On,
					PowerState.Off,
					PowerState.Standby
				};

				_powerState = PowerState.On;

				_definedPowerLevels = new List<DisplayPowerLevel>()
				{
					DisplayPowerLevel.Normal,
					DisplayPowerLevel.Eco,
					DisplayPowerLevel.Bright
				};
				// First() picks Normal, the first entry in the list just built.
				_powerLevel = DefinedPowerLevels.First();

				_availableSignalSources = new List<string>
				{
					"HDMI 1",
					"HDMI 2",
					"DisplayPort 1",
					"TV"
				};
				_signalSource = "HDMI 1";

				_testPatterns = new List<string>
				{
					"Color Bars",
					"Full White"
				};
				// No pattern is active at first, so the getter returns null until a valid name is
				// set.
				_testPattern = null;

				_volume = 1.0f;
				_isVolumeMuted = false;

				_backlightBrightness = 0.75f;

				_brightness = 0.5f;

				_contrast = 0.5f;

				_availableDisplayMemorySlots = new List<string>
				{
					"1 - Example",
					"2 - Test",
					"3 - Production",
					"4 - A Really Cool One"
				};
				// The setter only accepts names from the slot list, and this starting value is one
				// of them.
				_displayMemory = "2 - Test";

				_projectionType = ProjectionType.Led;

				_isLightSourceLit = true;

				// Called last because the new thread calls UpdateSensors at once, which needs
				// _fans and _temperatureSensors already assigned.
				StartThreads();
			}

			#endregion

			#region IDisplay Implementaton

			/// <inheritdoc />
			public DisplayType DisplayType
			{
				get
				{
					ThrowIfDisposed();

					return _displayType;
				}
			}


			/// <inheritdoc />
			public IReadOnlyList<ISensor> Sensors
			{
				get
				{
					ThrowIfDisposed();

					return _sensors;
				}
			}

			/// <inheritdoc />
			public IReadOnlyList<ITemperatureSensor> TemperatureSensors
			{
				get
				{
					ThrowIfDisposed();

					return _temperatureSensors;
				}
			}

			/// <inheritdoc />
			public IReadOnlyList<IFanSensor> Fans
			{
				get
				{
					ThrowIfDisposed();

					return _fans;
				}
			}


			/// <inheritdoc />
			public string Manufacturer
			{
				get
				{
					ThrowIfDisposed();

					return _manufacturer;
				}
			}

			/// <inheritdoc />
			public string Model
			{
				get
				{
					ThrowIfDisposed();

					// Sleeps to imitate a slow device query; Manufacturer has no such delay.
					Thread.Sleep(500);
					return _model;
				}
			}

			/// <inheritdoc />
			public string SerialNumber
			{
				get
				{
					ThrowIfDisposed();

					Thread.Sleep(400);
					return _serialNumber;
				}
			}


			/// <inheritdoc />
			public PowerState PowerState
			{
				get
				{
					ThrowIfDisposed();

					return _powerState;
				}

				set
				{
					ThrowIfDisposed();

					// Callers may request only On, Off or Standby. The transitional states are set
					// only by this setter.
					if (value == PowerState.ShuttingDown || value == PowerState.StartingUp)
						throw new ArgumentException("Cannot set the current power state to a transitioning state", nameof(value));

					var currentPowerState = _powerState;
					// Setting the current state again is a no-op and raises no event.
					if (currentPowerState == value)
						return;

					// While a five-second transition is pending, any further change is refused.
					// This keeps two delayed tasks from overwriting each other's final state.
					if (currentPowerState == PowerState.ShuttingDown || currentPowerState == PowerState.StartingUp)
						throw new ProtocolException("Cannot change power state while already transitioning power states");

					if (value == PowerState.On)
					{
						_powerState = PowerState.StartingUp;
						// CallerMemberName supplies "PowerState" here, so listeners see the
						// transitional state at once.
						OnPropertyChanged();

						// Not awaited: the setter returns while the state is still StartingUp. The
						// final state and its event arrive about five seconds later on a
						// thread-pool thread.
						Task.Run(async () =>
						{
							await Task.Delay(5000);
							_powerState = PowerState.On;

							// nameof yields "PowerState", the same name as the first event, so
							// listeners see both stages of the change.
							OnNamedPropertyChanged(nameof(DisplayInfo.PowerState));
						});
					}
					else if (value == PowerState.Standby)
					{
						// Standby and Off share the ShuttingDown stage and differ only in the
						// final state written after the delay.
						_powerState = PowerState.ShuttingDown;
						OnPropertyChanged();

						Task.Run(async () =>
						{
							await Task.Delay(5000);
							_powerState = PowerState.Standby;

							OnNamedPropertyChanged(nameof(DisplayInfo.PowerState));
						});
					}
					else if (value == PowerState.Off)
					{
						_powerState = PowerState.ShuttingDown;
						OnPropertyChanged();

						Task.Run(async () =>
						{
							await Task.Delay(5000);
							_powerState = PowerState.Off;

							OnNamedPropertyChanged(nameof(DisplayInfo.PowerState));
						});
					}
				}
			}

			/// <inheritdoc />
			public IReadOnlyList<PowerState> ValidPowerStates
			{
				get
				{
					ThrowIfDisposed();

					return _validPowerStates;
				}
			}


			/// <inheritdoc />
			public DisplayPowerLevel PowerLevel
			{
				get
				{
					ThrowIfDisposed();

					// Also throws during StartingUp and ShuttingDown, so this fails for the whole
					// five seconds of a transition.
					if (_powerState != PowerState.On)
						throw new ProtocolException("Command sent during start-up, exit, or standby mode");

					Thread.Sleep(500);
					return _powerLevel;
				}

				set
				{
					ThrowIfDisposed();

					if (_powerState != PowerState.On)
						throw new ProtocolException("Command sent during start-up, exit, or standby mode");

					Thread.Sleep(500);
					_powerLevel = value;
					// Raised on every successful set, even when the value equals the current one.
					OnPropertyChanged();
				}
			}

			/// <inheritdoc />
			public IReadOnlyList<DisplayPowerLevel> DefinedPowerLevels
			{
				get
				{
					ThrowIfDisposed();

					return _definedPowerLevels;
				}
			}


			/// <inheritdoc />
			public TimeSpan TotalRunningTime
			{
				get
				{
					ThrowIfDisposed();

					// Measured from the fixed _startTime, not from when the display was created.
					return DateTime.Now - _startTime;
				}
			}


			/// <inheritdoc />
			public string SignalSource
			{
				get
				{
					ThrowIfDisposed();

					if (_powerState != PowerState.On)
						throw new ProtocolException("Command sent during start-up, exit, or standby mode");

					Thread.Sleep(500);
					return _signalSource;
				}

				set
				{
					ThrowIfDisposed();

					if (_powerState != PowerState.On)
						throw new ProtocolException("Command sent during start-up, exit, or standby mode");

					Thread.Sleep(500);
					_signalSource = value;
					OnPropertyChanged();
				}
			}

			/// <inheritdoc />
			public IReadOnlyList<string> AvailableSignalSources
			{
				get
				{
					ThrowIfDisposed();

					// Returns the list itself, built once in the constructor, so every call
					// returns the same instance.
					return _availableSignalSources;
				}
			}


			/// <inheritdoc />
			public string TestPattern
			{
				get
				{
					ThrowIfDisposed();

					if (_powerState != PowerState.On)
						throw new ProtocolException("Command sent during start-up, exit, or standby mode");

					Thread.Sleep(500);
					return _testPattern;
				}

				set
				{
					ThrowIfDisposed();

					// Membership is checked before power, so an unknown name fails even when the
					// display is off. Null is never in the list, so a pattern cannot be cleared
					// back to null once set.
					if (!AvailableTestPatterns.Contains(value))
						throw new ProtocolException("Unknown current test pattern");
					if (_powerState != PowerState.On)
						throw new ProtocolException("Command sent during start-up, exit, or standby mode");

					Thread.Sleep(500);
					_testPattern = value;
					OnPropertyChanged();
				}
			}

			/// <inheritdoc />
			public IReadOnlyList<string> AvailableTestPatterns => _testPatterns;


			/// <inheritdoc />
			public float Volume
			{
				get
				{
					ThrowIfDisposed();

					return _volume;
				}

				set
				{
					ThrowIfDisposed();

					// Accepts the closed range 0 to 1: 1.0 and 0.0 pass, 1.01 throws.
					if (value > 1.0f || value < 0.0f)
						throw new ArgumentOutOfRangeException(nameof(value));
					_volume = value;
					OnPropertyChanged();
				}
			}

			/// <inheritdoc />
			public bool IsVolumeMuted
			{
				get
				{
					ThrowIfDisposed();

					return _isVolumeMuted;
				}

				set
				{
					ThrowIfDisposed();

					_isVolumeMuted = value;
					OnPropertyChanged();
				}
			}


			/// <inheritdoc />
			public void WriteAllInfo([NotNull] string filename)
			{
				// Passing false overwrites any existing file, so each call leaves just these two
				// lines.
				using (var file = new StreamWriter(filename, false))
				{
					file.WriteLine("This has been written by the 'Write All Info' button in the dummy-protocol dialog.");
					file.WriteLine(DateTime.Now.ToString());
				}
			}


			/// <inheritdoc />
			public float BacklightBrightness
			{
				get
				{
					ThrowIfDisposed();

					if (_powerState != PowerState.On)
						throw new ProtocolException("Command sent during start-up, exit, or standby mode");

					return _backlightBrightness;
				}

				set
				{
					ThrowIfDisposed();

					// Range is checked before power state, so an out-of-range value throws
					// ArgumentOutOfRangeException even while the display is off.
					if (value > 1.0f || value < 0.0f)
						throw new ArgumentOutOfRangeException(nameof(value));
					if (_powerState != PowerState.On)
						throw new ProtocolException("Command sent during start-up, exit, or standby mode");

					_backlightBrightness = value;
					OnPropertyChanged();
				}
			}


			/// <inheritdoc />
			public float Brightness
			{
				get
				{
					ThrowIfDisposed();

					if (_powerState != PowerState.On)
						throw new ProtocolException("Command sent during start-up, exit, or standby mode");

					return _brightness;
				}

				set
				{
					ThrowIfDisposed();

					if (value > 1.0f || value < 0.0f)
						throw new ArgumentOutOfRangeException(nameof(value));
					if (_powerState != PowerState.On)
						throw new ProtocolException("Command sent during start-up, exit, or standby mode");

					_brightness = value;
					OnPropertyChanged();
				}
			}


			/// <inheritdoc />
			public float Contrast
			{
				get
				{
					ThrowIfDisposed();

					if (_powerState != PowerState.On)
						throw new ProtocolException("Command sent during start-up, exit, or standby mode");

					return _contrast;
				}

				set
				{
					ThrowIfDisposed();

					if (value > 1.0f || value < 0.0f)
						throw new ArgumentOutOfRangeException(nameof(value));
					if (_powerState != PowerState.On)
						throw new ProtocolException("Command sent during start-up, exit, or standby mode");

					_contrast = value;
					OnPropertyChanged();
				}
			}


			/// <inheritdoc />
			public string DisplayMemory
			{
				get
				{
					ThrowIfDisposed();

					if (_powerState != PowerState.On)
						throw new ProtocolException("Command sent during start-up, exit, or standby mode");

					Thread.Sleep(500);
					return _displayMemory;
				}

				set
				{
					ThrowIfDisposed();

					// Same order as TestPattern: an unknown slot name is reported before the
					// power-state check.
					if (!AvailableDisplayMemorySlots.Contains(value))
						throw new ProtocolException("Unknown display memory slot");
					if (_powerState != PowerState.On)
						throw new ProtocolException("Command sent during start-up, exit, or standby mode");

					Thread.Sleep(500);
					_displayMemory = value;
					OnPropertyChanged();
				}
			}

			/// <inheritdoc />
			public IReadOnlyList<string> AvailableDisplayMemorySlots => _availableDisplayMemorySlots;

			/// <inheritdoc />
			public void Save()
			{
				// Only checks disposal. All values already live in fields, so there is nothing
				// further to store.
				ThrowIfDisposed();
			}


			/// <inheritdoc />
			public TimeSpan LampTotalRunTime
			{
				get
				{
					ThrowIfDisposed();

					// Same formula as TotalRunningTime, so the two values always match.
					return DateTime.Now - _startTime;
				}
			}


			/// <inheritdoc />
			public ProjectionType ProjectionType
			{
				get
				{
					ThrowIfDisposed();

					return _projectionType;
				}
			}


			/// <inheritdoc />
			public bool IsLightSourceLit
			{
				get
				{
					ThrowIfDisposed();

					return _isLightSourceLit;
				}
			}


			/// <inheritdoc />
			public event EventHandler ConnectionLost;
			#endregion

			#region Thread Management

			/// <summary>
			/// Starts the threads used by the class.
			/// </summary>
			private void StartThreads()
			{
				// Set before the thread starts, so the loop's first check sees true.
				_keepAliveRunning = true;

				_querySensorsThread = new Thread(QuerySensorsThread);
				_querySensorsThread.Start();
			}

			/// <summary>
			/// The worker thread method to query the sensors.
			/// </summary>
			private void QuerySensorsThread()
			{
				// The flag is read only between five-second sleeps, which is why Dispose also
				// aborts the thread rather than just clearing the flag.
				while(_keepAliveRunning)
				{
					UpdateSensors();
					Thread.Sleep(TimeSpan.FromSeconds(5));
				}
			}


			/// <summary>
			/// Updates the sensor values.
			/// </summary>
			public void UpdateSensors()
			{
				// Each sensor re-rolls on its own. A fan has about a 1 in 10 chance of a null RPM,
				// which makes it report Danger.
				foreach (var fan in _fans)
					fan.Update();

				foreach (var temperatureSensor in _temperatureSensors)
					temperatureSensor.Update();
			}

			#endregion

			#region IDisposable Implementation

			/// <inheritdoc />
			protected override void Dispose(bool isDisposing)
			{
				// A repeated Dispose returns here, so the thread is stopped at most once.
				if (IsDisposed)
					return;

				if (isDisposing)
				{
					// Cleared before the abort, so the loop would also end at its next check.
					_keepAliveRunning = false;
					_querySensorsThread?.Abort();
				}

				base.Dispose(isDisposing);
			}

			#endregion

			#region INotifyPropertyChanged Implementation

			/// <inheritdoc />
			public event PropertyChangedEventHandler PropertyChanged;

			/// <summary>
			/// Called when a property value has changed. The <see cref="PropertyChanged"/> event is invoked.
			/// </summary>
			/// <param name="propertyName">Name of the property that changed.</param>
			private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
			{
				// CallerMemberName fills the name with the calling property's name, so setters
				// pass no argument.
				OnNamedPropertyChanged(propertyName);
			}

			/// <summary>
			/// Called when a property value has changed. The <see cref="PropertyChanged"/> event is invoked.
			/// </summary>
			/// <param name="propertyName">Name of the property that changed.</param>
			private void OnNamedPropertyChanged(string propertyName)
			{
				// With no subscribers the null-conditional makes this a no-op. It may run on a
				// thread-pool thread after a power transition.
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}

			#endregion

			#region Fields

			readonly DateTime _startTime;
			readonly List<DummyFanSensor> _fans;
			readonly List<DummyTemperatureSensor> _temperatureSensors;

			private Thread _querySensorsThread;
			private bool _keepAliveRunning;

			/// <summary>
			/// The mutable state below is written by the setters, and _powerState also by the
			/// delayed power tasks.
			/// </summary>
			private PowerState _powerState;
			private DisplayPowerLevel _powerLevel;
			private string _signalSource;
			private string _testPattern;
			private float _volume;
			private bool _isVolumeMuted;
			private float _backlightBrightness;
			private float _brightness;
			private float _contrast;
			private string _displayMemory;

			readonly string _serialNumber;
			readonly DisplayType _displayType;
			readonly IReadOnlyList<ISensor> _sensors;
			readonly IReadOnlyList<PowerState> _validPowerStates;
			readonly IReadOnlyList<DisplayPowerLevel> _definedPowerLevels;
			readonly ProjectionType _projectionType;
			readonly bool _isLightSourceLit;

			private readonly string _manufacturer;
			private readonly string _model;
			private readonly IReadOnlyList<string> _availableSignalSources;
			private readonly IReadOnlyList<string> _testPatterns;
			private readonly IReadOnlyList<string> _availableDisplayMemorySlots;

			#endregion
		}
	}
}
