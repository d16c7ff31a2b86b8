using System;
using System.IO;
using Diagnostics.Shared.Services;
using Diagnostics.Shared.Utilities;
using Diagnostics.Shared.Validation.Rules;

namespace Diagnostics.Services.Implementations
{
    /// <summary>
    /// Defines a settings service that manages reading/writing settings to an embedded
    /// XML file on disk. This is the de-facto implementation used by the client.
    /// </summary>
    public sealed class DiskSettingsService : ISettingsService
    {
        private readonly String _filePath;
        private TimeSpan _refreshDelay;
        private ValidationRuleBase _validationRuleBase;

        public DiskSettingsService(String settingsFilePath)
        {
            if (String.IsNullOrEmpty(settingsFilePath))
                throw new ArgumentNullException(nameof(settingsFilePath));

            _filePath = settingsFilePath;
            // Two seconds is the starting delay; it is kept in memory only and never saved to the
            // file.
            _refreshDelay = TimeSpan.FromSeconds(2);
          
            // Any error reading or parsing the file, including a missing file, falls back to the
            // default rules without being reported.
            try
            {
                var database = XmlSerializationUtilities.FromFile<ValidationRuleDatabase>(settingsFilePath);
                _validationRuleBase = new ValidationRuleBase(database);
            }
            catch
            {
                // in case some problem occurs loading the settings file
                // fallback to using a new instance
                _validationRuleBase = ValidationRuleBase.CreateDefaults();
            }
        }

        /// <summary>
        /// Create an instance of the settings service, using the default correct
        /// file paths for Windows via special folders.
        /// </summary>
        public static DiskSettingsService Create()
        {
            // This file lives in local application data, while snapshots are kept under roaming
            // application data.
            return new DiskSettingsService(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"SettingsDatabase.xml"));
        }

        #region Methods

        /// <summary>
        /// Get the refresh delay for all diagnostics (how quickly they should update).
        /// </summary>
        public TimeSpan GetRefreshDelay()
        {
            return _refreshDelay;
        }

        /// <summary>
        /// Set the refresh delay for all diagnostics (how quickly they should update).
        /// </summary>
        public void SetRefreshDelay(TimeSpan newRefreshDelay)
        {
            _refreshDelay = newRefreshDelay;
        }

        /// <summary>
        /// Get the validation rule base for all active diagnostics (which contains all rules).
        /// </summary>
        public ValidationRuleBase GetValidationRuleBase()
        {
            return _validationRuleBase;
        }

        /// <summary>
        /// Sets a new validation rule base instance as the one to use, and saves that
        /// instance to disk.
        /// </summary>
        public void SetValidationRuleBase(ValidationRuleBase newRuleBase)
        {
            // The new rules are kept in memory before saving, so if writing fails they still apply
            // for this session but are lost on restart.
            _validationRuleBase = newRuleBase;
            XmlSerializationUtilities.ToFile(_validationRuleBase.CreateDatabase(), _filePath);
        }
        #endregion
    }
}
