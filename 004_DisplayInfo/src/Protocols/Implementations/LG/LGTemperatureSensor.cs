namespace DisplayInfo.Protocols.Implementations.LG
{
	/// <summary>
	/// Provides a temperature sensor from an LG display that does not provide temperature history.
	/// </summary>
	public class LGTemperatureSensor
		: ITemperatureSensor
	{
		#region Construction

		/// <summary>
		/// Constructs a new instance of the <see cref="LGTemperatureSensor"/> class.
		/// </summary>
		/// <param name="name">The name of the sensor.</param>
		public LGTemperatureSensor(string name)
		{
			// The sensor never tracks history or alarms; only CurrentTemperature is set from
			// outside.
			Name = name;
		}

		#endregion

		#region ITemperatureSensor Implementation

		/// <inheritdoc />
		public float? CurrentTemperature { get; set; }

		/// <inheritdoc />
		public float? MaximumTemperature => null;

		/// <inheritdoc />
		public float? MinimumTemperature => null;

		#endregion

		#region ISensor Implementation

		/// <inheritdoc />
		public string Name { get; private set; }

		/// <inheritdoc />
		public AlarmState AlarmState => AlarmState.None;

		#endregion
	}
}
