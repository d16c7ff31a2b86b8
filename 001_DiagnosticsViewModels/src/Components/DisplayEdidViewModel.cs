/*
 * Holds a display's identification and mode data for binding and validation. It copies the data
 * from a DisplayEdid once at construction or repeatedly through OnDiagnosticsUpdated. Scalar
 * values pass through ChangeAndNotify setters. The supported-mode list lives in one collection
 * that is refilled in place rather than replaced. Validation setup registers the four exposed
 * values by name.
 */
using System;
using System.Collections.ObjectModel;
using Diagnostics.Inspectors.Edid;
using Diagnostics.Inspectors.Shared;
using Diagnostics.Shared.Validation;

namespace Diagnostics.ViewModels.Components
{
    public sealed class DisplayEdidViewModel
        : ValidatableViewModel
    {
        private string _displayName;
        private string _displaySerial;
        private DisplayMode _preferredMode;

        public DisplayEdidViewModel()
        {
            // Starts with a default-constructed preferred mode and an empty collection, so a view
            // bound before any data arrives still has objects to read.
            _preferredMode = new DisplayMode();
            SupportedModes = new ObservableCollection<DisplayMode>();
        }

        public DisplayEdidViewModel(DisplayEdid edid)
        {
            if (edid == null)
                throw new ArgumentNullException(nameof(edid));

            _displayName = edid.DisplayName;
            _displaySerial = edid.DisplaySerial;
            _preferredMode = edid.RecommendedMode;
            // Copies the source sequence into a new collection. Later updates reuse this instance,
            // so code holding it keeps seeing the current contents.
            SupportedModes = new ObservableCollection<DisplayMode>(edid.SupportedModes);
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { this.ChangeAndNotify(ref _displayName, value); }
        }

        public string DisplaySerial
        {
            get { return _displaySerial; }
            set { this.ChangeAndNotify(ref _displaySerial, value); }
        }

        public DisplayMode PreferredMode
        {
            get { return _preferredMode; }
            set { this.ChangeAndNotify(ref _preferredMode, value); }
        }

        /// <summary>
        /// Get-only, so the collection created in a constructor is the one that observers keep for
        /// the object's whole lifetime.
        /// </summary>
        public ObservableCollection<DisplayMode> SupportedModes { get; }

        public void OnDiagnosticsUpdated(DisplayEdid edid)
        {
            if (edid == null)
                throw new ArgumentNullException(nameof(edid));

            DisplayName = edid.DisplayName;
            DisplaySerial = edid.DisplaySerial;
            PreferredMode = edid.RecommendedMode;

            // The collection is cleared and refilled item by item because the property has no
            // setter. Observers see a reset followed by one addition per mode.
            SupportedModes.Clear();
            // ReSharper disable once LoopCanBeConvertedToQuery
            foreach (var item in edid.SupportedModes)
            {
                SupportedModes.Add(item);
            }
        }

        #region Validation Setup

        protected override void SetupValidationRulesOverride()
        {
            // These names are string literals rather than nameof, so renaming a property means
            // editing these strings too.
            AddValidatedField("DisplayName");
            AddValidatedField("DisplaySerial");
            AddValidatedField("PreferredMode");
            AddValidatedField("SupportedModes");
        }

        #endregion
    }
}
