/*
 * Keeps a scope's horizontal trigger position as three linked attributes and turns them into
 * driver trigger-delay and reference-position settings. In delay mode the position is
 * TriggerDelayTime, measured against the main graph center; otherwise it is TriggerPercentage of
 * the record; TriggerTime is the shared quantity both are synchronized with. Configure
 * synchronizes the attributes, sends the driver settings and stores in fields the trigger time and
 * graph center expected for the next record. OnNewAcquisitionFetched later applies those stored
 * values through a BatchedAttributeSetter. The remaining methods report which attributes should
 * invalidate displays, statistics, persistence or averaging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.InstrumentFramework.Attributes;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Plugin;
using Newtonsoft.Json.Linq;
using ConfigurationLexicon = NationalInstruments.InstrumentFramework.Scope.Internal.ConfigurationLexicon;
using ScopeStrings = NationalInstruments.InstrumentFramework.Scope.Resources.Strings;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    internal sealed class TriggerTiming : IConfigurationExchange, IProvideAttributesCausingPersistenceClear, IProvideAttributesCausingAveragingReset
    {
        /// <summary>
        /// Reference positions are percentages of the acquired record, so (percentage - 50) / 100
        /// times the record span is a time offset from the record center: 0 maps to minus half the
        /// span and 100 to plus half.
        /// </summary>
        private const double MinimumReferencePosition = 0.0;
        private const double ReferencePositionCenter = 50;
        private const double MaximumReferencePosition = 100;
        private const bool DefaultDelayMode = true;

        /// <summary>
        /// Maximum time per division times the default division count, e.g. 10 s/div and 10
        /// divisions give 100 s; it caps TriggerDelayTime from above and, negated, bounds
        /// TriggerTime from below.
        /// </summary>
        private readonly double _triggerDelayTimeSecondsMaximum;
        /// <summary>
        /// When set, the next synchronization derives the active position from TriggerTime even if
        /// TriggerTime did not change; defaults, auto setup and import set it, and
        /// SynchronizeTriggerAttributes clears it after one use.
        /// </summary>
        private bool _forceUpdateFromTriggerTime;
        /// <summary>
        /// Set by SetTriggerPositionForNextFetch and consumed only on the cached-waveform path of
        /// OnNewAcquisitionFetched.
        /// </summary>
        private bool _setTriggerPositionForNextFetch;

        // This member variable is changed when configure and fetch are called.
        private double _nextTriggerTime;
        /// <summary>
        /// Graph center that Configure expects after the next acquisition; OnNewAcquisitionFetched
        /// returns it as the new main graph center.
        /// </summary>
        private double _nextMainGraphCenterTime;
        /// <summary>
        /// Used only in delay mode: the TriggerDelayTime value to apply after the next acquisition,
        /// computed as the graph center offset minus the trigger offset.
        /// </summary>
        private double _nextTimeFromTriggerPositionToMainGraphCenter;
        /// <summary>
        /// Set by Configure so that only the first acquisition fetched afterwards applies the
        /// stored next values.
        /// </summary>
        private bool _updateAttributesOnNextAcquisition;

        public TriggerTiming(double maximumPossibleTimePerDiv, double defaultDivisions)
        {
            _triggerDelayTimeSecondsMaximum = GetTriggerDelayTimeSecondsMaximum(maximumPossibleTimePerDiv, defaultDivisions);

            DelayMode = AttributeFactory.CreateBooleanAttribute(
                AttributeAccessBehavior.MonitorModeReadOnly,
                UpdateBehavior.GraphOnly,
                new HelpSource("Scope.TriggerTiming.DelayMode"),
                DefaultDelayMode,
                ScopeStrings.DelayModeOn,
                ScopeStrings.DelayModeOff);

            // TriggerTime starts unbounded above; synchronization and fetch replace the range
            // through UpdateRangeAndValue.
            TriggerTime = AttributeFactory.CreateDoubleCoercibleAttribute(
                AttributeAccessBehavior.MonitorModeReadOnly,
                UpdateBehavior.NoUpdates,
                new HelpSource("Scope.TriggerTiming.TriggerTime"),
                UnitsFactory.CreateMetricUnits(Units.Second),
                -_triggerDelayTimeSecondsMaximum,
                double.PositiveInfinity,
                0);

            // Mirror of TriggerTime's range: unbounded below and capped at the maximum delay,
            // formatted in seconds with five significant digits.
            TriggerDelayTime = AttributeFactory.CreateDoubleCoercibleAttribute(
                AttributeAccessBehavior.MonitorModeReadOnly,
                UpdateBehavior.GraphOnly,
                new HelpSource("Scope.TriggerTiming.TriggerDelayTime"),
                double.NegativeInfinity,
                _triggerDelayTimeSecondsMaximum,
                0,
                CreateTimeValueFormatter());

            TriggerPercentage = AttributeFactory.CreateDoubleCoercibleAttribute(
                AttributeAccessBehavior.MonitorModeReadOnly,
                UpdateBehavior.GraphOnly,
                new HelpSource("Scope.TriggerTiming.TriggerPercentage"),
                UnitsFactory.CreateMetricUnits(Units.Percent),
                MinimumReferencePosition,
                MaximumReferencePosition,
                ReferencePositionCenter);

            // Always read-only; Query fills it from the reference position the driver reports.
            ActualReferencePosition = AttributeFactory.CreateDoubleAttribute(
                AttributeAccessBehavior.AlwaysReadOnly,
                UpdateBehavior.NoUpdates,
                new HelpSource("Scope.TriggerTiming.ActualReferencePosition"),
                UnitsFactory.CreateMetricUnits(Units.Percent),
                MinimumReferencePosition,
                MaximumReferencePosition,
                ReferencePositionCenter);
        }

        public IBooleanAttribute DelayMode { get; }

        public IDoubleAttribute TriggerTime { get; }

        public IDoubleAttribute TriggerDelayTime { get; }

        public IDoubleAttribute TriggerPercentage { get; }

        public IDoubleAttribute ActualReferencePosition { get; }

        /// <summary>
        /// The attribute the user edits to move the trigger, chosen by DelayMode.
        /// </summary>
        public IDoubleAttribute ActiveHorizontalPosition => DelayMode.CurrentValue ? TriggerDelayTime : TriggerPercentage;

        /// <summary>
        /// True in delay mode because the driver delay is derived from the graph center, so panning
        /// the graph changes what must be sent to the driver; in percentage mode the driver
        /// position depends on the percentage alone.
        /// </summary>
        public bool ViewportPanFinishedRequiresUpdateConfiguration => DelayMode.CurrentValue;

        /// <summary>
        /// Order matters: optional reset, then synchronization so TriggerDelayTime or
        /// TriggerPercentage is current, then driver values computed from it, then the driver
        /// calls.
        /// </summary>
        public void Configure(
            IDriverOperations driverOperations,
            IEnumerable<IAttribute> changedDriverAttributes,
            bool useDefaultValues,
            bool handleAutoSetup,
            IDoubleAttribute mainGraphCenterTime,
            double timePerDiv,
            double currentTimeSpanOfAcquiredRecord,
            double nextTimeSpanOfAcquiredRecord)
        {
            // Defaults put the trigger at the record center with zero delay; the force flag makes
            // synchronization rebuild the active position from TriggerTime = 0.
            if (useDefaultValues)
            {
                TriggerTime.CurrentValue = 0;
                TriggerDelayTime.CurrentValue = 0;
                TriggerPercentage.CurrentValue = ReferencePositionCenter;
                DelayMode.CurrentValue = true;
                _forceUpdateFromTriggerTime = true;
            }
            else if (handleAutoSetup)
            {
                // Auto setup adopts the driver's existing trigger placement, converted to a
                // trigger time, and switches to delay mode.
                TriggerTime.CurrentValue = GetEquivalentTriggerTimeOfDriver(driverOperations, currentTimeSpanOfAcquiredRecord);
                DelayMode.CurrentValue = true;
                _forceUpdateFromTriggerTime = true;
            }

            SynchronizeTriggerAttributes(mainGraphCenterTime, currentTimeSpanOfAcquiredRecord, changedDriverAttributes);

            double driverTriggerDelay, driverReferencePosition;
            if (DelayMode.CurrentValue)
            {
                // Only the attribute matching the mode is offered to the user.
                TriggerDelayTime.MarkAvailable();
                TriggerPercentage.MarkNotAvailable();
                GetTriggerPropertiesForDelayModeOn(
                    nextTimeSpanOfAcquiredRecord,
                    out driverTriggerDelay,
                    out driverReferencePosition,
                    out _nextTriggerTime,
                    out _nextMainGraphCenterTime,
                    out _nextTimeFromTriggerPositionToMainGraphCenter);

                const int thumbnailDivisions = 20;
                // Step is one twentieth of a division, e.g. 1 ms/div gives a 50 µs step.
                TriggerDelayTime.Interval = timePerDiv / thumbnailDivisions;
            }
            else
            {
                TriggerPercentage.MarkAvailable();
                TriggerDelayTime.MarkNotAvailable();
                GetTriggerPropertiesForDelayModeOff(
                    mainGraphCenterTime,
                    nextTimeSpanOfAcquiredRecord,
                    out driverTriggerDelay,
                    out driverReferencePosition,
                    out _nextTriggerTime,
                    out _nextMainGraphCenterTime);

                // Percentage covered by one division, e.g. a 10 ms record at 1 ms/div spans 10
                // divisions, so 10 % each and a step of 0.5 %.
                var currentThumbnailSpan = MaximumReferencePosition / (currentTimeSpanOfAcquiredRecord / timePerDiv);

                const int thumbnailDivisions = 20;
                TriggerPercentage.Interval = currentThumbnailSpan / thumbnailDivisions;
            }

            // The stored next values are applied when the acquisition configured here is fetched.
            _updateAttributesOnNextAcquisition = true;
            driverOperations.ConfigureTriggerDelayTime(driverTriggerDelay);
            driverOperations.ConfigureReferencePosition(driverReferencePosition);
        }

        public void Query(
            IDriverOperations driverOperations,
            BatchedAttributeSetter attributeSetter,
            double currentTimeSpanOfAcquiredRecord)
        {
            // Queued through the batched setter rather than assigned directly, matching how
            // fetched values are applied.
            driverOperations.QueryReferencePosition(out var referencePosition);
            attributeSetter.AddSetter(referencePosition, ActualReferencePosition, true);
        }

        /// <summary>
        /// Re-synchronizes the attributes after a change without reconfiguring the driver.
        /// </summary>
        public void UpdateImmediate(IDoubleAttribute mainGraphCenterTime, double currentTimeSpanOfAcquiredRecord, IEnumerable<IAttribute> changedDriverAttributes)
        {
            SynchronizeTriggerAttributes(mainGraphCenterTime, currentTimeSpanOfAcquiredRecord, changedDriverAttributes);
        }

        /// <summary>
        /// newMainGraphCenterTime is always assigned: the stored next center when a Configure is
        /// pending, otherwise the current center.
        /// </summary>
        public void OnNewAcquisitionFetched(
            BatchedAttributeSetter attributeSetter,
            bool updateTriggerTimeUsingCachedWaveformInfo,
            double triggerPositionToFirstSampleInSeconds,
            double halfAcquisitionTime,
            double timeSpanOfAcquiredRecord,
            double currentMainGraphCenterTime,
            out double newMainGraphCenterTime)
        {
            // On the cached path both pending flags are dropped, so a Configure awaiting its
            // acquisition does not apply its stored values.
            if (updateTriggerTimeUsingCachedWaveformInfo)
            {
                _forceUpdateFromTriggerTime = false;
                _updateAttributesOnNextAcquisition = false;

                if (_setTriggerPositionForNextFetch)
                {
                    // E.g. halfAcquisitionTime 5 ms and triggerPositionToFirstSampleInSeconds -2
                    // ms give -3 ms.
                    var graphCenterToTriggerPositionInSeconds = -halfAcquisitionTime - triggerPositionToFirstSampleInSeconds;

                    // The range is opened to infinity on both sides so the computed trigger time
                    // is kept whatever its value.
                    attributeSetter.AddAction(
                        () => TriggerTime.UpdateRangeAndValue(
                            graphCenterToTriggerPositionInSeconds,
                            double.NegativeInfinity,
                            double.PositiveInfinity,
                            TriggerTime.Units),
                        true);

                    _setTriggerPositionForNextFetch = false;
                }

                newMainGraphCenterTime = currentMainGraphCenterTime;
                return;
            }

            // CurrentValue values are expected to be set using BatchedAttributeSetter.
            // Delta updates must be applied in the actions that are taken by AddSetter or AddAction.

            if (_updateAttributesOnNextAcquisition)
            {
                newMainGraphCenterTime = _nextMainGraphCenterTime;
                // Local copy so the queued action sees this center; the actions read
                // _nextTimeFromTriggerPositionToMainGraphCenter and _nextTriggerTime from the
                // fields when they run.
                var mainGraphCenterTime = newMainGraphCenterTime;
                var halfTimeSpanOfAcquiredRecord = timeSpanOfAcquiredRecord / 2;

                double newTriggerTimeMinimum;
                if (DelayMode.CurrentValue)
                {
                    // The delay may not point before the record start as seen from the graph
                    // center, and is capped at the maximum delay.
                    attributeSetter.AddAction(
                        () => TriggerDelayTime.UpdateRangeAndValue(
                            _nextTimeFromTriggerPositionToMainGraphCenter,
                            mainGraphCenterTime - halfTimeSpanOfAcquiredRecord,
                            _triggerDelayTimeSecondsMaximum,
                            TriggerDelayTime.Units),
                        true);

                    // Same bound as in SynchronizeTriggerAttributesForDelayModeOn, using the new
                    // center.
                    newTriggerTimeMinimum = -_triggerDelayTimeSecondsMaximum - newMainGraphCenterTime;
                }
                else
                {
                    // In percentage mode the trigger must lie inside the record, between minus and
                    // plus half its span.
                    newTriggerTimeMinimum = -halfTimeSpanOfAcquiredRecord;
                }

                attributeSetter.AddAction(() => TriggerTime.UpdateRangeAndValue(_nextTriggerTime, newTriggerTimeMinimum, halfTimeSpanOfAcquiredRecord, TriggerTime.Units), true);

                _updateAttributesOnNextAcquisition = false;
                return;
            }

            newMainGraphCenterTime = currentMainGraphCenterTime;
        }

        /// <summary>
        /// Applies the delay-mode range formulas to an imported acquisition without changing
        /// values, e.g. a 10 ms record centered at 1 ms gives TriggerDelayTime from -4 ms to the
        /// maximum.
        /// </summary>
        public void UpdateRangesForImport(double fetchedAcquisitionTime, double mainGraphCenterTime)
        {
            var halfAcquisitionTime = fetchedAcquisitionTime / 2;
            TriggerDelayTime.UpdateRange(
                mainGraphCenterTime - halfAcquisitionTime,
                _triggerDelayTimeSecondsMaximum,
                TriggerDelayTime.Units);
            TriggerTime.UpdateRange(
                -_triggerDelayTimeSecondsMaximum - mainGraphCenterTime,
                halfAcquisitionTime,
                TriggerTime.Units);
        }

        public void ExchangeConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            // Cast to the concrete lexicon to reach its DelayMode and TriggerTime keys; only these
            // two attributes are saved and restored.
            var configurationLexicon = (ConfigurationLexicon)lexicon;

            lexicon.ExchangeConfiguration(container, configurationLexicon.DelayMode, DelayMode, export);
            lexicon.ExchangeConfiguration(container, configurationLexicon.TriggerTime, TriggerTime, export);

            // After import the other position attributes are stale, so the next synchronization
            // rebuilds them from the imported TriggerTime.
            if (!export)
                _forceUpdateFromTriggerTime = true;
        }

        public IEnumerable<IAttribute> CollectSynchronizedTriggerTimingAttributes()
        {
            return new IAttribute[]
            {
                DelayMode, TriggerTime, TriggerDelayTime, TriggerPercentage, ActualReferencePosition
            };
        }

        /// <summary>
        /// Same as the synchronized set without ActualReferencePosition, which only reflects the
        /// driver.
        /// </summary>
        public IEnumerable<IAttribute> CollectAttributesCausingWaveformAndMeasurementsUpdate()
        {
            return new IAttribute[]
            {
                DelayMode, TriggerTime, TriggerDelayTime, TriggerPercentage
            };
        }

        public IEnumerable<IAttribute> GetAttributesCausingLayoutChange()
        {
            return new IAttribute[]
            {
                DelayMode
            };
        }

        public IEnumerable<IAttribute> GetAttributesCausingTimeAxisChange()
        {
            return new IAttribute[]
            {
                TriggerTime
            };
        }

        public IEnumerable<IAttribute> GetAttributesCausingTriggerPositionFormattedValueChange()
        {
            return new IAttribute[]
            {
                DelayMode,
                TriggerDelayTime,
                TriggerPercentage
            };
        }

        /// <summary>
        /// With other gating modes the trigger attributes do not reset statistics and the list is
        /// empty.
        /// </summary>
        public IEnumerable<IAttribute> GetAttributesCausingStatisticsReset(Gating currentGating)
        {
            var attributesCausingStatisticsReset = new List<IAttribute>();

            if (currentGating == Gating.Record || currentGating == Gating.Custom)
            {
                // The trigger position is taken into account because the gate is relative to the trigger.
                attributesCausingStatisticsReset.Add(DelayMode);
                attributesCausingStatisticsReset.Add(TriggerTime);
                attributesCausingStatisticsReset.Add(TriggerDelayTime);
                attributesCausingStatisticsReset.Add(TriggerPercentage);
            }

            return attributesCausingStatisticsReset;
        }

        public IEnumerable<IAttribute> CollectAttributesCausingPersistenceClear()
        {
            return new List<IAttribute>
            {
                DelayMode,
                TriggerTime,
                TriggerDelayTime,
                TriggerPercentage,
                ActualReferencePosition
            };
        }

        public IEnumerable<IAttribute> CollectAttributesCausingAveragingReset()
        {
            return new List<IAttribute>
            {
                DelayMode,
                TriggerTime,
                TriggerDelayTime,
                TriggerPercentage,
                ActualReferencePosition
            };
        }

        /// <summary>
        /// The trigger time is recomputed from the next fetched waveform's timing on the
        /// cached-waveform path.
        /// </summary>
        public void SetTriggerPositionForNextFetch()
        {
            _setTriggerPositionForNextFetch = true;
        }

        public IEnumerable<IAttribute> GetAttributesRequiringMainGraphWaveformUpdate()
        {
            return new List<IAttribute>
            {
                DelayMode,
                TriggerTime,
                TriggerDelayTime,
                TriggerPercentage
            };
        }

        /// <summary>
        /// Converts driver settings to a trigger time, e.g. reference 70 %, a 10 ms record and a 1
        /// ms delay give 0.2 * 10 - 1 = 1 ms.
        /// </summary>
        private static double GetEquivalentTriggerTimeOfDriver(IDriverOperations driverOperations, double currentTimeSpanOfAcquiredRecord)
        {
            driverOperations.QueryReferencePosition(out var driverDelayPercentage);
            driverOperations.QueryTriggerDelayTime(out var driverDelayTime);

            return (driverDelayPercentage - ReferencePositionCenter) / MaximumReferencePosition * currentTimeSpanOfAcquiredRecord - driverDelayTime;
        }

        private static DoubleValueFormatter CreateTimeValueFormatter()
        {
            // Seconds are shown with milli to femto prefixes and five significant digits.
            const int includedSignificantDigits = 5;
            var units = UnitsFactory.CreateMetricUnits(
                Units.Second,
                new[]
                {
                    MetricPrefix.Milli, MetricPrefix.Micro, MetricPrefix.Nano, MetricPrefix.Pico, MetricPrefix.Femto
                });

            return NumericValueFormatterFactory.CreateSignificantDigitsDoubleValueFormatter(
                units,
                includedSignificantDigits,
                MetricValueFormat.FormattedValueAndUnits);
        }

        private static double GetTriggerDelayTimeSecondsMaximum(double maximumPossibleTimePerDiv, double defaultDivisions)
        {
            return maximumPossibleTimePerDiv * defaultDivisions;
        }

        // Delay mode off
        private void SynchronizeTriggerAttributesForDelayModeOff(IEnumerable<IAttribute> changedDriverAttributes, double currentTimeSpanOfAcquiredRecord, bool forceUpdateFromTriggerTime)
        {
            // If TriggerTime changed it wins over TriggerPercentage, even when both changed.
            if (changedDriverAttributes.Contains(TriggerTime) || forceUpdateFromTriggerTime)
            {
                // E.g. TriggerTime 2 ms in a 10 ms record gives 50 + 100 * 0.2 = 70 %; a record
                // span near zero gives 50 % and avoids dividing by it.
                TriggerPercentage.CurrentValue = EqualityUtility.EqualWithinTolerance(currentTimeSpanOfAcquiredRecord, 0)
                    ? ReferencePositionCenter
                    : ReferencePositionCenter + (MaximumReferencePosition * (TriggerTime.CurrentValue / currentTimeSpanOfAcquiredRecord));
            }
            else
            {
                // Inverse of the formula above, e.g. 70 % of a 10 ms record gives 2 ms.
                TriggerTime.CurrentValue = ((TriggerPercentage.CurrentValue - ReferencePositionCenter) / MaximumReferencePosition) * currentTimeSpanOfAcquiredRecord;
            }
        }

        /// <summary>
        /// In percentage mode the driver gets the percentage directly and no delay; the graph
        /// center is moved to keep its distance from the trigger.
        /// </summary>
        private void GetTriggerPropertiesForDelayModeOff(
            IDoubleAttribute mainGraphCenterTime,
            double nextTimeSpanOfAcquiredRecord,
            out double driverTriggerDelay,
            out double driverReferencePosition,
            out double nextTimeFromThumbnailCenterToTriggerPosition,
            out double nextTimeFromThumbnailCenterToMainGraphCenter)
        {
            var mainGraphCenter = mainGraphCenterTime.CurrentValue;
            var currentTriggerTime = TriggerTime.CurrentValue;
            var currentTriggerPercentage = TriggerPercentage.CurrentValue;

            driverTriggerDelay = 0;
            driverReferencePosition = currentTriggerPercentage;

            // Trigger offset from the next record's center, e.g. 70 % of a 20 ms record gives 4
            // ms.
            nextTimeFromThumbnailCenterToTriggerPosition = nextTimeSpanOfAcquiredRecord * ((currentTriggerPercentage - ReferencePositionCenter) / MaximumReferencePosition);

            // Shifts the center by the change in trigger offset, e.g. trigger offset 4 ms, current
            // trigger time 2 ms and center 1 ms give 3 ms.
            var nextTimeFromThumbnailCenterToMainGraph = nextTimeFromThumbnailCenterToTriggerPosition - currentTriggerTime + mainGraphCenter;
            var nextHalfTimeSpanOfAcquiredRecord = nextTimeSpanOfAcquiredRecord / 2.0;

            // The center is kept inside the next record, within plus or minus half its span.
            nextTimeFromThumbnailCenterToMainGraphCenter = MathUtility.CoerceIntoRange(-nextHalfTimeSpanOfAcquiredRecord, nextHalfTimeSpanOfAcquiredRecord, nextTimeFromThumbnailCenterToMainGraph);
        }

        // Delay mode on
        private void SynchronizeTriggerAttributesForDelayModeOn(
            IEnumerable<IAttribute> changedDriverAttributes,
            IDoubleAttribute mainGraphCenterTime,
            double currentTimeSpanOfAcquiredRecord,
            bool forceUpdateFromTriggerTime)
        {
            var mainGraphCenterTimeChanged = changedDriverAttributes.Contains(mainGraphCenterTime);
            var triggerTimeChanged = changedDriverAttributes.Contains(TriggerTime);
            // TriggerDelayTime is recomputed only when its inputs changed or an update is forced.
            if (mainGraphCenterTimeChanged || triggerTimeChanged || forceUpdateFromTriggerTime)
            {
                // Lowest delay keeps the trigger no earlier than the record start as seen from the
                // graph center, e.g. center 0 and a 10 ms record give -5 ms.
                var triggerDelayMinimum = mainGraphCenterTime.CurrentValue - (currentTimeSpanOfAcquiredRecord / 2);
                TriggerDelayTime.UpdateRangeAndValue(
                    mainGraphCenterTime.CurrentValue - TriggerTime.CurrentValue,
                    triggerDelayMinimum,
                    _triggerDelayTimeSecondsMaximum,
                    TriggerDelayTime.Units);
            }

            // TriggerTime is always recomputed from TriggerDelayTime so the two satisfy
            // TriggerTime = center - TriggerDelayTime, e.g. center 0 and delay -1 ms give 1 ms.
            var triggerTimeMinimum = -_triggerDelayTimeSecondsMaximum - mainGraphCenterTime.CurrentValue;
            TriggerTime.UpdateRangeAndValue(
                mainGraphCenterTime.CurrentValue - TriggerDelayTime.CurrentValue,
                triggerTimeMinimum,
                currentTimeSpanOfAcquiredRecord / 2,
                TriggerTime.Units);
        }

        private void SynchronizeTriggerAttributes(IDoubleAttribute mainGraphCenterTime, double currentTimeSpanOfAcquiredRecord, IEnumerable<IAttribute> changedDriverAttributes)
        {
            if (DelayMode.CurrentValue)
            {
                SynchronizeTriggerAttributesForDelayModeOn(changedDriverAttributes, mainGraphCenterTime, currentTimeSpanOfAcquiredRecord, _forceUpdateFromTriggerTime);
            }
            else
            {
                SynchronizeTriggerAttributesForDelayModeOff(changedDriverAttributes, currentTimeSpanOfAcquiredRecord, _forceUpdateFromTriggerTime);
            }

            // Clearing here makes a forced update apply to exactly one synchronization.
            _forceUpdateFromTriggerTime = false;
        }

        /// <summary>
        /// Places the trigger in the next record and chooses the driver settings from the delay.
        /// </summary>
        private void GetTriggerPropertiesForDelayModeOn(
            double nextTimeSpanOfAcquiredRecord,
            out double driverTriggerDelay,
            out double driverReferencePosition,
            out double nextTimeFromThumbnailCenterToTriggerPosition,
            out double nextTimeFromThumbnailCenterToMainGraphCenter,
            out double nextTimeFromTriggerPositionToMainGraphCenter)
        {
            // Negated so positive values put the trigger after the graph center, e.g.
            // TriggerDelayTime -2 ms gives 2 ms.
            var currentTriggerDelayTime = -TriggerDelayTime.CurrentValue;

            var nextHalfTimeSpanOfAcquiredRecord = nextTimeSpanOfAcquiredRecord / 2.0;
            // Fits within half the record: graph center stays at the record center, e.g. 2 ms in a
            // 10 ms record.
            if (currentTriggerDelayTime <= nextHalfTimeSpanOfAcquiredRecord)
            {
                nextTimeFromThumbnailCenterToMainGraphCenter = 0;
                nextTimeFromThumbnailCenterToTriggerPosition = currentTriggerDelayTime;
            }
            else if (currentTriggerDelayTime <= nextTimeSpanOfAcquiredRecord)
            {
                // Beyond half a span the trigger is pinned at the record's end and the graph
                // center moves back, e.g. 7 ms in 10 ms gives a center at -2 ms.
                nextTimeFromThumbnailCenterToTriggerPosition = nextHalfTimeSpanOfAcquiredRecord;
                nextTimeFromThumbnailCenterToMainGraphCenter =
                    nextTimeFromThumbnailCenterToTriggerPosition - currentTriggerDelayTime;
            }
            else
            {
                // Beyond a whole span the graph center is pinned at the record start.
                nextTimeFromThumbnailCenterToTriggerPosition = nextHalfTimeSpanOfAcquiredRecord;
                nextTimeFromThumbnailCenterToMainGraphCenter = -nextHalfTimeSpanOfAcquiredRecord;
            }

            // E.g. 7 ms in a 10 ms record gives -2 - 5 = -7 ms, the negated delay.
            nextTimeFromTriggerPositionToMainGraphCenter = nextTimeFromThumbnailCenterToMainGraphCenter -
                                                           nextTimeFromThumbnailCenterToTriggerPosition;

            // A trigger at or before the center is handled by a driver delay with the reference
            // centered, e.g. TriggerDelayTime 3 ms gives a 3 ms driver delay at 50 %.
            if (nextTimeFromThumbnailCenterToTriggerPosition <= 0)
            {
                driverReferencePosition = ReferencePositionCenter;
                driverTriggerDelay = -nextTimeFromThumbnailCenterToTriggerPosition;
            }
            else
            {
                // A trigger after the center is handled by moving the reference position instead,
                // e.g. 2 ms in 10 ms gives 70 % and 5 ms gives 100 %.
                driverTriggerDelay = 0;
                var thumbnailTriggerPosition =
                    (nextTimeFromThumbnailCenterToTriggerPosition / nextTimeSpanOfAcquiredRecord) * MaximumReferencePosition;
                driverReferencePosition = thumbnailTriggerPosition + ReferencePositionCenter;
            }
        }
    }
}
