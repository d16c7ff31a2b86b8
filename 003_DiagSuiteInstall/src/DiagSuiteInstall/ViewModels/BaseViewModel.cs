using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DiagSuiteInstall.ViewModels
{
	/// <summary>
	/// Base class of the view models: notifies the bindings of property changes.
	/// </summary>
	public abstract class BaseViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Sets the field and raises <see cref="PropertyChanged"/> when the value changed.
		/// </summary>
		/// <param name="field">The backing field.</param>
		/// <param name="value">The new value.</param>
		/// <param name="propertyName">The name of the property.</param>
		/// <returns><c>true</c> if the value changed; otherwise, <c>false</c>.</returns>
		protected bool ChangeAndNotify<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(field, value))
				return false;

			field = value;
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
			return true;
		}
	}
}
