using System;
using System.Windows;

namespace DisplayInfo.Controls.Example
{
    /// <summary>
    /// Shows the properties of one display in a <see cref="DisplayPropertiesList"/>:
    ///     DisplayInfo.Controls.Example [&lt;display connection string naming its protocol&gt;]
    /// (a Dummy display by default).
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly DisplayConnectionManager _manager = new DisplayConnectionManager();

        public MainWindow()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            Closed += (sender, e) =>
            {
                Properties.Display?.Dispose();
                _manager.Dispose();
            };
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            string[] args = Environment.GetCommandLineArgs();
            string connectionString = args.Length > 1 ? args[1] : "Protocol=Dummy;Host=127.0.0.1;Port=1000";
            try
            {
                Properties.Display = await _manager.ConnectToDisplayAsync(connectionString);
            }
            catch (Exception ex)
            {
                Properties.ConnectionFailureMessage = ex.Message;
            }
        }

        private void OnConnectionError(object sender, RoutedEventArgs e)
        {
            Title = "DisplayInfo.Controls example (connection lost)";
        }
    }
}
