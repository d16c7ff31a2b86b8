/*
 * Holds the current value of one expected connection argument, which must be numeric or a string,
 * and builds a TextBox for editing it. The TextBox text binds to StringValue, which parses the
 * text into Value. Value checks the exact type, raises change notifications for both properties
 * and then calls the update callback.
 */
using DisplayInfo.Protocols;
using DisplayInfo.Utilities;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DisplayInfo.Controls.ViewModels
{
    internal sealed class ProtocolSpecificPropertyViewModel : ViewModel
    {
        #region private fields
        private readonly ExpectedConnectionArgument _connectionArgument;
        private readonly Action _onUpdate;
        private object _value;
        #endregion

        #region constructor
        public ProtocolSpecificPropertyViewModel(
            ExpectedConnectionArgument connectionArgument,
            Action onUpdate)
        {
            if (connectionArgument == null)
                throw new ArgumentNullException("connectionArgument");
            if (onUpdate == null)
                throw new ArgumentNullException("onUpdate");

            // Only numeric and string types are accepted, because BuildControl can only produce a
            // text editor for them.
            if (!connectionArgument.Type.IsNumericType() &&
                connectionArgument.Type != typeof(string))
                throw new ArgumentException("Can currently only handle numeric types and strings", "connectionArgument");

            this._connectionArgument = connectionArgument;
            this._onUpdate = onUpdate;

            // A string starts as an empty string rather than null, so that StringValue's ToString
            // call has a value to work on.
            this._value = connectionArgument.Type.IsNumericType() ?
                this.Type.GetDefaultValue() :
                (connectionArgument.Type == typeof(string)) ?
                string.Empty :
                this.Type.GetDefaultValue();

            this.EditorControl = BuildControl(this.Type);
        }
        #endregion

        #region public properties
        public string Name
        {
            get { return _connectionArgument.Name; }
        }

        public Type Type
        {
            get { return _connectionArgument.Type; }
        }

        public object Value
        {
            get
            {
                return _value;
            }

            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                // The type must match exactly, so boxing an int for a long argument is rejected
                // here.
                if (value.GetType() != this.Type)
                    throw new ArgumentException("Invalid type", "value");

                this.ChangeAndNotify(ref this._value, value, "Value");
                // StringValue is derived from Value, so it must also be notified for the TextBox
                // to show the new text.
                this.OnNamedPropertyChanged("StringValue");
                // The callback runs only after the new value is stored and both notifications have
                // been raised.
                _onUpdate.Invoke();
            }
        }

        public string StringValue
        {
            get { return this.Value.ToString(); }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                try
                {
                    this.Value = value.Parse(this.Type);
                }
                catch
                {
                    // A parse failure leaves Value unchanged. Re-notifying StringValue makes the
                    // binding read back the last valid value.
                    this.OnNamedPropertyChanged("StringValue");
                }
            }
        }

        public Control EditorControl { get; private set; }
        #endregion

        #region private methods
        private static Control BuildControl(Type type)
        {
            if (type.IsNumericType() ||
                type == typeof(string))
            {
                var textBox = new TextBox();

                textBox.SetBinding(
                    FrameworkElement.StyleProperty,
                    new Binding
                    {
                        Path = new PropertyPath("TextBoxStyle"),
                        Source = ThemeManager.Instance
                    });

                // No Source is set, so this path resolves against the TextBox's DataContext.
                // ValidatesOnExceptions turns the null check's exception into a validation error.
                textBox.SetBinding(
                    TextBox.TextProperty,
                    new Binding
                    {
                        Path = new PropertyPath("StringValue"),
                        ValidatesOnExceptions = true
                    });

                return textBox;
            }
            else
            {
                throw new InvalidOperationException("Unexpected protocol specific property type");
            }
        }
        #endregion
    }
}
