/*
 * Shows the diagnostic suite's prompts to the user: a Windows Forms save-file dialog for memory
 * dumps, and MahApps Metro dialogs (a custom snapshot dialog, an indeterminate progress dialog and
 * message boxes) shown through the injected IDialogCoordinator. Every Metro call passes the object
 * last stored by RegisterContext, which is null until that method is called, so the hosting
 * context should be registered before any prompt is shown. Yes/no prompts turn the coordinator's
 * result into a bool by comparing it with MessageDialogResult.Affirmative, whatever text that
 * button carries.
 */
namespace Diagnostics.Services.Implementations
{
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Forms;
    using Diagnostics.Dialogs;
    using MahApps.Metro.Controls.Dialogs;
    using DisplayInfo.Utilities;
    using Diagnostics.Shared.Services;
    using Application = System.Windows.Application;
    using MessageBox = System.Windows.Forms.MessageBox;

    public sealed class DialogService : BaseDisposable, IDialogService
    {
        /// <summary>
        /// Replaced on each RegisterContext call; prompts started afterwards use the newest value.
        /// </summary>
        private object _context;
        private readonly IDialogCoordinator _dialogCoordinator;

        public DialogService(IDialogCoordinator dialogCoordinator)
        {
            // Rejecting null here lets every prompt dereference the coordinator without further
            // checks.
            if (dialogCoordinator == null)
            {
                throw new ArgumentNullException("dialogCoordinator");
            }

            _dialogCoordinator = dialogCoordinator;
        }

        public void RegisterContext(object context)
        {
            _context = context;
        }

        /// <summary>
        /// Modal Windows Forms dialog that blocks the calling thread; the path is returned only on
        /// OK, and any other result yields null and false.
        /// </summary>
        public bool SaveMemoryDump(out string memoryDumpFileName)
        {
            var saveFileDialog = new SaveFileDialog
            {
                Filter = "Memory Dump Files (*.dmp)|*.dmp|All Files (*.*)|*.*",
                OverwritePrompt = true,
                RestoreDirectory = true
            };

            // OverwritePrompt asks before an existing file is replaced, and RestoreDirectory puts
            // the process's current directory back after the dialog closes.
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                memoryDumpFileName = saveFileDialog.FileName;
                return true;
            }

            memoryDumpFileName = null;
            return false;
        }

        /// <summary>
        /// The tuple comes straight from SaveDiagnosticSnapshotDialog.WaitForButtonPressAsync, so
        /// that dialog defines what its two flags mean.
        /// </summary>
        public async Task<Tuple<bool, bool>> PromptToSaveDiagnosticSnapshot()
        {
            var dialogSettings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "CREATE SNAPSHOT",
                NegativeButtonText = "CANCEL",
                SuppressDefaultResources = true,
                CustomResourceDictionary = App.Current.Resources
            };

            // Unlike the message prompts, these settings suppress the library's default resources
            // and rely only on the application's resource dictionary.
            var dialog = new SaveDiagnosticSnapshotDialog(null, dialogSettings)
            {
                Title = "Are you sure you want to create a full diagnostic snapshot?",
                Message = "This may take several minutes and will generate a significantly larger snapshot file than a normal system snapshot. Additionally you may attach recent memory dumps to help our engineers diagnose internal driver issues."
            };

            // The dialog is shown and hidden over the registered context, as every other prompt is.
            await this._dialogCoordinator.ShowMetroDialogAsync(_context, dialog);
            // The dialog is hidden only after a button press has produced the result, so it stays
            // on screen for the whole wait.
            var result = await dialog.WaitForButtonPressAsync();
            // Awaiting the hide before returning means the caller resumes with the dialog already
            // removed.
            await this._dialogCoordinator.HideMetroDialogAsync(_context, dialog);
            return result;
        }

        public async Task SavingSnapshotProgressDialog(Action saveSnapshotAction)
        {
            // Not cancelable and shown without animation, so the user cannot dismiss it while the
            // save runs.
            var progressDialog = await this._dialogCoordinator.ShowProgressAsync(
                this._context, 
                "Saving Snapshot", 
                "Collecting information and saving snapshot file...",
                isCancelable: false,
                settings: new MetroDialogSettings
                {
                    AnimateShow = false
                });

            // Indeterminate because the action has no way to report progress to the dialog.
            progressDialog.SetIndeterminate();

            try
            {
                // Task.Run executes the action on a thread-pool thread so the UI stays responsive;
                // the action therefore runs off the UI thread.
                await Task.Run(saveSnapshotAction);
            }
            finally
            {
                // In finally so the dialog closes even when the action throws; the exception then
                // reaches the caller after the close.
                await progressDialog.CloseAsync();
            }
        }

        /// <summary>
        /// Returns the coordinator's task without awaiting it; with the Affirmative style only the
        /// OK button is offered.
        /// </summary>
        public Task PromptFailedToCreateMemoryDump()
        {
            var settings = new MetroDialogSettings
            {
                AffirmativeButtonText = "OK",
                CustomResourceDictionary = Application.Current.Resources
            };

            return _dialogCoordinator.ShowMessageAsync(
                _context,
                "Failed To Create Diagnostic Dump",
                "An error occurred while trying to save a diagnostic dump. No file has been written.",
                MessageDialogStyle.Affirmative, 
                settings);
        }

        public async Task<bool> PromptToQuit()
        {
            var settings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "CANCEL",
                NegativeButtonText = "EXIT",
                CustomResourceDictionary = Application.Current.Resources
            };

            var result = await _dialogCoordinator.ShowMessageAsync(
                _context,
                "Do you want to exit?",
                "Are you sure you want to exit the diagnostic suite?",
                MessageDialogStyle.AffirmativeAndNegative, 
                settings);
            // The Affirmative button is labelled CANCEL, so true means the user chose to stay;
            // pressing EXIT gives Negative and therefore false, as does any other result.
            return result == MessageDialogResult.Affirmative;
        }

        /// <summary>
        /// Same mapping as PromptToQuit: true means stay, false means exit; only the warning about
        /// losing the server connection differs.
        /// </summary>
        public async Task<bool> PromptToQuitAsClient()
        {
            var settings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "CANCEL",
                NegativeButtonText = "EXIT",
                CustomResourceDictionary = Application.Current.Resources
            };

            var result = await _dialogCoordinator.ShowMessageAsync(
                _context,
                "Do you want to exit?",
                "Are you sure you want to exit the diagnostic suite? If you close now you will lose connection to the server, you can alternatively minimise the window to return it to the system tray.",
                MessageDialogStyle.AffirmativeAndNegative,
                settings);
            // For example, pressing EXIT returns false, which the caller reads as permission to
            // close.
            return result == MessageDialogResult.Affirmative;
        }

        /// <summary>
        /// Same mapping again (true means stay); the message warns that viewers will be
        /// disconnected.
        /// </summary>
        public async Task<bool> PromptToQuitAsServer()
        {
            var settings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "CANCEL",
                NegativeButtonText = "EXIT",
                CustomResourceDictionary = Application.Current.Resources
            };

            var result = await _dialogCoordinator.ShowMessageAsync(
                _context,
                "Do you want to exit?",
                "Are you sure you want to exit the diagnostic suite? If you close now all viewers will be disconnected, you can alternatively minimise the window to return it to the system tray.",
                MessageDialogStyle.AffirmativeAndNegative,
                settings);
            return result == MessageDialogResult.Affirmative;
        }

        /// <summary>
        /// Here the Affirmative button is the destructive action, so true means delete, the
        /// opposite sense from the quit prompts.
        /// </summary>
        public async Task<bool> PromptToDeleteSnapshot()
        {
            var settings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "DELETE SNAPSHOT",
                NegativeButtonText = "CANCEL",
                CustomResourceDictionary = Application.Current.Resources
            };

            var result = await _dialogCoordinator.ShowMessageAsync(
                _context,
                "Do you want to delete this snapshot?",
                "Are you sure you want to delete the current historic system snapshot? This operation cannot be undone.",
                MessageDialogStyle.AffirmativeAndNegative,
                settings);
            // Pressing CANCEL gives Negative and so false, leaving the snapshot untouched.
            return result == MessageDialogResult.Affirmative;
        }

        /// <summary>
        /// True means the user confirmed creating the snapshot; CANCEL or any other result gives
        /// false.
        /// </summary>
        public async Task<bool> PromptToCreateSnapshot()
        {
            var settings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "CREATE SNAPSHOT",
                NegativeButtonText = "CANCEL",
                CustomResourceDictionary = Application.Current.Resources
            };

            var result = await _dialogCoordinator.ShowMessageAsync(
                _context,
                "Do you want to create a snapshot?",
                "Are you sure you want to create a new historic system snapshot?",
                MessageDialogStyle.AffirmativeAndNegative,
                settings);
            return result == MessageDialogResult.Affirmative;
        }

        /// <summary>
        /// True means the user confirmed disabling the rule; CANCEL gives Negative and therefore
        /// false.
        /// </summary>
        public async Task<bool> PromptToDisableRule()
        {
            var settings = new MetroDialogSettings()
            {
                AffirmativeButtonText = "DISABLE RULE",
                NegativeButtonText = "CANCEL",
                CustomResourceDictionary = Application.Current.Resources
            };

            var result = await _dialogCoordinator.ShowMessageAsync(
                _context,
                "Are you sure you want to disable this validation rule?",
                "Disabling this validation rule will mean it will no longer be raised as a problem either in the Diagnostic Suite or other applications that listen for problems from this system. To re-enable this validation rule you will need to go into the settings pane and ensure the rule is set to enabled. Are you sure you want to disable this rule?",
                MessageDialogStyle.AffirmativeAndNegative,
                settings);
            return result == MessageDialogResult.Affirmative;
        }
    }
}
