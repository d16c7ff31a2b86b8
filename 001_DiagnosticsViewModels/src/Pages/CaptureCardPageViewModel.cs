/*
 * Builds the top page for all capture cards. It collects every capture card in the device tree and
 * orders them by the Index of each card's first input. It then creates one card page per card,
 * passing the card's position, and flattens all cards' inputs into one list sorted by input Index.
 * Updates are forwarded card by card, and validation registers every card and every input as named
 * children in two groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Diagnostics.Model;
using Diagnostics.Sdk.Alarms;
using Diagnostics.Shared.Navigation;

namespace Diagnostics.ViewModels.Pages
{
    /// <summary>
    /// The <see cref="DiagnosticsPageViewModel"/> used for reporting capture card diagnostics.
    /// </summary>
    public sealed class CaptureCardPageViewModel : DiagnosticsPageViewModel
    {
        public CaptureCardPageViewModel(SystemDeviceTreeDiagnostics deviceTreeDiagnostics)
        {
            if (deviceTreeDiagnostics == null)
            {
                throw new ArgumentNullException(nameof(deviceTreeDiagnostics));
            }

            // Cards are sorted by their first input's Index, and a card with no inputs sorts as 0.
            // For example, cards whose inputs start at 4 and 0 end up in the order 0, 4.
            List<CaptureCardDiagnostics> allCaptureCardDiagnostics = deviceTreeDiagnostics.FindAllCards<CaptureCardDiagnostics>()
                                                                                          .OrderBy(captureCard =>  captureCard.Inputs.FirstOrDefault()?.Index ?? 0)
                                                                                          .ToList();
            this.AllCaptureCards = new List<CaptureCardInformationPageViewModel>();
            for (int i = 0; i < allCaptureCardDiagnostics.Count; i++)
            {
                // The position i passed to each card page comes from the sorted order above.
                this.AllCaptureCards.Add(new CaptureCardInformationPageViewModel(i, this, allCaptureCardDiagnostics[i]));
            }

            // The inputs come from each card page's AllInputs and are re-sorted across cards by
            // Index.
            this.AllInputs = this.AllCaptureCards.SelectMany(capture => capture.AllInputs)
                                                 .OrderBy(input => input.Index)
                                                 .ToList();
        }

        public override AlarmSource AlarmSource
        {
            get
            {
                return new AlarmSource(AlarmSourceType.CaptureCards);
            }
        }
        
        #region Diagnostics
        public override bool HasValidInformation
        {
            get
            {
                // The page is valid only when at least one capture card was found.
                return this.AllCaptureCards.Any();
            }
        }

        public override IReadOnlyList<INavigatableViewModel> Children
        {
            get
            {
                return this.AllCaptureCards;
            }
        }
        #endregion

        #region Properties
        public override string NavigationName
        {
            get
            {
                return "Inputs";
            }
        }
        public override string NavigationSubheading
        {
            get
            {
                // For example, two cards with six inputs in total give "(2 Card(s), 6 Inputs)".
                return $"({this.AllCaptureCards.Count} Card(s), {this.AllInputs.Count} Inputs)";
            }
        }

        public List<CaptureCardInformationPageViewModel> AllCaptureCards { get; }
        
        public List<CaptureCardInputInformationPageViewModel> AllInputs { get; }
        #endregion

        /// <summary>
        /// Only card pages are called here; the inputs in AllInputs receive no direct call.
        /// </summary>
        public override void OnDiagnosticsUpdated(SystemDiagnostics newDiagnostics)
        {
            foreach (CaptureCardInformationPageViewModel card in this.AllCaptureCards)
            {
                card.OnDiagnosticsUpdated(newDiagnostics);
            }
        }

        protected override void SetupValidationRulesOverride()
        {
            for (int i = 0; i < this.AllCaptureCards.Count; i++)
            {
                this.AddValidatedChild($"{nameof(this.AllCaptureCards)}{i}", this.AllCaptureCards[i]);
                this.AddToGroup(nameof(this.AllCaptureCards), $"{nameof(this.AllCaptureCards)}{i}");
            }

            // Inputs are registered here as children named "AllInputs0", "AllInputs1" and so on,
            // in addition to the cards above.
            for (int i = 0; i < this.AllInputs.Count; i++)
            {
                this.AddValidatedChild($"{nameof(this.AllInputs)}{i}", this.AllInputs[i]);
                this.AddToGroup(nameof(this.AllInputs), $"{nameof(this.AllInputs)}{i}");
            }
        }
    }
}
