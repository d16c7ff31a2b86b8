using DisplayInfo.Utilities;

namespace DisplayInfo.Controls.ViewModels
{
    /// <summary>Provides a base for a view model.</summary>
    public abstract class ViewModel : Notifiable
    {
        /// <summary>Protected constructor for the ViewModel class.</summary>
        protected ViewModel() { }
    }
}
