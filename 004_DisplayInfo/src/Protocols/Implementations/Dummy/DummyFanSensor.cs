namespace DisplayInfo.Protocols.Implementations.Dummy
{
	using System;


	/// <summary>
	/// A dummy fan sensor. Maintains a current RPM of the fan (which is generated randomly).
	/// </summary>
	internal sealed class DummyFanSensor
		: IFanSensor
	{
		#region Construction

		/// <summary>
		/// Constructs a new instance of the <see cref="DummyFanSensor"/> class.
		/// </summary>
		/// <param name="name">The name of the sensor.</param>
		public DummyFanSensor(string name)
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
				if (!IsSpinning)
					return AlarmState.Danger;

				// Readings of 2000 RPM or more count as too fast.
				if (!Rpm.HasValue || Rpm.Value >= 2000)
					return AlarmState.Warning;

				return AlarmState.Safe;
			}
		}

		#endregion

		#region IFanSensor Implementation

		/// <inheritdoc />
		public bool IsSpinning => Rpm.HasValue;

		/// <inheritdoc />
		public float? Rpm { get; private set; }
		#endregion

		#region Methods

		/// <summary>
		/// Updates the fan RPM.
		/// </summary>
		public void Update()
		{
			// About one update in ten reports the fan as stopped, giving Danger; otherwise RPM is
			// drawn from 100 to 2999.
			if (ValueGenerator.Next() % 10 == 0)
				Rpm = null;
			else
				Rpm = ValueGenerator.Next(100, 3000);
		}

		#endregion

		#region Fields

		/// <summary>
		/// Shared by all fans so instances created together do not all get the same time-seeded
		/// sequence.
		/// </summary>
		private static readonly Random ValueGenerator = new Random();

		#endregion
	}
}
