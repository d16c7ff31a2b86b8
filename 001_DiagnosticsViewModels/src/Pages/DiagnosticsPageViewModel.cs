/*
 * Base class for the diagnostics pages. Subclasses supply the alarm source, the validity flag and
 * the navigation name. Parent, Children and subheading default to none, an empty list and an empty
 * string. IsCurrentView raises a change notification.
 */
using System.Collections.Generic;
using Diagnostics.Shared.Alarms;
using Diagnostics.Shared.Navigation;

namespace Diagnostics.ViewModels.Pages
{
    public abstract class DiagnosticsPageViewModel : DiagnosticsViewModel, IAlarmSource, INavigatableViewModel
    {
        private bool _isCurrentView;

        public abstract Sdk.Alarms.AlarmSource AlarmSource { get; }
        public abstract bool HasValidInformation { get; }

        public abstract string NavigationName { get; }
        /// <summary>
        /// Null marks a top-level page. Subclasses such as the chassis detail page override it.
        /// </summary>
        public virtual INavigatableViewModel Parent { get { return null; } }
        /// <summary>
        /// A new empty list is returned on every read, for pages with no child pages.
        /// </summary>
        public virtual IReadOnlyList<INavigatableViewModel> Children { get { return new List<INavigatableViewModel>(); } }
        public virtual string NavigationSubheading { get { return string.Empty; } }

        public bool IsCurrentView
        {
            get { return _isCurrentView; }
            set { ChangeAndNotify(ref _isCurrentView, value, "IsCurrentView"); }
        }
    }
}
