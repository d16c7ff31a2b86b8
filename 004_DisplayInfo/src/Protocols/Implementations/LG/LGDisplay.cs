namespace DisplayInfo.Protocols.Implementations.LG
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DisplayInfo.Protocols.Connections;


	/// <summary>
	/// An L/G display, set ID 1 on its link. Every property sends its command when it is read or
	/// written; the temperature sensor takes a reading whenever the sensors are read.
	/// </summary>
	public sealed class LGDisplay
		: BaseDisplay,
		  IDisplayHasManufacturer,
		  IDisplayHasModel,
		  IDisplayHasSerialNumber,
		  IDisplayHasReadOnlyPowerState,
		  IDisplayHasLanguage
	{
		#region Construction

		/// <summary>
		/// Constructs a new instance of the <see cref="LGDisplay"/> class.
		/// </summary>
		/// <param name="connection">The open connection to the display.</param>
		/// <param name="connectionManager">The connection manager the connection came from.</param>
		/// <param name="keepOpen">True to leave the connection open on disposal, false to release it.</param>
		public LGDisplay(IConnection connection, IConnectionManager connectionManager, bool keepOpen)
			: base(connection)
		{
			if (connectionManager == null)
				throw new ArgumentNullException(nameof(connectionManager));

			_connectionManager = connectionManager;
			_keepOpen = keepOpen;
			_temperatureSensor = new LGTemperatureSensor("Temperature Sensor 1");
		}

		#endregion

		#region IDisplay Implementation

		/// <inheritdoc />
		public override DisplayType DisplayType => DisplayType.Lcd;

		/// <inheritdoc />
		public override IReadOnlyList<ITemperatureSensor> TemperatureSensors
		{
			get
			{
				_temperatureSensor.CurrentTemperature =
					Query(new CurrentTemperatureCommand(SetId, Connection, _connectionManager, true), c => c.GetCurrentTemperature());
				return new ITemperatureSensor[] {_temperatureSensor};
			}
		}

		#endregion

		#region Properties

		/// <inheritdoc />
		public string Manufacturer => LGConstants.ManufacturerName;

		/// <inheritdoc />
		public string Model => Query(new ModelCommand(SetId, Connection, _connectionManager, true), c => c.GetModel());

		/// <inheritdoc />
		public string SerialNumber =>
			Query(new SerialNumberCommand(SetId, Connection, _connectionManager, true), c => c.GetSerialNumber());

		/// <inheritdoc />
		public PowerState PowerState =>
			Query(new PowerStateCommand(SetId, Connection, _connectionManager, true), c => c.GetPowerState());

		/// <inheritdoc />
		public Language Language
		{
			get
			{
				var language = Query(new LanguageCommand(SetId, Connection, _connectionManager, true), c => c.GetCurrentLanguage());
				if (!Enum.IsDefined(typeof(LGLanguage), language))
					throw new ProtocolResponseException($"Unknown language {(int) language}");

				return (Language) Enum.Parse(typeof(Language), language.ToString());
			}
			set
			{
				var language = (LGLanguage) Enum.Parse(typeof(LGLanguage), value.ToString());
				Query(new LanguageCommand(SetId, Connection, _connectionManager, true), c => c.SetLanguage(language));
				OnPropertyChanged();
			}
		}

		/// <inheritdoc />
		public IReadOnlyList<Language> DefinedLanguages =>
			Enum.GetValues(typeof(LGLanguage)).Cast<LGLanguage>()
				.Select(l => (Language) Enum.Parse(typeof(Language), l.ToString())).ToList();

		/// <summary>
		/// The version of the display's software.
		/// </summary>
		public string SoftwareVersion =>
			Query(new SoftwareVersionCommand(SetId, Connection, _connectionManager, true), c => c.GetSoftwareVersion());

		/// <summary>
		/// Whether the display switches itself off on its schedule.
		/// </summary>
		public bool IsOffTimeScheduleEnabled
		{
			get { return Query(new OffTimeScheduleCommand(SetId, Connection, _connectionManager, true), c => c.IsOffTimeScheduleEnabled()); }
			set
			{
				Query(new OffTimeScheduleCommand(SetId, Connection, _connectionManager, true), c => c.SetOffTimeSchedule(value));
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Whether the display can be woken by a Wake-on-LAN packet.
		/// </summary>
		public bool IsWakeOnLanEnabled
		{
			get { return Query(new WakeOnLANCommand(SetId, Connection, _connectionManager, true), c => c.IsWakeOnLANEnabled()); }
			set
			{
				Query(new WakeOnLANCommand(SetId, Connection, _connectionManager, true), c => c.SetWakeOnLAN(value));
				OnPropertyChanged();
			}
		}

		#endregion

		#region Commands

		/// <summary>
		/// Runs one command, which keeps the connection open: the display releases it.
		/// </summary>
		private T Query<TCommand, T>(TCommand command, Func<TCommand, T> query)
			where TCommand : LGCommand
		{
			using (command)
			{
				ThrowIfDisposed();
				return query(command);
			}
		}

		private void Query<TCommand>(TCommand command, Action<TCommand> action)
			where TCommand : LGCommand
		{
			Query(command, c =>
			{
				action(c);
				return true;
			});
		}

		#endregion

		#region IDisposable Implementation

		/// <inheritdoc />
		protected override void Dispose(bool isDisposing)
		{
			if (IsDisposed)
				return;

			if (isDisposing && !_keepOpen)
				_connectionManager.Release(RawConnection);

			base.Dispose(isDisposing);
		}

		#endregion

		#region Fields

		/// <summary>
		/// The set ID of a display as it leaves the factory.
		/// </summary>
		private const int SetId = 1;

		private readonly IConnectionManager _connectionManager;
		private readonly bool _keepOpen;
		private readonly LGTemperatureSensor _temperatureSensor;

		#endregion
	}
}
