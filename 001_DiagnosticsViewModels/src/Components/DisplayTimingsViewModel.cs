/*
 * Carries one display timing set: pixel clock, line and frame frequencies, and per-axis active,
 * border, porch and sync sizes. Values are copied from a DisplayTimings at construction or on each
 * OnDiagnosticsUpdated call. Blanking and total sizes are not stored but computed from the stored
 * parts on every read, so they follow any change to those parts. Validation setup registers each
 * stored and derived value by name.
 */
using System;
using Diagnostics.Inspectors.Shared;
using Diagnostics.Shared.Validation;

namespace Diagnostics.ViewModels.Components
{
    public sealed class DisplayTimingsViewModel
        : ValidatableViewModel
    {
        /// <summary>
        /// Leaves every value at zero, so the blanking and total sizes both read as zero until data
        /// is supplied.
        /// </summary>
        public DisplayTimingsViewModel()
        {
        }

        public DisplayTimingsViewModel(DisplayTimings timings)
        {
            if (timings == null)
                throw new ArgumentNullException(nameof(timings));

            PixelClock = timings.PixelClock;
            HorizontalFrequency = timings.HorizontalFrequency;
            HorizontalActive = timings.HorizontalActive;
            HorizontalRightBorder = timings.HorizontalRightBorder;
            HorizontalFrontPorch = timings.HorizontalFrontPorch;
            HorizontalSyncTime = timings.HorizontalSyncTime;
            HorizontalBackPorch = timings.HorizontalBackPorch;
            HorizontalLeftBorder = timings.HorizontalLeftBorder;
            VerticalFrequency = timings.VerticalFrequency;
            VerticalActive = timings.VerticalActive;
            VerticalBottomBorder = timings.VerticalBottomBorder;
            VerticalFrontPorch = timings.VerticalFrontPorch;
            VerticalSyncTime = timings.VerticalSyncTime;
            VerticalBackPorch = timings.VerticalBackPorch;
            VerticalTopBorder = timings.VerticalTopBorder;
        }


        /// <summary>
        /// These are plain auto-properties, so assigning them stores the value without a
        /// ChangeAndNotify call.
        /// </summary>
        public float PixelClock { get; set; }
        public float HorizontalFrequency { get; set; }
        public int HorizontalActive { get; set; }
        public int HorizontalRightBorder { get; set; }
        public int HorizontalFrontPorch { get; set; }
        public int HorizontalSyncTime { get; set; }
        public int HorizontalBackPorch { get; set; }
        public int HorizontalLeftBorder { get; set; }
        /// <summary>
        /// Sum of the five non-active horizontal parts. For example, zero borders, front porch 88,
        /// sync 44 and back porch 148 give 280.
        /// </summary>
        public int HorizontalBlanking => HorizontalRightBorder + HorizontalFrontPorch + HorizontalSyncTime + HorizontalBackPorch + HorizontalLeftBorder;
        /// <summary>
        /// Active plus blanking: 1920 active pixels with the 280 above give 2200.
        /// </summary>
        public int HorizontalTotal => HorizontalActive + HorizontalBlanking;
        public float VerticalFrequency { get; set; }
        public int VerticalActive { get; set; }
        public int VerticalBottomBorder { get; set; }
        public int VerticalFrontPorch { get; set; }
        public int VerticalSyncTime { get; set; }
        public int VerticalBackPorch { get; set; }
        public int VerticalTopBorder { get; set; }
        /// <summary>
        /// The same five-part sum vertically. Front porch 4, sync 5, back porch 36 and zero borders
        /// give 45.
        /// </summary>
        public int VerticalBlanking => VerticalTopBorder + VerticalFrontPorch + VerticalSyncTime + VerticalBackPorch + VerticalBottomBorder;
        /// <summary>
        /// 1080 active lines plus 45 blanking lines give 1125.
        /// </summary>
        public int VerticalTotal => VerticalActive + VerticalBlanking;


        /// <summary>
        /// Overwrites all fifteen stored values in turn. The derived sizes need no assignment
        /// because they are recomputed from these.
        /// </summary>
        public void OnDiagnosticsUpdated(DisplayTimings timings)
        {
            if (timings == null)
                throw new ArgumentNullException(nameof(timings));

            PixelClock = timings.PixelClock;
            HorizontalFrequency = timings.HorizontalFrequency;
            HorizontalActive = timings.HorizontalActive;
            HorizontalRightBorder = timings.HorizontalRightBorder;
            HorizontalFrontPorch = timings.HorizontalFrontPorch;
            HorizontalSyncTime = timings.HorizontalSyncTime;
            HorizontalBackPorch = timings.HorizontalBackPorch;
            HorizontalLeftBorder = timings.HorizontalLeftBorder;
            VerticalFrequency = timings.VerticalFrequency;
            VerticalActive = timings.VerticalActive;
            VerticalBottomBorder = timings.VerticalBottomBorder;
            VerticalFrontPorch = timings.VerticalFrontPorch;
            VerticalSyncTime = timings.VerticalSyncTime;
            VerticalBackPorch = timings.VerticalBackPorch;
            VerticalTopBorder = timings.VerticalTopBorder;
        }

        protected override void SetupValidationRulesOverride()
        {
            AddValidatedField(nameof(PixelClock));
            AddValidatedField(nameof(HorizontalFrequency));
            AddValidatedField(nameof(HorizontalActive));
            AddValidatedField(nameof(HorizontalRightBorder));
            AddValidatedField(nameof(HorizontalFrontPorch));
            AddValidatedField(nameof(HorizontalSyncTime));
            AddValidatedField(nameof(HorizontalBackPorch));
            AddValidatedField(nameof(HorizontalLeftBorder));
            // Derived values are registered alongside the stored ones, so they are named in
            // validation even though they have no setter.
            AddValidatedField(nameof(HorizontalBlanking));
            AddValidatedField(nameof(HorizontalTotal));
            AddValidatedField(nameof(VerticalFrequency));
            AddValidatedField(nameof(VerticalActive));
            AddValidatedField(nameof(VerticalBottomBorder));
            AddValidatedField(nameof(VerticalFrontPorch));
            AddValidatedField(nameof(VerticalSyncTime));
            AddValidatedField(nameof(VerticalBackPorch));
            AddValidatedField(nameof(VerticalTopBorder));
            AddValidatedField(nameof(VerticalBlanking));
            AddValidatedField(nameof(VerticalTotal));
        }
    }
}
