namespace Diagnostics.ViewModels.Pages
{
    using System;
    using Inspectors.GraphicsCards;
    using Shared.Validation;
    using static Diagnostics.Sdk.Validation.ValidationRule;

    /// <summary>
    /// Represents the view model that describes how the outputs on a graphics card are connected to the genlock port.
    /// </summary>
    public sealed class GenlockChainViewModel : ValidatableViewModel
    {
        /// <summary>
        /// Indicates whether the master connection occurs on this output.
        /// </summary>
        private bool _isMaster;

        /// <summary>
        /// The pixel clock of the output.
        /// </summary>
        private float _pixelClock;

        /// <summary>
        /// The refresh rate of the output.
        /// </summary>
        private float _refreshRate;

        /// <summary>
        /// The number of scan lines used by the output.
        /// </summary>
        private int _scanLine;

        /// <summary>
        /// The difference between the connected output's time and the master's time.
        /// </summary>
        private int _deviation;

        /// <summary>
        /// Initializes a new instance of the <see cref="GenlockChainViewModel"/> class.
        /// </summary>
        /// <param name="genlockEntry">
        /// The genlock entry associated with the output.
        /// </param>
        /// <param name="output">
        /// The output that is part of the genlock chain.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when either the <paramref name="genlockEntry"/> or <paramref name="output"/> parameters are <see langword="null"/>.
        /// </exception>
        public GenlockChainViewModel(GenlockEntry genlockEntry, GraphicsCardOutputInformationPageViewModel output)
        {
            if (genlockEntry == null)
            {
                throw new ArgumentNullException(nameof(genlockEntry));
            }
            if (output == null)
            {
                throw new ArgumentNullException(nameof(output));
            }

            Output = output;
            // Fields are set directly rather than through the property setters, so construction
            // raises no change notifications for the initial values.
            _isMaster = genlockEntry.IsMaster;
            _pixelClock = genlockEntry.PixelClock;
            _refreshRate = genlockEntry.RefreshRate;
            _scanLine = genlockEntry.ScanLine;
            _deviation = genlockEntry.Deviation;
        }

        /// <summary>
        /// Gets the output this view model object references.
        /// </summary>
        public GraphicsCardOutputInformationPageViewModel Output { get; }

        /// <summary>
        /// Gets the index of the graphics card output.
        /// </summary>
        public int Index => Output.Index;

        /// <summary>
        /// Gets the index of the screen that the output is currently configured for.
        /// </summary>
        public int? ScreenIndex => Output.ScreenIndex;

        /// <summary>
        /// Gets a value indicating whether an output is connected to the output.
        /// </summary>
        public bool IsConnected => Output.IsConnected;

        /// <summary>
        /// Gets a value indicating whether the master connection occurs on this output.
        /// </summary>
        public bool IsMaster
        {
            // The value is read from a backing field that only the constructor and
            // OnDiagnosticsUpdated write.
            get => _isMaster;
            private set => ChangeAndNotify(ref _isMaster, value);
        }

        /// <summary>
        /// Gets the pixel clock of the output.
        /// </summary>
        public float PixelClock
        {
            get => _pixelClock;
            private set => ChangeAndNotify(ref _pixelClock, value);
        }

        /// <summary>
        /// Gets the refresh rate of the output.
        /// </summary>
        public float RefreshRate
        {
            get => _refreshRate;
            private set => ChangeAndNotify(ref _refreshRate, value);
        }

        /// <summary>
        /// Gets the number of scan lines used by the output.
        /// </summary>
        public int ScanLine
        {
            get => _scanLine;
            private set => ChangeAndNotify(ref _scanLine, value);
        }

        /// <summary>
        /// Gets the difference between the connected output's time and the master's time.
        /// </summary>
        /// <remarks>
        /// This value should be close to zero.
        /// </remarks>
        public int Deviation
        {
            get => _deviation;
            private set => ChangeAndNotify(ref _deviation, value);
        }

        /// <summary>
        /// Forces this object to update its state based on updated system diagnostics.
        /// </summary>
        /// <param name="genlockEntry">
        /// The genlock entry that contains data about the output's genlock connection state.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when the <paramref name="genlockEntry"/> parameter is <see langword="null"/>.
        /// </exception>
        public void OnDiagnosticsUpdated(GenlockEntry genlockEntry)
        {
            if (genlockEntry == null)
            {
                throw new ArgumentNullException(nameof(genlockEntry));
            }

            // Each setter goes through ChangeAndNotify, so bindings and validation see every field
            // of the new entry; the output reference itself is never replaced on update.
            IsMaster = genlockEntry.IsMaster;
            PixelClock = genlockEntry.PixelClock;
            RefreshRate = genlockEntry.RefreshRate;
            ScanLine = genlockEntry.ScanLine;
            Deviation = genlockEntry.Deviation;
        }

        /// <summary>
        /// Provides an opportunity for derived types to specify their own validation rules.
        /// </summary>
        protected override void SetupValidationRulesOverride()
        {
            // These fields are registered without a rule, so they are tracked for validation but
            // carry no check of their own here.
            AddValidatedField(nameof(IsMaster));
            AddValidatedField(nameof(PixelClock));
            AddValidatedField(nameof(RefreshRate));
            AddValidatedField(nameof(ScanLine));
            // Deviation is only an error for a connected output; a disconnected output passes
            // whatever its value, and a connected one passes only at exactly zero, so a deviation
            // of 1 is already flagged.
            AddValidatedField(nameof(Deviation), () => !Output.IsConnected || Deviation == 0 ? CreateResultForRule(Success) : CreateResultForRule(GenlockDeviationFromMaster));
        }
    }
}
