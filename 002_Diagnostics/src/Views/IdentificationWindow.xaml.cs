using System.Drawing;
using System.Windows;
using Diagnostics.Inspectors.GraphicsCards;

namespace Diagnostics.Views
{
    /// <summary>
    /// A borderless window over one desktop rectangle of an output, naming the output.
    /// </summary>
    public partial class IdentificationWindow : Window
    {
        public IdentificationWindow(OutputDiagnostics outputDiagnostics, Rectangle rectangle)
        {
            InitializeComponent();

            OutputDiagnostics = outputDiagnostics;
            Left = rectangle.Left;
            Top = rectangle.Top;
            Width = rectangle.Width;
            Height = rectangle.Height;
            Caption.Text = string.Format("Output {0} {1}", outputDiagnostics.Index + 1, outputDiagnostics.PortName);
        }

        /// <summary>
        /// Gets the output this window identifies.
        /// </summary>
        public OutputDiagnostics OutputDiagnostics { get; }
    }
}
