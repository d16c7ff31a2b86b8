using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using DisplayInfo.Protocols.Connections;
using DisplayInfo.Utilities;

namespace DisplayInfo.Protocols.Implementations
{
    /// <summary>
    /// Base of the displays reached over a link. <see cref="Connection"/> wraps the link so that
    /// a failure on it raises <see cref="ConnectionLost"/>; the link itself goes back to the
    /// connection manager through the display's messaging layer, and the manager closes it at
    /// the last release.
    /// </summary>
    public abstract class BaseDisplay
        : BaseDisposable, IDisplay
    {
        protected BaseDisplay(IConnection connection)
        {
            RawConnection = connection ?? throw new ArgumentNullException(nameof(connection));
            Connection = new MonitoredConnection(connection, this);
        }

        public event EventHandler ConnectionLost;

        public event PropertyChangedEventHandler PropertyChanged;

        public abstract DisplayType DisplayType { get; }

        public virtual IReadOnlyList<ISensor> Sensors => TemperatureSensors.Cast<ISensor>().Concat(Fans).ToList();

        public virtual IReadOnlyList<ITemperatureSensor> TemperatureSensors => new ITemperatureSensor[0];

        public virtual IReadOnlyList<IFanSensor> Fans => new IFanSensor[0];

        /// <summary>
        /// The link, reporting its failures to this display.
        /// </summary>
        protected IConnection Connection { get; }

        /// <summary>
        /// The link as acquired from the connection manager.
        /// </summary>
        protected IConnection RawConnection { get; }

        /// <summary>
        /// Called when the link fails: raises <see cref="ConnectionLost"/>.
        /// </summary>
        protected internal void CommunicationException(Exception exception)
        {
            if (IsDisposed)
                return;

            System.Diagnostics.Trace.WriteLine($"{GetType().Name}: connection lost: {exception.Message}");
            ConnectionLost?.Invoke(this, EventArgs.Empty);
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnNamedPropertyChanged(propertyName);
        }

        protected void OnNamedPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
