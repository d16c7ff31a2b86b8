using System;
using System.ServiceModel;
using DisplayInfo.Controls.ViewModels;

namespace Diagnostics.ViewModels
{
    /// <summary>
    /// A view model for the error page.
    /// </summary>
    public sealed class ErrorViewModel : ViewModel
    {
        #region Fields

        private string _errorHeading;
        private string _errorSubheading;
        private string _errorText;
        private bool _showErrorInfoButtons;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructs a new error page view model.
        /// </summary>
        /// <param name="ex">The critical exception that caused the error.</param>
        public ErrorViewModel(Exception ex)
        {
            if (ex == null)
            {
                throw new ArgumentNullException(nameof(ex));
            }

            // The full exception, stack trace included, goes to trace output before the page text
            // is built, so the details are kept even when the page shows only a short message.
            System.Diagnostics.Trace.WriteLine("Launching error page for exception:");
            System.Diagnostics.Trace.WriteLine(ex.ToString());

            Exception = ex;
            BuildErrorDescrption();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the exception that caused the crash.
        /// </summary>
        public Exception Exception { get; }

        /// <summary>
        /// Gets or sets the error page's heading.
        /// </summary>
        public string ErrorHeading
        {
            get { return _errorHeading; }
            set { ChangeAndNotify(ref _errorHeading, value); }
        }

        /// <summary>
        /// Gets or sets the error page's subheading.
        /// </summary>
        public string ErrorSubheading
        {
            get { return _errorSubheading; }
            set { ChangeAndNotify(ref _errorSubheading, value); }
        }

        /// <summary>
        /// Gets or sets the error page's content.
        /// </summary>
        public string ErrorText
        {
            get { return _errorText; }
            set { ChangeAndNotify(ref _errorText, value); }
        }

        /// <summary>
        /// Gets or sets whether the nice error text and stack trace buttons should be shown.
        /// </summary>
        public bool ShowErrorInfoButtons
        {
            get { return _showErrorInfoButtons; }
            set { ChangeAndNotify(ref _showErrorInfoButtons, value); }
        }

        #endregion

        #region Private Methods

        private void BuildErrorDescrption()
        {
            // EndpointNotFoundException derives from CommunicationException, so it has to be
            // tested first or a failed connect would be shown as a lost connection.
            EndpointNotFoundException endpointEx = Exception as EndpointNotFoundException;
            CommunicationException commEx = Exception as CommunicationException;
            TimeoutException timeoutEx = Exception as TimeoutException;

            // Show info on what went wrong and how to solve it if possible.
            if (endpointEx != null)
            {
                ErrorHeading = "Failed to Connect";
                ErrorSubheading = "A problem occurred while trying to connect to the remote machine. No connection could be made.";
                ErrorText = "See the log for more information.";
                ShowErrorInfoButtons = false;
            }
            else if (commEx != null || timeoutEx != null)
            {
                ErrorHeading = "Lost Connection";
                ErrorSubheading = "A problem occurred while communicating with the server, and so the connection has been lost.";
                ErrorText = "See the log for more information.";
                ShowErrorInfoButtons = false;
            }
            else
            {
                // Only unexpected exceptions put their own message on the page and turn on the
                // info buttons.
                ErrorHeading = "An Error Occurred";
                ErrorSubheading = "An error has occurred which could not be recovered from.";
                ErrorText = Exception.Message;
                ShowErrorInfoButtons = true;
            }
        }

        #endregion
    }
}
