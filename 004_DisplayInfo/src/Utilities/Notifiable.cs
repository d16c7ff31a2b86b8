using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DisplayInfo.Utilities
{
    /// <summary>
    /// Base for objects that report property changes through <see cref="INotifyPropertyChanged"/>.
    /// </summary>
    public abstract class Notifiable
        : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value and raises <see cref="PropertyChanged"/> when it differs from the
        /// field; returns true when it changed.
        /// </summary>
        protected bool ChangeAndNotify<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnNamedPropertyChanged(propertyName);
            return true;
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
