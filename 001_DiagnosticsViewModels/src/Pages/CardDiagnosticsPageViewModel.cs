/*
 * Base for card pages. The constructor throws ArgumentNullException on a null snapshot and
 * otherwise copies the card name, chassis index and slot index from it. Subclasses state whether
 * the card is known.
 */
using System;
using Diagnostics.Model;

namespace Diagnostics.ViewModels.Pages
{
    /// <summary>
    /// The base <see cref="DiagnosticsPageViewModel"/> intended for reporting card diagnostics.
    /// </summary>
    public abstract class CardDiagnosticsPageViewModel : DiagnosticsPageViewModel
    {
        #region Diagnostics
        public abstract bool IsKnownCard { get; }
        #endregion

        #region Properties
        public string CardName { get; }

        public int ChassisIndex { get; }

        /// <summary>
        /// Chassis indices are shown one-based; for example, 0 is shown as 1.
        /// </summary>
        public int ChassisDisplayIndex { get { return this.ChassisIndex + 1; } }

        public int SlotIndex { get; }

        /// <summary>
        /// Unlike ChassisDisplayIndex, the slot index is shown unchanged.
        /// </summary>
        public int SlotDisplayIndex { get { return this.SlotIndex; } }
        #endregion

        protected CardDiagnosticsPageViewModel(CardDiagnostics diagnostics)
        {
            if (diagnostics == null)
            {
                throw new ArgumentNullException(nameof(diagnostics));
            }

            this.CardName = diagnostics.CardName;
            this.ChassisIndex = diagnostics.Chassis.Index;
            this.SlotIndex = diagnostics.SlotIndex;
        }
    }
}
