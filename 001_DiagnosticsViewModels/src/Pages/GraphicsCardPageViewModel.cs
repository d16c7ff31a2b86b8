namespace Diagnostics.ViewModels.Pages
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Data;
    using Diagnostics.Inspectors.GraphicsCards;
    using Diagnostics.Model;
    using Diagnostics.Services;
    using Diagnostics.Shared.Navigation;
    using Diagnostics.Shared.Services;
    using Diagnostics.Shared.Validation;
    using Sdk.Alarms;
    using Sdk.Validation;
    using static Diagnostics.Sdk.Validation.ValidationRule;

    /// <summary>
    /// Represents the view model that describes the state of all of the graphics cards in the system.
    /// </summary>
    public sealed class GraphicsCardPageViewModel : DiagnosticsPageViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GraphicsCardPageViewModel"/> class.
        /// </summary>
        /// <param name="diagnosticsService">
        /// The diagnostics service.
        /// </param>
        /// <param name="applicationService">
        /// The application service.
        /// </param>
        /// <param name="systemDiagnosticsViewModel">
        /// The system diagnostics view model.
        /// </param>
        /// <param name="videoWallDiagnostics">
        /// The video wall diagnostics associated with the page.
        /// </param>
        /// <param name="deviceTreeDiagnostics">
        /// The device tree diagnostics associated with the page.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when any of the following parameters are <see langword="null"/>:
        /// <paramref name="diagnosticsService"/>, <paramref name="applicationService"/>, <paramref name="systemDiagnosticsViewModel"/>,
        /// <paramref name="videoWallDiagnostics"/>, or <paramref name="deviceTreeDiagnostics"/>.
        /// </exception>
        public GraphicsCardPageViewModel(IDiagnosticsService diagnosticsService, IApplicationService applicationService, SystemDiagnosticsViewModel systemDiagnosticsViewModel, SystemVideoWallDiagnostics videoWallDiagnostics, SystemDeviceTreeDiagnostics deviceTreeDiagnostics)
        {
            if (diagnosticsService == null) throw new ArgumentNullException(nameof(diagnosticsService));
            if (applicationService == null) throw new ArgumentNullException(nameof(applicationService));
            if (systemDiagnosticsViewModel == null) throw new ArgumentNullException(nameof(systemDiagnosticsViewModel));
            if (videoWallDiagnostics == null) throw new ArgumentNullException(nameof(videoWallDiagnostics));
            if (deviceTreeDiagnostics == null) throw new ArgumentNullException(nameof(deviceTreeDiagnostics));

            // Cards are ordered by the index of their first output, and a card with no outputs
            // sorts as index 0, ahead of or tied with the card that owns output 0.
            var allGraphicsCards = deviceTreeDiagnostics.FindAllCards<GraphicsCardDiagnostics>().OrderBy(gpu => gpu.Outputs.FirstOrDefault()?.Index ?? default(int)).ToList();
            AllGraphicsCards = new List<GraphicsCardInformationPageViewModel>();

            for (var index = 0; index < allGraphicsCards.Count; index++)
            {
                // The loop position is passed as the card's index, so card numbering follows the
                // output-based order above rather than the device tree order.
                AllGraphicsCards.Add(new GraphicsCardInformationPageViewModel(diagnosticsService, applicationService, systemDiagnosticsViewModel, index, this, allGraphicsCards[index]));
            }

            // Outputs from all cards are flattened and re-sorted by output index, independent of
            // which card they belong to.
            AllOutputs = AllGraphicsCards.SelectMany(gpu => gpu.AllOutputs).OrderBy(output => output.Index).ToList();

            HeadsPerGpu = videoWallDiagnostics.HeadsPerGpu;
            WallDescriptions = new ObservableCollection<string>(videoWallDiagnostics.VirtualViews.Select(virtualView => $"{virtualView.PhysicalViewCount} Screen(s)"));

            if (AllOutputs.Count == 0)
            {
                // With no outputs no entry could be matched, so an empty collection is used
                // directly.
                GenlockChains = new ObservableCollection<GenlockChainViewModel>();
            }
            else
            {
                // Entries are kept only when some output is configured for the same screen, and
                // each is paired with the first such output; if two outputs share a screen index,
                // only the first in output order is linked.
                GenlockChains = new ObservableCollection<GenlockChainViewModel>(videoWallDiagnostics.GenlockEntries.OrderBy(entry => entry.ScreenIndex).Where(genlockEntry => AllOutputs.Any(output => output.ScreenIndex == genlockEntry.ScreenIndex)).Select(genlockEntry => new GenlockChainViewModel(genlockEntry, AllOutputs.First(output => output.ScreenIndex == genlockEntry.ScreenIndex))));
            }

            // The default view is used, so any other binding to GenlockChains through
            // CollectionViewSource shares this grouping, sorting and filter.
            GenlockChainsView = (ListCollectionView)CollectionViewSource.GetDefaultView(GenlockChains);
            // Grouping by pixel clock places outputs running at the same clock together, which
            // makes a mismatched output stand out.
            GenlockChainsView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(GenlockChainViewModel.PixelClock)));
            GenlockChainsView.SortDescriptions.Add(new SortDescription(nameof(GenlockChainViewModel.Index), ListSortDirection.Ascending));
            // Items that are not genlock chain view models pass the filter; only chains on
            // disconnected outputs are hidden.
            GenlockChainsView.Filter = o => !(o is GenlockChainViewModel viewModel) || viewModel.IsConnected;
        }

        /// <inheritdoc />
        public override AlarmSource AlarmSource => new AlarmSource(AlarmSourceType.Category, 2);

        /// <inheritdoc />
        public override bool HasValidInformation => AllGraphicsCards.Any();

        /// <inheritdoc />
        public override IReadOnlyList<INavigatableViewModel> Children => AllGraphicsCards;

        /// <inheritdoc />
        public override string NavigationName => "Outputs";

        /// <inheritdoc />
        public override string NavigationSubheading => $"({AllGraphicsCards.Count} Card(s), {AllOutputs.Count} Outputs, {AllOutputs.Count(o => o.IsActive)} Active)";

        /// <summary>
        /// Gets the all graphics cards on the system.
        /// </summary>
        public List<GraphicsCardInformationPageViewModel> AllGraphicsCards { get; }

        /// <summary>
        /// Gets all of the graphics card outputs.
        /// </summary>
        public List<GraphicsCardOutputInformationPageViewModel> AllOutputs { get; }

        /// <summary>
        /// Gets all of the graphics card outputs that are active.
        /// </summary>
        public List<GraphicsCardOutputInformationPageViewModel> ActiveOutputs => AllOutputs.Where(output => output.IsActive).ToList();

        /// <summary>
        /// Gets the heads per gpu value from the video wall diagnostics.
        /// </summary>
        public int HeadsPerGpu { get; }

        /// <summary>
        /// Gets a list of descriptions from video diagnostics about the walls configured on the system.
        /// </summary>
        public ObservableCollection<string> WallDescriptions { get; }

        /// <summary>
        /// Gets all of the genlock chains configured on the endpoint.
        /// </summary>
        public ObservableCollection<GenlockChainViewModel> GenlockChains { get; }

        /// <summary>
        /// Gets the genlock chains view.
        /// </summary>
        public ListCollectionView GenlockChainsView { get; }

        /// <summary>
        /// Forces this object to update its state based on updated system diagnostics.
        /// </summary>
        /// <param name="newDiagnostics">
        /// The new diagnostics.
        /// </param>
        public override void OnDiagnosticsUpdated(SystemDiagnostics newDiagnostics)
        {
            WallDescriptions.Clear();
            foreach (var virtualView in newDiagnostics.VideoWall.VirtualViews)
            {
                WallDescriptions.Add($"{virtualView.PhysicalViewCount} Screen(s)");
            }

            // The entries are filtered and ordered as in the constructor. When they are for the
            // same screens as the existing chains, they are applied by position to those chains.
            var genlockChains = newDiagnostics.VideoWall.GenlockEntries.OrderBy(entry => entry.ScreenIndex).Where(genlockEntry => AllOutputs.Any(output => output.ScreenIndex == genlockEntry.ScreenIndex)).ToList();
            if (GenlockChains.Select(chain => chain.ScreenIndex).SequenceEqual(genlockChains.Select(entry => (int?)entry.ScreenIndex)))
            {
                for (var genlockIndex = 0; genlockIndex < genlockChains.Count; genlockIndex++)
                {
                    GenlockChains[genlockIndex].OnDiagnosticsUpdated(genlockChains[genlockIndex]);
                }
            }
            else
            {
                // Changed screens rebuild the chains, then re-register validation because the
                // child keys are index-based.
                GenlockChains.Clear();
                foreach (var chain in genlockChains)
                {
                    GenlockChains.Add(new GenlockChainViewModel(chain, AllOutputs.First(output => output.ScreenIndex == chain.ScreenIndex)));
                }

                SetupGenlockChainValidationRules();
            }

            foreach (var gpu in AllGraphicsCards)
            {
                gpu.OnDiagnosticsUpdated(newDiagnostics);
            }

            // Preview rectangles are recalculated for every output once any one is outdated,
            // presumably because they are laid out relative to each other.
            if (AllOutputs.Any(output => output.IsPreviewRectangleOutdated))
            {
                foreach (var output in AllOutputs)
                {
                    output.RecalculatePreviewRectangles();
                }
            }

            // Refresh reapplies the filter and grouping, which do not react on their own to
            // changed IsConnected or PixelClock values.
            GenlockChainsView.Refresh();
        }

        /// <summary>
        /// Provides an opportunity for derived types to specify their own validation rules.
        /// </summary>
        protected override void SetupValidationRulesOverride()
        {
            // An empty card list is validated as a field so its absence is reported instead of
            // adding no rules at all.
            if (AllGraphicsCards.Count == 0)
            {
                AddValidatedField(nameof(AllGraphicsCards));
            }
            else
            {
                for (var gpuIndex = 0; gpuIndex < AllGraphicsCards.Count; gpuIndex++)
                {
                    // Child keys are the collection name plus the position, e.g.
                    // "AllGraphicsCards0", and are grouped under the collection name.
                    AddValidatedChild($"{nameof(AllGraphicsCards)}{gpuIndex}", AllGraphicsCards[gpuIndex]);
                    AddToGroup(nameof(AllGraphicsCards), $"{nameof(AllGraphicsCards)}{gpuIndex}");
                }
            }

            if (AllOutputs.Count == 0)
            {
                AddValidatedField(nameof(AllOutputs));
            }
            else
            {
                for (var outputIndex = 0; outputIndex < AllOutputs.Count; outputIndex++)
                {
                    AddValidatedChild($"{nameof(AllOutputs)}{outputIndex}", AllOutputs[outputIndex]);
                    AddToGroup(nameof(AllOutputs), $"{nameof(AllOutputs)}{outputIndex}");
                }
            }

            AddValidatedField(nameof(HeadsPerGpu));
            // Walls are required; an empty description list fails with PopulatedCollection.
            AddValidatedField(nameof(WallDescriptions), () => WallDescriptions.Any() ? CreateResultForRule(Success) : CreateResultForRule(PopulatedCollection));
            AddToGroup("Configuration", nameof(HeadsPerGpu), nameof(WallDescriptions));

            SetupGenlockChainValidationRules();
        }

        private void SetupGenlockChainValidationRules()
        {
            // Removes indexed child keys from 0 upward until one is missing, so the keys must stay
            // contiguous for all earlier registrations to be cleared.
            for (int i = 0; RemoveValidatable($"{nameof(GenlockChains)}{i}"); i++)
            {
            }

            // Clears the empty-collection rule that may have been registered on a previous pass.
            RemoveValidatable(nameof(GenlockChains));

            if (GenlockChains.Count == 0)
            {
                // With no chains the field always fails, since at least one genlock chain is
                // expected.
                AddValidatedField(nameof(GenlockChains), () => CreateResultForRule(PopulatedCollection));
            }
            else
            {
                for (var chainIndex = 0; chainIndex < GenlockChains.Count; chainIndex++)
                {
                    AddValidatedChild($"{nameof(GenlockChains)}{chainIndex}", GenlockChains[chainIndex]);
                    AddToGroup(nameof(GenlockChains), $"{nameof(GenlockChains)}{chainIndex}");
                }
            }
        }
    }
}
