using System;
using System.Threading.Tasks;

namespace Diagnostics.Shared.Services
{
    /// <summary>
    /// Asks the user through dialogs.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Sets the window that dialogs are shown over.
        /// </summary>
        void RegisterContext(object context);

        bool SaveMemoryDump(out string memoryDumpFileName);

        /// <summary>
        /// Returns whether to create the snapshot, and whether to attach memory dumps.
        /// </summary>
        Task<Tuple<bool, bool>> PromptToSaveDiagnosticSnapshot();

        Task SavingSnapshotProgressDialog(Action saveSnapshotAction);

        Task PromptFailedToCreateMemoryDump();

        /// <summary>
        /// Returns true when the user chooses to stay.
        /// </summary>
        Task<bool> PromptToQuit();

        /// <summary>
        /// Returns true when the user chooses to stay.
        /// </summary>
        Task<bool> PromptToQuitAsClient();

        /// <summary>
        /// Returns true when the user chooses to stay.
        /// </summary>
        Task<bool> PromptToQuitAsServer();

        Task<bool> PromptToDeleteSnapshot();

        Task<bool> PromptToCreateSnapshot();

        Task<bool> PromptToDisableRule();
    }
}
