using System;

namespace DisplayInfo.Controls.ViewModels.Properties
{
    /// <summary>
    /// Display property for a display's fan(s)
    /// </summary>
    [DisplayPropertyViewModel(typeof(IFanSensor))]
    public sealed class DisplayFanSensorViewModel : DisplayPropertyViewModel
    {
        private readonly Func<IFanSensor> _fanSensorGetter;
        private bool _isSpinning;
        private float? _rpm;
        private AlarmState _alarmState;

        /// <summary>
        /// Initializes a new instance of <see cref="DisplayFanSensorViewModel"/>
        /// </summary>
        /// <param name="fanSensorGetter">Callback to a function which returns the display's fan sensor instance</param>
        /// <param name="propertyChangedCallback">Callback which is invoked when the value of this property changes.</param>
        public DisplayFanSensorViewModel(Func<ISensor> fanSensorGetter, Action<DisplayPropertyViewModel> propertyChangedCallback) : base(fanSensorGetter.Invoke()?.Name ?? "Unknown", propertyChangedCallback)
        {
            if (fanSensorGetter == null)
                throw new ArgumentNullException("fanSensorGetter");

            _fanSensorGetter = () => fanSensorGetter.Invoke() as IFanSensor;
        }

        /// <summary>
        /// Always returns true as there isn't a concept of writing to this property
        /// </summary>
        public override bool IsReadOnly => true;

        /// <summary>
        /// Gets the alarm state of the fan sensor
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
        /// Gets whether the fan is spinning
        /// </summary>
        public bool IsSpinning
        {
            get { return _isSpinning; }

            private set
            {
                ChangeAndNotify(ref _isSpinning, value);
            }
        }

        /// <summary>
        /// Gets the fan's speed in revolutions per minute (null when the display does not report it)
        /// </summary>
        public float? Rpm
        {
            get { return _rpm; }

            private set
            {
                ChangeAndNotify(ref _rpm, value);
            }
        }

        /// <summary>
        /// Requests the fan sensor to update its known state
        /// </summary>
        protected override void UpdateInternal()
        {
            ReadFromDisplayInternal();
        }

        ///<inheritdoc cref="DisplayPropertyViewModel.ReadFromDisplayInternal"/>
        protected override void ReadFromDisplayInternal()
        {
            var sensor = _fanSensorGetter();

            IsSpinning = sensor.IsSpinning;
            Rpm = sensor.Rpm;
            AlarmState = sensor.AlarmState;
        }
    }
}
