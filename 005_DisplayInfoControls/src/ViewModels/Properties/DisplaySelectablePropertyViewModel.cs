using System;
using System.Collections.Generic;

namespace DisplayInfo.Controls.ViewModels.Properties
{
    /// <summary>
    /// Display property that requires the user to select a certain value from a predefined set of available values (e.g. picture mode, language" etc.)
    /// </summary>
    /// <typeparam name="T">The underlying type (Usually an enum type)</typeparam>
    public abstract class DisplaySelectablePropertyViewModel<T> : DisplayPropertyViewModel<T>
    {
        /// <summary>
        /// Gets a list of the values which can be selected from
        /// </summary>
        public abstract IReadOnlyList<T> AvailableValues { get; }

        /// <summary>
        /// Initializes a new instance of <see cref="DisplaySelectablePropertyViewModel{T}"/>
        /// </summary>
        /// <param name="propertyName">The name that shows up as the form label for this property</param>
        /// <param name="propertyChangedCallback">Callback which is called whenever our writing operation causes the display to change its property</param>
        protected DisplaySelectablePropertyViewModel(string propertyName, Action<DisplayPropertyViewModel> propertyChangedCallback) : base(propertyName, propertyChangedCallback)
        {
        }
    }
}
