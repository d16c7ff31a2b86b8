/*
 * Defines the base contract all displays share: change notification, disposal, a connection-lost
 * event, the display type, and sensors, with temperature sensors and fans also offered as typed
 * lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DisplayInfo
{
    public interface IDisplay
        : INotifyPropertyChanged, IDisposable
    {
        event EventHandler ConnectionLost;

        bool IsDisposed { get; }

        DisplayType DisplayType { get; }

        IReadOnlyList<ISensor> Sensors { get; }

        IReadOnlyList<ITemperatureSensor> TemperatureSensors { get; }

        IReadOnlyList<IFanSensor> Fans { get; }
    }
}
