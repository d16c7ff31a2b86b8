using System;
using DisplayInfo.Resources;

namespace DisplayInfo.Controls.ViewModels.Properties
{
    /// <summary>
    /// Display property for a display's temperature sensor(s)
    /// </summary>
    [DisplayPropertyViewModel(typeof(ITemperatureSensor))]
    public sealed class DisplayTemperatureSensorViewModel : DisplayPropertyViewModel
    {
        private readonly Func<ITemperatureSensor> _tempSensorGetter;
        private float? _currentTemperature;
        private float? _maximumTemperature;
        private float? _minimumTemperature;
        private AlarmState _alarmState;

        /// <summary>
        /// Initializes a new instance of <see cref="DisplayTemperatureSensorViewModel"/>
        /// </summary>
        /// <param name="tempSensorGetter">Callback to a function which returns the display's termpeature sensor instance</param>
        /// <param name="propertyChangedCallback">Callback which is invoked when the value of this property changes.</param>
        public DisplayTemperatureSensorViewModel(Func<ISensor> tempSensorGetter, Action<DisplayPropertyViewModel> propertyChangedCallback) : base(tempSensorGetter.Invoke()?.Name ?? "Unknown", propertyChangedCallback)
        {
            // This check runs only after the base call has already invoked tempSensorGetter to get
            // the name, so a null getter fails there first.
            if (tempSensorGetter == null)
                throw new ArgumentNullException("tempSensorGetter");

            // The cast yields null when the sensor is not an ITemperatureSensor, and
            // ReadFromDisplayInternal then throws on member access.
            _tempSensorGetter = () => tempSensorGetter.Invoke() as ITemperatureSensor;
        }

        /// <summary>
        /// Always returns true as there isn't a concept of writing to this property
        /// </summary>
        public override bool IsReadOnly => true;

        /// <summary>
        /// Gets the alarm state of the temperature sensor
        /// </summary>
        public AlarmState AlarmState
        {
            get { return _alarmState; }

            private set
            {
                ChangeAndNotify(ref _alarmState, value);
            }
        }

        /// <summary>
        /// Gets the actual temperature as measured by this temperature sensor.
        /// </summary>
        public float? CurrentTemperature
        {
            get { return _currentTemperature; }

            private set
            {
                // A HasValue property is derived from its nullable field, so it gets its own
                // notification whenever the field changes.
                if (ChangeAndNotify(ref _currentTemperature, value))
                    OnNamedPropertyChanged(nameof(CurrentTemperatureHasValue));
            }
        }

        /// <summary>
        /// Gets whether or not the current temperature could be read
        /// </summary>
        /// <remarks>Bindings behave better in XAML with this convenience helper property</remarks>
        public bool CurrentTemperatureHasValue => CurrentTemperature != null;

        /// <summary>
        /// Gets the maximum temperature as measured by this temperature sensor.
        /// </summary>
        public float? MaximumTemperature
        {
            get { return _maximumTemperature; }

            private set
            {
                if (ChangeAndNotify(ref _maximumTemperature, value))
                    OnNamedPropertyChanged(nameof(MaximumTemperatureHasValue));
            }
        }

        /// <summary>
        /// Gets whether or not the maximum temperature could be read
        /// </summary>
        /// <remarks>Bindings behave better in XAML with this convenience helper property</remarks>
        public bool MaximumTemperatureHasValue => MaximumTemperature != null;

        /// <summary>
        /// Gets the minimum temperature as measured by this temperature sensor.
        /// </summary>
        public float? MinimumTemperature
        {
            get { return _minimumTemperature; }

            private set
            {
                if (ChangeAndNotify(ref _minimumTemperature, value))
                    OnNamedPropertyChanged(nameof(MinimumTemperatureHasValue));
            }
        }

        /// <summary>
        /// Gets whether or not the minimum temperature could be read
        /// </summary>
        /// <remarks>Bindings behave better in XAML with this convenience helper property</remarks>
        public bool MinimumTemperatureHasValue => MinimumTemperature != null;

        /// <summary>
        /// Requests the temperature sensor to update its known temperatures
        /// </summary>
        protected override void UpdateInternal()
        {
            // Updating means re-reading the sensor, because this property has nothing to write.
            ReadFromDisplayInternal();
        }

        ///<inheritdoc cref="DisplayPropertyViewModel.ReadFromDisplayInternal"/>
        protected override void ReadFromDisplayInternal()
        {
            // The getter is called on each read, so a replaced sensor instance is picked up
            // instead of a cached one.
            var sensor = _tempSensorGetter();

            CurrentTemperature = sensor.CurrentTemperature;
            MaximumTemperature = sensor.MaximumTemperature;
            MinimumTemperature = sensor.MinimumTemperature;
            AlarmState = sensor.AlarmState;
        }
    }
}
