using System;
using System.Linq;
using System.Windows.Controls;
using Diagnostics.Model;

namespace Diagnostics.BackpanelPrinter.Views
{
    /// <summary>
    /// The back panel of a system: each chassis with the cards in its slots and their outputs, inputs or ports.
    /// </summary>
    public partial class BackpanelPrinterWindow
    {
        public BackpanelPrinterWindow(SystemDiagnostics diagnostics)
        {
            if (diagnostics == null)
                throw new ArgumentNullException(nameof(diagnostics));

            InitializeComponent();

            var deviceTree = diagnostics.DeviceTree;
            BackPanel.ItemsSource = deviceTree.Chassis.Select(chassis => new
            {
                chassis.Name,
                Cards = deviceTree.Cards.Where(card => card.Chassis?.Index == chassis.Index).OrderBy(card => card.SlotIndex).ToList()
            }).ToList();
        }

        /// <summary>
        /// Prints the back panel on the default printer.
        /// </summary>
        public void PrintBackPanel()
        {
            new PrintDialog().PrintVisual(BackPanel, Title);
        }
    }
}
