using System;
using System.Threading.Tasks;
using System.Windows;
using MahApps.Metro.Controls.Dialogs;

namespace Diagnostics.Dialogs
{
    /// <summary>
    /// Asks whether to create a full diagnostic snapshot, and whether to attach recent memory dumps to it.
    /// </summary>
    public partial class SaveDiagnosticSnapshotDialog
    {
        private readonly TaskCompletionSource<Tuple<bool, bool>> _buttonPress = new TaskCompletionSource<Tuple<bool, bool>>();

        public SaveDiagnosticSnapshotDialog(Window owningWindow, MetroDialogSettings settings)
            : base(owningWindow, settings)
        {
            InitializeComponent();
            DataContext = this;
            // A dialog closed without a button press creates nothing.
            Unloaded += (sender, e) => _buttonPress.TrySetResult(Tuple.Create(false, false));
        }

        /// <summary>
        /// Gets or sets the text above the choices.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Waits for the user's answer: whether to create the snapshot, and whether to attach memory dumps.
        /// </summary>
        public Task<Tuple<bool, bool>> WaitForButtonPressAsync()
        {
            return _buttonPress.Task;
        }

        private void OnAffirmative(object sender, RoutedEventArgs e)
        {
            _buttonPress.TrySetResult(Tuple.Create(true, AttachDumps.IsChecked == true));
        }

        private void OnNegative(object sender, RoutedEventArgs e)
        {
            _buttonPress.TrySetResult(Tuple.Create(false, false));
        }
    }
}
