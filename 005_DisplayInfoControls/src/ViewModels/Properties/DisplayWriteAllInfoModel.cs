using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Windows.Input;
using DisplayInfo.Resources;

namespace DisplayInfo.Controls.ViewModels.Properties
{
    /// <summary>
    /// <see cref="DisplayPropertyViewModel"/> for writing all of a display's information to a file
    /// </summary>
    [DisplayPropertyViewModel(typeof(IDisplayHasWriteAllInfo))]
    [SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces", Justification = "ICommand is the Microsoft's name for this for some reason")]
    public sealed class DisplayWriteAllInfoModel : DisplayPropertyViewModel, ICommand
    {
        private readonly IDisplayHasWriteAllInfo _displayHasWriteAllInfo;

        /// <summary>
        /// Initializes a new instance of <see cref="DisplayWriteAllInfoModel"/>
        /// </summary>
        /// <param name="display">The display instance</param>
        /// <param name="propertyChangedCallback">The callback invoked when our value changes</param>
        public DisplayWriteAllInfoModel(IDisplayHasWriteAllInfo display, Action<DisplayPropertyViewModel> propertyChangedCallback) : base(TranslationManager.Instance.GetString("WriteAllInfoPropertyTitle"), propertyChangedCallback)
        {
            if (display == null)
                throw new ArgumentNullException("display");

            _displayHasWriteAllInfo = display;
        }

        /// <summary>
        /// This event is never fired as our control can technically always be executed
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "CanExecuteChanged is always true")]
        public event EventHandler CanExecuteChanged
        {
            // The accessors are empty because CanExecute is constant, so WPF never needs to
            // re-query it.
            add
            {

            }

            remove
            {

            }
        }

        /// <summary>
        /// This property is not read-only, so the command stays usable in the UI.
        /// </summary>
        public override bool IsReadOnly => false;

        ///<inheritdoc cref="ICommand.CanExecute(object)"/>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        ///<inheritdoc cref="ICommand.Execute(object)"/>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Windows.Forms.MessageBox.Show(System.String)", Justification = "Will be translated later")]
        public void Execute(object parameter)
        {
            // The dialog is disposed after use.
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
                // FilterIndex is 1-based; 0 is treated as the first filter, the txt one.
                dialog.FilterIndex = 0;
                dialog.RestoreDirectory = true;

                // Cancelling the dialog writes nothing and shows no message.
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    _displayHasWriteAllInfo.WriteAllInfo(dialog.FileName);

                    // The message is shown only after WriteAllInfo returns; any exception it
                    // throws skips the message.
                    System.Windows.Forms.MessageBox.Show("Information written!");
                }
            }
        }
    }
}
