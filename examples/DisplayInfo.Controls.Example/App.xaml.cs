using System.Windows;

namespace DisplayInfo.Controls.Example
{
    public partial class App : Application
    {
    }
}
