using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DisplayInfo.Controls.ViewModels.Properties;
using Xunit;

namespace DisplayInfo.Controls.Tests
{
    public class PropertyViewModelTests
    {
        [Fact]
        public void APropertyIsReadChangedAndAppliedThenReadBackFromTheDisplay()
        {
            using (var dummy = new DummyDisplay())
            {
                var changed = new List<DisplayPropertyViewModel>();
                var brightness = new DisplayBrightnessViewModel((IDisplayHasBrightness)dummy.Display, changed.Add);

                brightness.ReadFromDisplay();
                Assert.Equal(0.5f, brightness.Value);
                Assert.Empty(changed);

                brightness.Value = 0.8f;
                Assert.Same(brightness, Assert.Single(changed));
                brightness.WriteToDisplay();

                var readBack = new DisplayBrightnessViewModel((IDisplayHasBrightness)dummy.Display, null);
                readBack.ReadFromDisplay();
                Assert.Equal(0.8f, readBack.Value);
                Assert.Throws<ArgumentOutOfRangeException>(() => readBack.Value = 1.5f);

                // Through the read-only interface nothing is written.
                var readOnly = new DisplayBrightnessViewModel((IDisplayHasReadOnlyBrightness)dummy.Display, null);
                Assert.True(readOnly.IsReadOnly);
                readOnly.Value = 0.1f;
                readOnly.WriteToDisplay();
                Assert.Equal(0.8f, ((IDisplayHasBrightness)dummy.Display).Brightness);
            }
        }

        [Fact]
        public void EachNewPowerStateIsReportedOnceAndFollowsTheDisplay()
        {
            using (var dummy = new DummyDisplay())
            {
                var reported = new List<PowerState>();
                var powerState = new DisplayPowerStateViewModel((IDisplayHasPowerState)dummy.Display, null, reported.Add) { IsAutoUpdate = true };

                powerState.ReadFromDisplay();
                powerState.ReadFromDisplay();
                Assert.Equal(new List<PowerState> { PowerState.On }, reported);
                Assert.Equal("On", powerState.TranslatedValues.Single(value => (PowerState)value.Value == PowerState.On).Display);

                powerState.Value = PowerState.Standby;
                powerState.WriteToDisplay();
                powerState.DisplayPropertyChanged(nameof(IDisplayHasPowerState.PowerState));
                Assert.Equal(new List<PowerState> { PowerState.On, PowerState.ShuttingDown }, reported);
            }
        }

        [Fact]
        public void ASensorRowShowsTheSensorsAlarmState()
        {
            using (var dummy = new DummyDisplay())
            {
                int index = dummy.Display.Sensors.ToList().FindIndex(sensor => sensor is ITemperatureSensor);
                var sensorRow = new DisplayTemperatureSensorViewModel(() => dummy.Display.Sensors[index], null);
                var sensor = (ITemperatureSensor)dummy.Display.Sensors[index];

                // Clear of the Dummy's sensor updates (at connection, then every 5 s).
                Thread.Sleep(1000);
                sensorRow.ReadFromDisplay();

                Assert.Equal(sensor.Name, sensorRow.PropertyName);
                Assert.Equal(sensor.CurrentTemperature, sensorRow.CurrentTemperature);
                Assert.Equal(sensor.AlarmState, sensorRow.AlarmState);
                Assert.NotEqual(AlarmState.None, sensorRow.AlarmState);
            }
        }
    }
}
