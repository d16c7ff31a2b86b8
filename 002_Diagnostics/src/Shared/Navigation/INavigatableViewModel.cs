using System.Collections.Generic;

namespace Diagnostics.Shared.Navigation
{
    /// <summary>
    /// A page that the main window can navigate to.
    /// </summary>
    public interface INavigatableViewModel
    {
        /// <summary>
        /// Gets the page above this one, or null for a top-level page.
        /// </summary>
        INavigatableViewModel Parent { get; }

        /// <summary>
        /// Gets the pages below this one.
        /// </summary>
        IReadOnlyList<INavigatableViewModel> Children { get; }

        string NavigationName { get; }

        string NavigationSubheading { get; }

        /// <summary>
        /// Gets or sets whether this page is the one shown.
        /// </summary>
        bool IsCurrentView { get; set; }
    }
}
