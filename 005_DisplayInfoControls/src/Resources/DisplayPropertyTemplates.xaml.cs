using System.Windows;

namespace DisplayInfo.Resources
{
    /// <summary>
    /// The templates of the display property rows (DefaultPropertyTemplate and one per property view model).
    /// </summary>
    public partial class DisplayPropertyTemplates : ResourceDictionary
    {
        /// <summary>
        /// Initializes a new instance of the DisplayPropertyTemplates class.
        /// </summary>
        public DisplayPropertyTemplates()
        {
            InitializeComponent();
        }
    }
}
