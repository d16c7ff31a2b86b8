/*
 * Turns one DisplayPort output's link diagnostics into display text and counters for binding, then
 * judges them against rules keyed on the parent page's connection state. The constructor and
 * OnDiagnosticsUpdated copy the same values from DisplayPortOutputPortDiagnostics: the constructor
 * writes fields, and the update goes through private ChangeAndNotify setters. Lane count drives
 * four derived lane flags that gate the per-lane status rules. The training-cycle rule keeps the
 * count seen on its previous evaluation, so its outcome depends on the sequence of evaluations.
 * Alarms are attributed to the parent page's alarm source.
 */
using System;
using Diagnostics.Inspectors.GraphicsCards;
using Diagnostics.Sdk.Validation;
using Diagnostics.Shared.Alarms;
using Diagnostics.Shared.Validation;
using Diagnostics.ViewModels.Pages;
using Diagnostics.ViewModels.Utilities;

namespace Diagnostics.ViewModels.Components
{
    public sealed class DisplayPortPortDiagnosticsViewModel
        : PortDiagnosticsViewModel, IAlarmSource
    {
        #region Fields

        /// <summary>
        /// Supplies the IsConnected flag that each rule in this file tests and the alarm source
        /// this object forwards.
        /// </summary>
        private readonly GraphicsCardOutputInformationPageViewModel __parentPage;
        private int __laneCount;
        private string __linkRate;
        private string __lane1Status;
        private string __lane2Status;
        private string __lane3Status;
        private string __lane4Status;
        private int __deviceCount;
        private string __driveSwing;
        private string __preEmphasisLevel;
        private int __trainingCycleCount;
        private int __writeBusyCounter;
        private int __writeTimeoutCounter;
        private int __writeNackCounter;
        private int __writeCommsErrorCounter;
        private int __writeAckErrorCounter;
        private int __writeDeferCounter;
        private int __writeMaxRetriesExceededCounter;
        private int __readBusyCounter;
        private int __readTimeoutCounter;
        private int __readNackCounter;
        private int __readCommsErrorCounter;
        private int __readAckErrorCounter;
        private int __readDeferCounter;
        private int __readMaxRetriesExceededCounter;
        private int __readShortCounter;
        /// <summary>
        /// Training count seen on the last evaluation of the TrainingCycleCount rule, starting at
        /// 0. Every path through that rule overwrites it.
        /// </summary>
        private int __prevLinkTrainCount = 0;

        #endregion

        #region Constructor

        public DisplayPortPortDiagnosticsViewModel
            (
            GraphicsCardOutputInformationPageViewModel parentPage,
            DisplayPortOutputPortDiagnostics portDiagnostics
            )
        {
            // A null parent page is rejected up front because AlarmSource and every validation
            // rule written in this file dereference it later.
            if (parentPage == null)
                throw new ArgumentNullException(nameof(parentPage));

            __parentPage = parentPage;
            // Values go straight into the fields, so no setter runs and no change notification
            // fires while the object is being built. Enumerated values are stored as ToHumanString
            // text, which the rules later compare with literals.
            __laneCount = portDiagnostics.LinkCount;

            __linkRate = portDiagnostics.LinkRate.ToHumanString();

            __lane1Status = portDiagnostics.Lane1Status.ToHumanString();
            __lane2Status = portDiagnostics.Lane2Status.ToHumanString();
            __lane3Status = portDiagnostics.Lane3Status.ToHumanString();
            __lane4Status = portDiagnostics.Lane4Status.ToHumanString();

            __deviceCount = portDiagnostics.DeviceCount;
            __driveSwing = portDiagnostics.DriveSwing.ToHumanString();
            __preEmphasisLevel = portDiagnostics.PreEmphasisLevel.ToHumanString();
            __trainingCycleCount = portDiagnostics.TrainingCycleCount;
            __writeBusyCounter = portDiagnostics.WriteBusyCounter;
            __writeTimeoutCounter = portDiagnostics.WriteTimeoutCounter;
            __writeNackCounter = portDiagnostics.WriteNACKCounter;
            __writeCommsErrorCounter = portDiagnostics.WriteCommsErrorCounter;
            __writeAckErrorCounter = portDiagnostics.WriteACKErrorCounter;
            __writeDeferCounter = portDiagnostics.WriteDeferCounter;
            __writeMaxRetriesExceededCounter = portDiagnostics.WriteMaxRetriesExceededCounter;
            __readBusyCounter = portDiagnostics.ReadBusyCounter;
            __readTimeoutCounter = portDiagnostics.ReadTimeoutCounter;
            __readNackCounter = portDiagnostics.ReadNACKCounter;
            __readCommsErrorCounter = portDiagnostics.ReadCommsErrorCounter;
            __readAckErrorCounter = portDiagnostics.ReadACKErrorCounter;
            __readDeferCounter = portDiagnostics.ReadDeferCounter;
            __readMaxRetriesExceededCounter = portDiagnostics.ReadMaxRetriesExceededCounter;
            __readShortCounter = portDiagnostics.ReadShortCounter;
        }

        #endregion

        #region IAlarmSource

        /// <summary>
        /// Read from the parent page on every access rather than captured when this object is
        /// constructed.
        /// </summary>
        public Sdk.Alarms.AlarmSource AlarmSource
            => __parentPage.AlarmSource;

        #endregion

        #region Properties

        public int LaneCount
        {
            get { return __laneCount; }
            // Private, so after construction only OnDiagnosticsUpdated changes it.
            private set
            {
                // When ChangeAndNotify reports a change, the four lane flags are announced too,
                // because they are computed from LaneCount and have no setters of their own. For
                // example, going from 4 lanes to 2 flips IsLane3Valid and IsLane4Valid to false.
                var changed = ChangeAndNotify(ref __laneCount, value);
                if (changed)
                {
                    OnNamedPropertyChanged(nameof(IsLane1Valid));
                    OnNamedPropertyChanged(nameof(IsLane2Valid));
                    OnNamedPropertyChanged(nameof(IsLane3Valid));
                    OnNamedPropertyChanged(nameof(IsLane4Valid));
                }
            }
        }

        public string LinkRate
        {
            get { return __linkRate; }
            private set { ChangeAndNotify(ref __linkRate, value); }
        }

        /// <summary>
        /// True when lane 1 is in use. With LaneCount 0, all four lane flags are false.
        /// </summary>
        public bool IsLane1Valid
            => LaneCount >= 1;
        public string Lane1Status
        {
            get { return __lane1Status; }
            private set { ChangeAndNotify(ref __lane1Status, value); }
        }

        public bool IsLane2Valid
            => LaneCount >= 2;
        public string Lane2Status
        {
            get { return __lane2Status; }
            private set { ChangeAndNotify(ref __lane2Status, value); }
        }

        public bool IsLane3Valid
            => LaneCount >= 3;
        public string Lane3Status
        {
            get { return __lane3Status; }
            private set { ChangeAndNotify(ref __lane3Status, value); }
        }

        /// <summary>
        /// Needs LaneCount of at least 4. A count above 4 still just leaves all four flags true.
        /// </summary>
        public bool IsLane4Valid
            => LaneCount >= 4;
        public string Lane4Status
        {
            get { return __lane4Status; }
            private set { ChangeAndNotify(ref __lane4Status, value); }
        }

        public int DeviceCount
        {
            get { return __deviceCount; }
            private set { ChangeAndNotify(ref __deviceCount, value); }
        }

        public string DriveSwing
        {
            get { return __driveSwing; }
            private set { ChangeAndNotify(ref __driveSwing, value); }
        }

        public string PreEmphasisLevel
        {
            get { return __preEmphasisLevel; }
            private set { ChangeAndNotify(ref __preEmphasisLevel, value); }
        }

        public int TrainingCycleCount
        {
            get { return __trainingCycleCount; }
            private set { ChangeAndNotify(ref __trainingCycleCount, value); }
        }

        public int WriteBusyCounter
        {
            get { return __writeBusyCounter; }
            private set { ChangeAndNotify(ref __writeBusyCounter, value); }
        }

        public int WriteTimeoutCounter
        {
            get { return __writeTimeoutCounter; }
            private set { ChangeAndNotify(ref __writeTimeoutCounter, value); }
        }

        public int WriteNACKCounter
        {
            get { return __writeNackCounter; }
            private set { ChangeAndNotify(ref __writeNackCounter, value); }
        }

        public int WriteCommsErrorCounter
        {
            get { return __writeCommsErrorCounter; }
            private set { ChangeAndNotify(ref __writeCommsErrorCounter, value); }
        }

        public int WriteACKErrorCounter
        {
            get { return __writeAckErrorCounter; }
            private set { ChangeAndNotify(ref __writeAckErrorCounter, value); }
        }

        public int WriteDeferCounter
        {
            get { return __writeDeferCounter; }
            private set { ChangeAndNotify(ref __writeDeferCounter, value); }
        }

        public int WriteMaxRetriesExceededCounter
        {
            get { return __writeMaxRetriesExceededCounter; }
            private set { ChangeAndNotify(ref __writeMaxRetriesExceededCounter, value); }
        }

        public int ReadBusyCounter
        {
            get { return __readBusyCounter; }
            private set { ChangeAndNotify(ref __readBusyCounter, value); }
        }

        public int ReadTimeoutCounter
        {
            get { return __readTimeoutCounter; }
            private set { ChangeAndNotify(ref __readTimeoutCounter, value); }
        }

        public int ReadNACKCounter
        {
            get { return __readNackCounter; }
            private set { ChangeAndNotify(ref __readNackCounter, value); }
        }

        public int ReadCommsErrorCounter
        {
            get { return __readCommsErrorCounter; }
            private set { ChangeAndNotify(ref __readCommsErrorCounter, value); }
        }

        public int ReadACKErrorCounter
        {
            get { return __readAckErrorCounter; }
            private set { ChangeAndNotify(ref __readAckErrorCounter, value); }
        }

        public int ReadDeferCounter
        {
            get { return __readDeferCounter; }
            private set { ChangeAndNotify(ref __readDeferCounter, value); }
        }

        public int ReadMaxRetriesExceededCounter
        {
            get { return __readMaxRetriesExceededCounter; }
            private set { ChangeAndNotify(ref __readMaxRetriesExceededCounter, value); }
        }

        public int ReadShortCounter
        {
            get { return __readShortCounter; }
            private set { ChangeAndNotify(ref __readShortCounter, value); }
        }

        #endregion

        #region Operations

        /// <summary>
        /// Assigns each value through its private setter so that changes are announced. LaneCount
        /// comes first, and its setter also announces the four lane flags.
        /// </summary>
        public void OnDiagnosticsUpdated(DisplayPortOutputPortDiagnostics portDiagnostics)
        {
            LaneCount = portDiagnostics.LinkCount;
            // Link rate and the other enumerated values are turned into text before being stored,
            // so the rules below compare strings.
            LinkRate = portDiagnostics.LinkRate.ToHumanString();

            Lane1Status = portDiagnostics.Lane1Status.ToHumanString();
            Lane2Status = portDiagnostics.Lane2Status.ToHumanString();
            Lane3Status = portDiagnostics.Lane3Status.ToHumanString();
            Lane4Status = portDiagnostics.Lane4Status.ToHumanString();

            DeviceCount = portDiagnostics.DeviceCount;
            DriveSwing = portDiagnostics.DriveSwing.ToHumanString();
            PreEmphasisLevel = portDiagnostics.PreEmphasisLevel.ToHumanString();
            TrainingCycleCount = portDiagnostics.TrainingCycleCount;
            // The fifteen counters are copied as received, with no difference against the previous
            // update computed.
            WriteBusyCounter = portDiagnostics.WriteBusyCounter;
            WriteTimeoutCounter = portDiagnostics.WriteTimeoutCounter;
            WriteNACKCounter = portDiagnostics.WriteNACKCounter;
            WriteCommsErrorCounter = portDiagnostics.WriteCommsErrorCounter;
            WriteACKErrorCounter = portDiagnostics.WriteACKErrorCounter;
            WriteDeferCounter = portDiagnostics.WriteDeferCounter;
            WriteMaxRetriesExceededCounter = portDiagnostics.WriteMaxRetriesExceededCounter;
            ReadBusyCounter = portDiagnostics.ReadBusyCounter;
            ReadTimeoutCounter = portDiagnostics.ReadTimeoutCounter;
            ReadNACKCounter = portDiagnostics.ReadNACKCounter;
            ReadCommsErrorCounter = portDiagnostics.ReadCommsErrorCounter;
            ReadACKErrorCounter = portDiagnostics.ReadACKErrorCounter;
            ReadDeferCounter = portDiagnostics.ReadDeferCounter;
            ReadMaxRetriesExceededCounter = portDiagnostics.ReadMaxRetriesExceededCounter;
            ReadShortCounter = portDiagnostics.ReadShortCounter;
        }

        #endregion

        #region Validation Setup

        protected override void SetupValidationRulesOverride()
        {
            // A connected output reporting zero lanes fails with DisplayPortOutputLanesMissing.
            // While disconnected, this rule passes whatever the value.
            AddValidatedField(nameof(LaneCount),
                () => !__parentPage.IsConnected || LaneCount != default(int)
                        ? CreateResultForRule(ValidationRule.None)
                        : CreateResultForRule(ValidationRule.DisplayPortOutputLanesMissing));

            // Compares the ToHumanString text with the literal "Unknown", so the rule depends on
            // that exact wording. Any other text passes.
            AddValidatedField(nameof(LinkRate),
                () => !__parentPage.IsConnected || LinkRate != "Unknown"
                        ? CreateResultForRule(ValidationRule.None)
                        : CreateResultForRule(ValidationRule.DisplayPortOutputLinkRateInvalid));

            // Passes when the output is disconnected, when lane 1 is not in use, or when the
            // status text is exactly "Okay". With LaneCount 2 and Lane3Status "Unknown", the lane
            // 3 rule below passes because IsLane3Valid is false.
            AddValidatedField(nameof(Lane1Status),
                () => !__parentPage.IsConnected || !IsLane1Valid || Lane1Status == "Okay"
                        ? CreateResultForRule(ValidationRule.None)
                        : CreateResultForRule(ValidationRule.DisplayPortOutputLaneStatusInvalid));

            AddValidatedField(nameof(Lane2Status),
                () => !__parentPage.IsConnected || !IsLane2Valid || Lane2Status == "Okay"
                        ? CreateResultForRule(ValidationRule.None)
                        : CreateResultForRule(ValidationRule.DisplayPortOutputLaneStatusInvalid));

            AddValidatedField(nameof(Lane3Status),
                () => !__parentPage.IsConnected || !IsLane3Valid || Lane3Status == "Okay"
                        ? CreateResultForRule(ValidationRule.None)
                        : CreateResultForRule(ValidationRule.DisplayPortOutputLaneStatusInvalid));

            AddValidatedField(nameof(Lane4Status),
                () => !__parentPage.IsConnected || !IsLane4Valid || Lane4Status == "Okay"
                        ? CreateResultForRule(ValidationRule.None)
                        : CreateResultForRule(ValidationRule.DisplayPortOutputLaneStatusInvalid));

            // Zero devices on a connected output fail with DisplayPortOutputDevicesMissing.
            AddValidatedField(nameof(DeviceCount),
                () => !__parentPage.IsConnected || DeviceCount != default(int)
                        ? CreateResultForRule(ValidationRule.None)
                        : CreateResultForRule(ValidationRule.DisplayPortOutputDevicesMissing));

            // DriveSwing, and PreEmphasisLevel below, fail only when their text is exactly
            // "Unknown" while connected.
            AddValidatedField(nameof(DriveSwing),
                () => !__parentPage.IsConnected || DriveSwing != "Unknown"
                        ? CreateResultForRule(ValidationRule.None)
                        : CreateResultForRule(ValidationRule.DisplayPortOutputDriveSwingInvalid));

            AddValidatedField(nameof(PreEmphasisLevel),
                () => !__parentPage.IsConnected || PreEmphasisLevel != "Unknown"
                        ? CreateResultForRule(ValidationRule.None)
                        : CreateResultForRule(ValidationRule.DisplayPortOutputPreEmphasisInvalid));

            // Checks run in order and the first match wins: 50 or more cycles, then devices
            // present but no training, then a count higher than last time. Each branch stores the
            // current count before returning, so a rise is reported once. Trace while connected
            // with devices: prev 0 and count 3 give DisplayPortLinkRetrained and prev 3. Count 3
            // again gives None. Count 60 gives DisplayPortOutputTrainingCycleInvalid.
            AddValidatedField(nameof(TrainingCycleCount),
                () =>
                {
                    // The threshold check comes first, so a count at or above 50 reports
                    // TrainingCycleInvalid even when it also rose since the last evaluation.
                    if (__parentPage.IsConnected && TrainingCycleCount >= 50)
                    {
                        __prevLinkTrainCount = TrainingCycleCount;
                        return CreateResultForRule(ValidationRule.DisplayPortOutputTrainingCycleInvalid);
                    }

                    // Devices present with zero cycles reports DisplayPortLinkNotTrained. With
                    // DeviceCount 0, a zero count falls through to the later checks.
                    if (__parentPage.IsConnected && DeviceCount != 0 && TrainingCycleCount == 0)
                    {
                        __prevLinkTrainCount = TrainingCycleCount;
                        return CreateResultForRule(ValidationRule.DisplayPortLinkNotTrained);
                    }

                    // This compares with the stored count, so evaluating the rule twice for one
                    // unchanged value yields Retrained the first time and None the second.
                    if (__parentPage.IsConnected && TrainingCycleCount > __prevLinkTrainCount)
                    {
                        __prevLinkTrainCount = TrainingCycleCount;
                        return CreateResultForRule(ValidationRule.DisplayPortLinkRetrained);
                    }

                    // Reached when disconnected or when nothing above matched. The count is still
                    // recorded, so a rise that happens while disconnected is not reported as a
                    // retrain after reconnection.
                    __prevLinkTrainCount = TrainingCycleCount;
                    return CreateResultForRule(ValidationRule.None);
                });

            // Collects the link-state rules under "LinkStatus" by property name.
            AddToGroup("LinkStatus", nameof(LaneCount), nameof(LinkRate), nameof(Lane1Status), nameof(Lane2Status),
                nameof(Lane3Status), nameof(Lane4Status), nameof(DeviceCount), nameof(DriveSwing), nameof(PreEmphasisLevel),
                nameof(TrainingCycleCount));

            // Each counter is registered with its name, a rule and a getter read at evaluation
            // time. The write counters all use the generic non-zero rule.
            AddValidatedDisplayPortCounterField(
                nameof(WriteBusyCounter),
                ValidationRule.DisplayPortTrainingGenericCounterNonZero,
                () => WriteBusyCounter);

            AddValidatedDisplayPortCounterField(
                nameof(WriteTimeoutCounter),
                ValidationRule.DisplayPortTrainingGenericCounterNonZero,
                () => WriteTimeoutCounter);

            AddValidatedDisplayPortCounterField(
                nameof(WriteNACKCounter),
                ValidationRule.DisplayPortTrainingGenericCounterNonZero,
                () => WriteNACKCounter);

            AddValidatedDisplayPortCounterField(
                   nameof(WriteCommsErrorCounter),
                   ValidationRule.DisplayPortTrainingGenericCounterNonZero,
                   () => WriteCommsErrorCounter);

            AddValidatedDisplayPortCounterField(
                nameof(WriteACKErrorCounter),
                ValidationRule.DisplayPortTrainingGenericCounterNonZero,
                () => WriteACKErrorCounter);

            AddValidatedDisplayPortCounterField(
                nameof(WriteDeferCounter),
                ValidationRule.DisplayPortTrainingGenericCounterNonZero,
                () => WriteDeferCounter);

            AddValidatedDisplayPortCounterField(
                nameof(WriteMaxRetriesExceededCounter),
                ValidationRule.DisplayPortTrainingGenericCounterNonZero,
                () => WriteMaxRetriesExceededCounter);

            // Following are 'Read' rules
            AddValidatedDisplayPortCounterField(
                nameof(ReadBusyCounter),
                ValidationRule.DisplayPortTrainingReadOperationsCounterNonZero,
                () => ReadBusyCounter);

            // The read counters, beginning with the busy counter above, share the read-operations
            // rule instead of the generic one. Read and write failures therefore surface under
            // different rules.
            AddValidatedDisplayPortCounterField(
                nameof(ReadTimeoutCounter),
                ValidationRule.DisplayPortTrainingReadOperationsCounterNonZero,
                () => ReadTimeoutCounter);

            AddValidatedDisplayPortCounterField(
                nameof(ReadNACKCounter),
                ValidationRule.DisplayPortTrainingReadOperationsCounterNonZero,
                () => ReadNACKCounter);

            AddValidatedDisplayPortCounterField(
                nameof(ReadCommsErrorCounter),
                ValidationRule.DisplayPortTrainingReadOperationsCounterNonZero,
                () => ReadCommsErrorCounter);

            AddValidatedDisplayPortCounterField(
                nameof(ReadACKErrorCounter),
                ValidationRule.DisplayPortTrainingReadOperationsCounterNonZero,
                () => ReadACKErrorCounter);

            AddValidatedDisplayPortCounterField(
                nameof(ReadDeferCounter),
                ValidationRule.DisplayPortTrainingReadOperationsCounterNonZero,
                () => ReadDeferCounter);

            AddValidatedDisplayPortCounterField(
                nameof(ReadMaxRetriesExceededCounter),
                ValidationRule.DisplayPortTrainingReadOperationsCounterNonZero,
                () => ReadMaxRetriesExceededCounter);

            // ReadShortCounter has no write counterpart, giving eight read counters against seven
            // write counters.
            AddValidatedDisplayPortCounterField(
                nameof(ReadShortCounter),
                ValidationRule.DisplayPortTrainingReadOperationsCounterNonZero,
                () => ReadShortCounter);

            // The fifteen counters form the "LinkDiagnostics" group, kept separate from the
            // link-state group above.
            AddToGroup("LinkDiagnostics",
                nameof(WriteBusyCounter), nameof(WriteTimeoutCounter), nameof(WriteNACKCounter), nameof(WriteCommsErrorCounter),
                nameof(WriteACKErrorCounter), nameof(WriteDeferCounter), nameof(WriteMaxRetriesExceededCounter), nameof(ReadBusyCounter),
                nameof(ReadTimeoutCounter), nameof(ReadNACKCounter), nameof(ReadCommsErrorCounter), nameof(ReadACKErrorCounter),
                nameof(ReadDeferCounter), nameof(ReadMaxRetriesExceededCounter), nameof(ReadShortCounter));
        }

        #endregion
    }
}
