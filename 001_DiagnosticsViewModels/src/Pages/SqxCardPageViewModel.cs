using System.Collections.Generic;
using System.Linq;
using Diagnostics.Model;
using Diagnostics.Sdk.Alarms;
using Diagnostics.Shared.Navigation;
using Diagnostics.Shared.Validation;

namespace Diagnostics.ViewModels.Pages
{
    /// <summary>
    /// Represents the page containing information regarding a collection of installed SQX cards.
    /// </summary>
    public sealed class SqxCardPageViewModel : DiagnosticsPageViewModel
    {
        /// <summary>
        /// Creates an instance of the <see cref="SqxCardPageViewModel"/> class with the specified
        /// device tree diagnostics.
        /// </summary>
        /// <param name="deviceTreeDiagnostics">
        ///  The device tree diagnostics containing SQX card entries.
        /// </param>
        public SqxCardPageViewModel(SystemDeviceTreeDiagnostics deviceTreeDiagnostics)
        {
            if (deviceTreeDiagnostics == null)
            {
                throw new System.ArgumentNullException("deviceTreeDiagnostics");
            }

            // Read once at construction. Updates refresh the existing pages and never add or
            // remove cards, so only the cards present now are ever shown.
            var allCards = deviceTreeDiagnostics.FindAllCards<SqxCardDiagnostics>().ToList();
            AllSqxCards = new List<SqxCardInformationPageViewModel>();

            for (int i = 0; i < allCards.Count; ++i)
            {
                // The index passed is the card's position in this list, not its slot.
                AllSqxCards.Add(new SqxCardInformationPageViewModel(i, this, allCards[i]));
            }
        }

        public override AlarmSource AlarmSource
        {
            get
            {
                // There are no alarms for the SQX pane.
                return new AlarmSource(AlarmSourceType.Category, 3);
            }
        }

        /// <summary>
        /// False when the device tree holds no SQX cards.
        /// </summary>
        public override bool HasValidInformation { get { return AllSqxCards.Any(); } }

        public override IReadOnlyList<INavigatableViewModel> Children { get { return AllSqxCards; } }
      
        public override string NavigationName { get { return Resources.Strings.SQXHeading; } }

        /// <summary>
        /// For example, "(2 Card(s))".
        /// </summary>
        public override string NavigationSubheading { get { return string.Format("({0} Card(s))", AllSqxCards.Count); } }

        public List<SqxCardInformationPageViewModel> AllSqxCards { get; }

        public override void OnDiagnosticsUpdated(SystemDiagnostics newDiagnostics)
        {
            foreach (var sqxCard in AllSqxCards)
            {
                sqxCard.OnDiagnosticsUpdated(newDiagnostics);
            }
        }

        protected override void SetupValidationRulesOverride()
        {
            for (int i = 0; i < AllSqxCards.Count; ++i)
            {
                // Child keys run "AllSqxCards0", "AllSqxCards1" and so on, in list order.
                AddValidatedChild(string.Format("AllSqxCards{0}", i), AllSqxCards[i]);
                AddToGroup("AllSqxCards", string.Format("AllSqxCards{0}", i));
            }
        }
    }
}
