using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;
using DisplayInfo.Controls.Commands;
using Xunit;

namespace DisplayInfo.Controls.Tests
{
    public class TranslationAndCommandTests
    {
        [Fact]
        public void ACultureWithoutItsOwnFileFallsBackToTheDefaultTranslations()
        {
            var manager = TranslationManager.Instance;
            var previous = manager.CurrentCulture;
            var changes = new List<CultureInfo>();
            EventHandler<CultureInfo> onChanged = (sender, culture) => changes.Add(culture);
            manager.CultureChanged += onChanged;
            try
            {
                manager.CurrentCulture = new CultureInfo("de-DE");

                Assert.Equal("de-DE", Assert.Single(changes).Name);
                Assert.Equal("Apply", manager.GetString("DefaultApplyButtonText"));
                Assert.Equal("Energy Saving Automatic", manager.GetString(DisplayPowerLevel.EnergySaving_Automatic));
                Assert.Throws<KeyNotFoundException>(() => manager.GetString("NoSuchKey"));
            }
            finally
            {
                manager.CultureChanged -= onChanged;
                manager.CurrentCulture = previous;
            }
        }

        [Fact]
        public void ANullParameterIsAcceptedOnlyByACommandMadeWithAcceptsNull()
        {
            var executed = new List<string>();
            // Called as WPF calls a command, through ICommand.
            ICommand accepting = new RelayCommand<string>(executed.Add, acceptsNull: true);
            ICommand refusing = new RelayCommand<string>(executed.Add);

            Assert.True(accepting.CanExecute(null));
            accepting.Execute(null);
            Assert.False(refusing.CanExecute(null));
            refusing.Execute(null);

            Assert.Equal(new string[] { null }, executed);
        }
    }
}
