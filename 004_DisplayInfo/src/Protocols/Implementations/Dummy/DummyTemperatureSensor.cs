namespace DisplayInfo.Protocols.Implementations.Dummy
{
	using System;


	/// <summary>
	/// A dummy temperature sensor.
	/// </summary>
	internal sealed class DummyTemperatureSensor
		: ITemperatureSensor
	{
		#region Construction

		/// <summary>
		/// Constructs a new instance of the <see cref="DummyTemperatureSensor"/> class.
		/// </summary>
		/// <param name="name">The name of the sensor.</param>
		public DummyTemperatureSensor(string name)
		{
			Name = name;
		}

		#endregion

		#region ISensor Implementation

		/// <inheritdoc />
		public string Name { get; }

		/// <inheritdoc />
		public AlarmState AlarmState
		{
			get
			{
				// A missing reading is treated as Danger, the same as anything above 80 degrees.
				if (!CurrentTemperature.HasValue || CurrentTemperature > 80.0f)
					return AlarmState.Danger;

				if (CurrentTemperature >= 60.0f)
					return AlarmState.Warning;

				return AlarmState.Safe;
			}
		}

		#endregion

		#region ITemperatureSensor Implementation

		/// <inheritdoc />
		public float? CurrentTemperature { get; private set; }

		/// <inheritdoc />
		public float? MaximumTemperature { get; private set; }

		/// <inheritdoc />
		public float? MinimumTemperature { get; private set; }

		#endregion

		#region Methods

		/// <summary>
		/// Updates the temperature sensor values.
		/// </summary>
		public void Update()
		{
			// About one update in ten gives no reading.
			if (ValueGenerator.Next() % 10 == 0)
				CurrentTemperature = null;
			else
				CurrentTemperature = (float) (ValueGenerator.NextDouble() * 100.0f); // [0, 100)

			// Null readings are skipped, so the maximum and minimum hold only seen values and stay
			// null until the first reading.
			if (CurrentTemperature != null
			    && (MaximumTemperature == null || CurrentTemperature >= MaximumTemperature))
				MaximumTemperature = CurrentTemperature;

			if (CurrentTemperature != null
			    && (MinimumTemperature == null || CurrentTemperature <= MinimumTemperature))
				MinimumTemperature = CurrentTemperature;
		}

		#endregion

		#region Fields

		/// <summary>
		/// Static so each sensor gets a distinct sequence instead of identical time-seeded values.
		/// </summary>
		private static readonly Random ValueGenerator = new Random();

		#endregion
	}
}
