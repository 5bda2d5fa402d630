/*
 * Computes a waveform from two time-domain channels combined by an arithmetic operation, and gives
 * it the attributes, measurements and panels of a hardware channel. The channel is built either
 * from constructor arguments or by duplicating another instance attribute by attribute.
 * UpdateWaveform combines the sources' raw, displayed and thumbnail waveforms through
 * MathDataCollection, and the result always takes source A's timing. QueryConfiguration queues
 * source refreshes on a batched setter. ConfigureChannel then resets statistics when a source or
 * the operation changes. Persistence and averaging resets also follow the sources' own attributes,
 * so editing a source channel clears this channel's history too.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Newtonsoft.Json.Linq;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Numerics;
using NationalInstruments.Controls.Shell;
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.InstrumentFramework.Controls.Menu;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Essentials;
using NationalInstruments.InstrumentFramework.Plugin;
using NationalInstruments.Semiconductor.Specifications;
using NationalInstruments.Shell;
using Res = NationalInstruments.InstrumentFramework.Scope.Resources.Strings;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Represents a math channel: a software channel whose waveform is computed sample by sample
    /// from two time-domain sources (through <see cref="MathDataCollection"/>), drawn and measured
    /// like a hardware channel.
    /// </summary>
    internal sealed class MathChannel : SoftwareChannel, IScopeChannel, ITimeDomainChannel, IProvideAttributesCausingPersistenceClear, IProvideAttributesCausingAveragingReset
    {
        /// <summary>
        /// Prefix of ChannelNumber; MathIndex 2 yields "M2".
        /// </summary>
        private const string ShortDisplayLetter = "M";
        /// <summary>
        /// Fallback scale when source A has no scale found in the list below.
        /// </summary>
        private const double DefaultVoltsPerDiv = 1.0;
        /// <summary>
        /// Bounds the vertical offset to ±1E+6 V.
        /// </summary>
        private const double MaximumVerticalOffset = 1E+6;

        /// <summary>
        /// The same 1-2-5 steps as a hardware channel, unbounded by any device range, since the
        /// result of an operation can be far larger or smaller than either source.
        /// </summary>
        private static readonly IList<double> _possibleVoltsPerDivision = new List<double>
        {
            0.0001, 0.0002, 0.0005, 0.001, 0.002, 0.005, 0.01, 0.02, 0.05, 0.1, 0.2, 0.5, 1,
            2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000
        };

        /// <summary>
        /// The user-facing labels of the two draw modes; the constructor starts on
        /// default(DisplayMode), which is ConnectedLines.
        /// </summary>
        private static readonly IDictionary<DisplayMode, string> _supportedDisplayModeEnumValuePairs = new Dictionary<DisplayMode, string>
        {
            { Internal.DisplayMode.ConnectedLines, "Lines" },
            { Internal.DisplayMode.Points, "Points" },
        };

        /// <summary>
        /// The six operations offered and their labels. CreateTierOneIndicatorString writes its
        /// text for each of them, with Add handled by the default branch.
        /// </summary>
        private static readonly IDictionary<MathOperation, string> _operationEnumValuePairs = new Dictionary<MathOperation, string>
        {
            { MathOperation.Add, InstrumentFramework.Resources.Strings.Addition },
            { MathOperation.Subtract, InstrumentFramework.Resources.Strings.Subtraction },
            { MathOperation.Multiply, InstrumentFramework.Resources.Strings.Multiplication },
            { MathOperation.Divide, InstrumentFramework.Resources.Strings.Division },
            { MathOperation.AddOverTwo, InstrumentFramework.Resources.Strings.AdditionOverTwo },
            { MathOperation.SubtractOverTwo, InstrumentFramework.Resources.Strings.SubtractionOverTwo },
        };

        private readonly HardwareChannelMeasurementCollection _measurements;
        private readonly IEnumAttribute<DataDisplayMode> _dataDisplayMode;
        private readonly IStringAttribute _displayColor;

        public MathChannel(SoftwareChannelConstructorParameters parameters, string sourceA, string sourceB, long mathIndex, MathOperation operation, MeasurementSettings measurementSettings, IEnumAttribute<DataDisplayMode> dataDisplayMode, int chosenSite)
            : base(parameters)
        {
            // The constructor keeps the caller's attribute; the clone constructor takes the
            // memento's instead.
            _dataDisplayMode = dataDisplayMode;
            // The channel itself is the default other channel of its two-channel measurements, as
            // for a hardware channel.
            _measurements = new HardwareChannelMeasurementCollection(measurementSettings, Units.Volts, false, parameters.Name);

            // Read-only and unsynchronized, with a lower bound of 1, so numbering starts at M1; it
            // changes only through configuration import.
            MathIndex = AttributeFactory.CreateIntegerAttribute(AttributeAccessBehavior.AlwaysReadOnly, UpdateBehavior.Unsynchronized, new HelpSource("Scope.MathIndex"), UnitsFactory.CreateMetricUnits(Units.None), 1, Int32.MaxValue, mathIndex);
            // Sources and operation only change while the devices are stopped, like the source of
            // an FFT channel; a change recomputes the waveform from the last acquisition.
            SourceA = AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.InactiveSessionReadOnly, UpdateBehavior.UpdatesOnlyWhenDevicesAreStopped, new HelpSource("Scope.MathChannel.SourceA"), GetSupportedSourcePairs<Channel>(sourceA), sourceA);
            SourceB = AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.InactiveSessionReadOnly, UpdateBehavior.UpdatesOnlyWhenDevicesAreStopped, new HelpSource("Scope.MathChannel.SourceB"), GetSupportedSourcePairs<Channel>(sourceB), sourceB);
            Operation = AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.InactiveSessionReadOnly, UpdateBehavior.UpdatesOnlyWhenDevicesAreStopped, new HelpSource("Scope.MathChannel.Operation"), _operationEnumValuePairs, operation);

            DisplayMode = AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.MonitorModeReadOnly, UpdateBehavior.AllSessions, new HelpSource("Scope.MathChannel.DisplayMode"), _supportedDisplayModeEnumValuePairs, default(DisplayMode));
            DoubleValueFormatter formatter = NumericValueFormatterFactory.CreateSignificantDigitsDoubleValueFormatter(UnitsFactory.CreateMetricUnits(Units.Volts, Constants.SupportedPrefixesForVoltageAttributes.ToArray()), 5);
            VerticalOffset = AttributeFactory.CreateDoubleCoercibleAttribute(AttributeAccessBehavior.MonitorModeReadOnly, UpdateBehavior.AllSessions, new HelpSource("Scope.MathChannel.VerticalOffset"), minimum: -MaximumVerticalOffset, maximum: MaximumVerticalOffset, initialValue: 0.0, formatter: formatter);
            VerticalPosition = AttributeFactory.CreateDoubleCoercibleAttribute(AttributeAccessBehavior.InactiveSessionReadOnly, UpdateBehavior.AllSessions, new HelpSource("Scope.MathChannel.VerticalPosition"), minimum: -10000.0, maximum: 10000.0, timeout: 0.05, initialValue: Constants.DefaultVerticalPosition, formatter: NumericValueFormatterFactory.CreateDigitsOfPrecisionDoubleValueFormatter(UnitsFactory.CreateMetricUnits(Units.NormalizedFullScale), 3));
            // Source A's scale is looked up while it is still a channel name, before any source
            // attribute is queried.
            YUnitsPerDiv = AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.InactiveSessionReadOnly, UpdateBehavior.AllSessions, new HelpSource("Scope.MathChannel.VoltsPerDiv"), GetVoltsPerDivPairs(), GetInitialVoltsPerDiv(sourceA));

            // The three waveforms start empty and are filled only by UpdateWaveform.
            RawData = AttributeFactory.CreateDoubleRelativeWaveformAttribute(AttributeAccessBehavior.AlwaysReadOnly, UpdateBehavior.SingleSession, new HelpSource("Scope.MathChannel.RawData"));
            Waveform = AttributeFactory.CreateDoubleRelativeWaveformAttribute(AttributeAccessBehavior.AlwaysReadOnly, UpdateBehavior.SingleSession, new HelpSource("Scope.MathChannel.Waveform"));
            ThumbnailWaveform = AttributeFactory.CreateDoubleRelativeWaveformAttribute(AttributeAccessBehavior.AlwaysReadOnly, UpdateBehavior.SingleSession, new HelpSource("Scope.MathChannel.ThumbnailWaveform"));
            // Built from the sources and operation just created above, so it must follow them.
            TierOneIndicatorString = AttributeFactory.CreateStringAttribute(AttributeAccessBehavior.AlwaysReadOnly, UpdateBehavior.Unsynchronized, new HelpSource("Scope.MathChannel.TierOneIndicator"), CreateTierOneIndicatorString());
            ZIndex = ZIndexUtility.CreateZIndexAttribute("Scope.MathChannel.ZIndex");

            // The starting value is taken before PlotColor is reassigned, but every read of
            // DisplayColor overwrites it from Enabled and PlotColor.
            _displayColor = AttributeFactory.CreateStringAttribute(AttributeAccessBehavior.MonitorModeReadOnly, UpdateBehavior.AllSessions, new HelpSource("Scope.MathChannel.DisplayColor"), PlotColor.CurrentValue);
            // The colour is chosen by the channel index, so math channels at different indexes get
            // different colours from the shared palette.
            PlotColor.CurrentValue = Controls.PlotColors.GetPlotColorStringForIndex(parameters.ChannelIndex);

            OnSiteFilterSettingsChanged(this, chosenSite);
        }

        public MathChannel(MathChannel clone, IChannelCollection channelCollection)
            : base(clone, channelCollection)
        {
            // The collection of a clone is the memento, whose data display mode the copy follows.
            _dataDisplayMode = ((InstrumentMemento)channelCollection).Timing.DataDisplay;
            // The measurement collection is duplicated with false, the same flag the constructor
            // passes to a new collection.
            _measurements = clone._measurements.Duplicate(false);
            // Each attribute is duplicated separately so the copy and the original can change
            // independently; the base constructor handles the inherited attributes.
            MathIndex = clone.MathIndex.Duplicate();
            SourceA = clone.SourceA.Duplicate();
            SourceB = clone.SourceB.Duplicate();
            Operation = clone.Operation.Duplicate();
            DisplayMode = clone.DisplayMode.Duplicate();
            VerticalOffset = clone.VerticalOffset.Duplicate();
            VerticalPosition = clone.VerticalPosition.Duplicate();
            YUnitsPerDiv = clone.YUnitsPerDiv.Duplicate();
            RawData = clone.RawData.Duplicate();
            Waveform = clone.Waveform.Duplicate();
            ThumbnailWaveform = clone.ThumbnailWaveform.Duplicate();
            TierOneIndicatorString = clone.TierOneIndicatorString.Duplicate();
            ZIndex = clone.ZIndex.Duplicate();
            _displayColor = clone._displayColor.Duplicate();
        }

        /// <summary>Gets the number of this math channel (1, 2, ...), shown as M1, M2, ...</summary>
        public IIntegerAttribute MathIndex { get; }

        /// <summary>Gets the name of the first operand's channel.</summary>
        public IEnumAttribute<string> SourceA { get; }

        /// <summary>Gets the name of the second operand's channel.</summary>
        public IEnumAttribute<string> SourceB { get; }

        public IEnumAttribute<MathOperation> Operation { get; }

        /// <summary>Gets the hardware channel named by <see cref="SourceA"/>, or null when there is none.</summary>
        public Channel SourceAChannel => GetChannelForSource(SourceA.CurrentValue) as Channel;

        /// <summary>Gets the hardware channel named by <see cref="SourceB"/>, or null when there is none.</summary>
        public Channel SourceBChannel => GetChannelForSource(SourceB.CurrentValue) as Channel;

        /// <summary>Gets the expression the channel computes, e.g. "ch0 + ch1", shown in place of a source.</summary>
        public IStringAttribute TierOneIndicatorString { get; }

        /// <summary>
        /// Formatted with the invariant culture so the label never picks up locale digit grouping.
        /// </summary>
        public string ChannelNumber => ShortDisplayLetter + MathIndex.CurrentValue.ToString(CultureInfo.InvariantCulture);

        public IEnumAttribute<DisplayMode> DisplayMode { get; }

        public BaseMeasurementCollection MeasurementCollection => _measurements;

        public IDoubleRelativeWaveformAttribute RawData { get; }

        public IDoubleRelativeWaveformAttribute Waveform { get; }

        public IDoubleRelativeWaveformAttribute ThumbnailWaveform { get; }

        public IDoubleAttribute VerticalOffset { get; }

        public IDoubleAttribute VerticalPosition { get; }

        public IEnumAttribute<double> YUnitsPerDiv { get; }

        /// <summary>Gets the span of the graph at the current scale (volts per division times the divisions).</summary>
        public double VerticalRangeValue => YUnitsPerDiv.CurrentValue * Constants.TimeDomainVerticalDivisions;

        public IIntegerAttribute ZIndex { get; }

        /// <summary>Gets the plot colour, or a transparent colour while the channel is disabled.</summary>
        public IStringAttribute DisplayColor
        {
            get
            {
                // Rewritten on every read, so the colour block always follows the current Enabled
                // and PlotColor values; the stored value is the transparent colour while disabled.
                _displayColor.CurrentValue = Enabled.CurrentValue ? PlotColor.CurrentValue : "#00FFFFFF";
                return _displayColor;
            }
        }

        /// <summary>A math channel is shown only while both of its sources match the user filter.</summary>
        public override bool MatchesUserFilter =>
            (SourceAChannel?.MatchesUserFilter ?? false) && (SourceBChannel?.MatchesUserFilter ?? false);

        public override IChannel Duplicate(IChannelCollection channelCollection)
        {
            return new MathChannel(this, channelCollection);
        }

        public override IEnumerable<IAttribute> GetChannelAttributesCausingLayoutChange()
        {
            // Alias, enabled state and colour change the header block; sources and operation
            // change the expression row.
            return base.GetChannelAttributesCausingLayoutChange().Concat(new IAttribute[] { Alias, Enabled, PlotColor, SourceA, SourceB, Operation });
        }

        /// <summary>
        /// Recomputes the three waveforms from the sources' waveforms of the same kind. Without
        /// both sources the waveforms are cleared.
        /// </summary>
        public void UpdateWaveform()
        {
            // Both sources must also be time-domain channels; otherwise the waveforms and
            // measurement values are cleared rather than left stale.
            var sourceA = SourceAChannel as ITimeDomainChannel;
            var sourceB = SourceBChannel as ITimeDomainChannel;
            if (sourceA == null || sourceB == null)
            {
                ClearWaveformAndMeasurements();
                return;
            }

            // Each waveform kind is combined only with the same kind from both sources, so raw
            // data stays unmerged with interpolated data.
            UpdateWaveformFromSources(RawData, sourceA.RawData, sourceB.RawData);
            UpdateWaveformFromSources(Waveform, sourceA.Waveform, sourceB.Waveform);
            UpdateWaveformFromSources(ThumbnailWaveform, sourceA.ThumbnailWaveform, sourceB.ThumbnailWaveform);
        }

        /// <summary>
        /// Measurements are only recomputed when statistics are requested, as for a hardware channel.
        /// </summary>
        public void UpdateMeasurements(IRange measurementTimeRange, bool updateStatistics, IEnumerable<ITimeDomainChannel> otherChannels)
        {
            // Without statistics requested, the measurement values from the last computation stay
            // as they are.
            if (updateStatistics)
            {
                // The other channels are passed on for two-channel measurements.
                _measurements.Update(RawData, Waveform, measurementTimeRange, otherChannels);
            }
        }

        public void ClearWaveformAndMeasurements()
        {
            RawData.ClearWaveform();
            Waveform.ClearWaveform();
            ThumbnailWaveform.ClearWaveform();
            _measurements.ClearValues();
        }

        public void ResetChannelStatistics()
        {
            _measurements.ResetStatistics();
        }

        /// <summary>
        /// Updates the channel from the session configuration: a change of source or operation
        /// restarts the statistics.
        /// </summary>
        public void ConfigureChannel(IUpdateInformation updateInformation)
        {
            // Only the three attributes from GetAttributesCausingWaveformAndMeasurementUpdates
            // count, so alias or scale edits keep the statistics.
            if (GetAttributesCausingWaveformAndMeasurementUpdates().Any(attribute => updateInformation.ChangedDriverAttributes.Contains(attribute)))
            {
                ResetChannelStatistics();
            }

            // Rebuilt on every call, not only on source changes, because the source channels'
            // aliases may have changed.
            TierOneIndicatorString.CurrentValue = CreateTierOneIndicatorString();
        }

        /// <summary>
        /// Refreshes the source choices with the channels now present. A source that is gone is
        /// replaced by the first available channel.
        /// </summary>
        public void QueryConfiguration(BatchedAttributeSetter attributeSetter)
        {
            // Both sources are refreshed independently, so A and B may end up on the same channel.
            UpdateSource(SourceA, attributeSetter);
            UpdateSource(SourceB, attributeSetter);
            // Queued after the two source updates, so the expression text is built from the
            // sources they set.
            attributeSetter.AddAction(() =>
            {
                TierOneIndicatorString.CurrentValue = CreateTierOneIndicatorString();
                // Statistics are offered only while the channel is enabled.
                _measurements.ToggleStatisticsAvailability(Enabled.CurrentValue);
            }, true);
        }

        public IEnumerable<IAttribute> GetAttributesCausingWaveformAndMeasurementUpdates()
        {
            return new IAttribute[] { SourceA, SourceB, Operation };
        }

        public IEnumerable<IAttribute> GetTierOneIndicatorAttributes()
        {
            return new IAttribute[] { TierOneIndicatorString };
        }

        public IEnumerable<IAttribute> CollectAttributesCausingPersistenceClear()
        {
            // Display settings are listed here alongside the sources and operation, so moving or
            // rescaling the trace also clears persistence.
            return new IAttribute[] { Enabled, PlotVisible, SourceA, SourceB, Operation, DisplayMode, VerticalOffset, VerticalPosition, YUnitsPerDiv }
                .Concat(CollectSourceAttributes<IProvideAttributesCausingPersistenceClear>(source => source.CollectAttributesCausingPersistenceClear()));
        }

        public IEnumerable<IAttribute> CollectAttributesCausingAveragingReset()
        {
            // Only data-affecting attributes reset averaging; the display settings are left out.
            return new IAttribute[] { Enabled, SourceA, SourceB, Operation }
                .Concat(CollectSourceAttributes<IProvideAttributesCausingAveragingReset>(source => source.CollectAttributesCausingAveragingReset()));
        }

        /// <summary>
        /// Creates the tier-two list of the math channel: name, status, sources and operation,
        /// scale, and a button that deletes the channel.
        /// </summary>
        public ViewModelAttributeListCreatorDelegate CreateAttributeListCreatorDelegate(IInstrument instrument)
        {
            return () =>
            {
                // A new command is created each time the list is built, bound to the instrument
                // given here.
                var deleteChannelCommand = new RelayCommand(o => DeleteChannel(instrument), o => CanDeleteChannel(instrument));
                var builder = new TierTwoViewModelAttributeBuilder(instrument);
                using (builder.AddGroup(Name.CurrentValue))
                {
                    builder.AddItem(Alias.CreateStringViewModelAttribute(instrument, null, Res.Name, true, StringControlType.TextBox));
                    builder.AddItem(Enabled.CreateEnumViewModelAttribute(instrument, null, Res.Status, EnumControlType.ComboBox));
                    // Source A, operation and source B are listed in the order they read in the
                    // expression.
                    builder.AddItem(SourceA.CreateEnumViewModelAttribute(instrument, null, Res.SourceA, EnumControlType.ComboBox));
                    builder.AddItem(Operation.CreateEnumViewModelAttribute(instrument, null, Res.Operation, EnumControlType.ComboBox));
                    builder.AddItem(SourceB.CreateEnumViewModelAttribute(instrument, null, Res.SourceB, EnumControlType.ComboBox));
                    builder.AddItem(YUnitsPerDiv.CreateEnumViewModelAttribute(instrument, null, Res.VoltsPerDiv, EnumControlType.ComboBox));
                    builder.AddItem(VerticalOffset.CreateDoubleViewModelAttribute(instrument, null, Res.VerticalOffset, NumericTextBoxInteractionModes.AutoIncrementAndText));
                    builder.AddItem(VerticalPosition.CreateDoubleViewModelAttribute(instrument, null, Res.VerticalPosition, NumericTextBoxInteractionModes.AutoIncrementAndText));
                }

                // Added after the group closes, so the delete button sits below the grouped
                // settings.
                builder.AddCustomItem(new VisualFactory(() => new ShellButton
                {
                    Style = (Style)InstrumentPanelsResources.Instance["TierTwoButtonStyle"],
                    Content = Res.DeleteChannel,
                    Command = deleteChannelCommand
                }));

                return builder.ViewModelAttributes;
            };
        }

        public ViewModelAttributeListCreatorDelegate CreateAttributeListCreatorDelegateForMeasurements(InstrumentViewModel instrumentViewModel, VisualFactory measurementsConfigurationViewFactory)
        {
            // The measurement list holds only the supplied configuration view; the builder is
            // created anew on each call.
            return () =>
            {
                var builder = new TierTwoViewModelAttributeBuilder(instrumentViewModel.Instrument);
                builder.AddCustomItem(measurementsConfigurationViewFactory);
                return builder.ViewModelAttributes;
            };
        }

        /// <summary>
        /// Adds the math channel's block to the settings panel: colour and name, the expression,
        /// and the scale and position of the trace.
        /// </summary>
        public void CreateSettingsPanelViewModelAttributesForChannel(ISettingsPanelViewModelAttributeBuilder builder, bool showBlockSeparator, VisualFactory voltsPerDivViewFactory, VisualFactory tierOneIndicatorViewFactory, ContextMenuService contextMenuService)
        {
            // The block takes the transparent display colour while disabled, and the early return
            // inside it still closes the block through using.
            using (builder.AddBlock(showBlockSeparator, DisplayColor.CurrentValue, contextMenuService))
            {
                ISettingsPanelGroupTierTwoInformation tierTwoInformation =
                    SettingsPanelGroupTierTwoInformationFactory.CreateSettingsPanelTierTwoInformation(
                        Constants.SoftwareChannelSettingsTierTwoWindowIdentifier,
                        Name.CurrentValue,
                        new HelpSource("Scope.MathChannelSettings"));

                using (builder.AddRow(ScopeSettingsPanelRowTemplates.MathChannelHeaderRowLayoutInformation, tierTwoInformation))
                {
                    builder.AddItem(DisplayColor.CreateReadOnlyColorViewModelAttribute(builder.AttributeUpdater, builder.Parent, string.Empty, ChannelNumber, false, true));
                    builder.AddItem(Alias.CreateReadOnlyStringViewModelAttribute(builder.AttributeUpdater, builder.Parent, string.Empty, StringControlType.Label, ViewModelAttributeOptions.NoBinding));
                }

                using (builder.AddRow())
                {
                    builder.AddItem(TierOneIndicatorString.CreateReadOnlyStringViewModelAttribute(builder.AttributeUpdater, builder.Parent, Res.Operation, StringControlType.Label, ViewModelAttributeOptions.NoBinding));
                }

                // A disabled channel shows only its name and expression; scale and position are
                // hidden.
                if (!Enabled.CurrentValue)
                {
                    return;
                }

                using (builder.AddRow(ScopeSettingsPanelRowTemplates.ScopeChannelConfigurationRowLayoutInformation))
                {
                    builder.AddCustomItem(voltsPerDivViewFactory);
                    builder.AddItem(VerticalPosition.CreateDoubleViewModelAttribute(builder.AttributeUpdater, builder.Parent, Res.VerticalPositionShort, NumericTextBoxInteractionModes.AutoIncrementAndText));
                }
            }
        }

        /// <summary>
        /// Null when source A does not resolve.
        /// </summary>
        protected override IPinSiteConfiguration GetPinSiteConfiguration()
        {
            // The pin and site of a math channel are those of its first source.
            return SourceAChannel?.PinSiteConfiguration;
        }

        protected override IEnumerable<IAttribute> CollectSynchronizedSoftwareChannelAttributes()
        {
            // Waveforms and measurement attributes are synchronized; the display colour is not in
            // this list.
            var attributes = new List<IAttribute>
            {
                MathIndex, SourceA, SourceB, Operation, DisplayMode, VerticalOffset, VerticalPosition, YUnitsPerDiv, RawData, Waveform, ThumbnailWaveform, TierOneIndicatorString, ZIndex
            };
            attributes.AddRange(_measurements.CollectSynchronizedMeasurementAttributes());
            return attributes;
        }

        protected override void ExchangeSoftwareChannelConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            // The cast throws InvalidCastException if a lexicon of another type is passed; its
            // keys name each stored attribute.
            var scopeLexicon = (ConfigurationLexicon)lexicon;
            // DisplayMode and ZIndex are not exchanged, so an import leaves them unchanged.
            lexicon.ExchangeConfiguration(container, scopeLexicon.MathIndex, MathIndex, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.SourceA, SourceA, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.SourceB, SourceB, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.MathOperation, Operation, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.VoltsPerDiv, YUnitsPerDiv, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.VerticalOffset, VerticalOffset, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.VerticalPosition, VerticalPosition, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.Measurements, MeasurementCollection, export);
            if (!export)
            {
                // Imported sources or operation may differ, so the expression is rebuilt; on
                // export nothing changes.
                TierOneIndicatorString.CurrentValue = CreateTierOneIndicatorString();
            }
        }

        private static IDictionary<double, string> GetVoltsPerDivPairs()
        {
            var voltageFormatter = new DoubleValueFormatter(DoubleFormattingMode.RejectInlineEditing, unit: UnitsFactory.CreateMetricUnits(Units.Volts));
            // Keys are the step values and labels are formatted in volts with the current UI
            // culture, for example 0.5 shown with a metric prefix. The dictionary is built anew
            // for each call.
            return _possibleVoltsPerDivision.ToDictionary(
                voltsPerDiv => voltsPerDiv,
                voltsPerDiv => voltageFormatter.FormatValueWithUnit(voltsPerDiv, new ValuePresenterArgs(null, CultureInfo.CurrentUICulture)));
        }

        /// <summary>
        /// Starts at the scale of source A, so the result of adding two equal signals fits the
        /// screen the sources fit; the default is used when the source has no such step.
        /// </summary>
        private double GetInitialVoltsPerDiv(string sourceA)
        {
            // Null when the source is missing or not a time-domain channel.
            var sourceVoltsPerDiv = (GetChannelForSource(sourceA) as ITimeDomainChannel)?.YUnitsPerDiv.CurrentValue;
            // Example: source at 0.5 V/div keeps 0.5; a source at 0.3 V/div, not a listed step,
            // gives the 1 V/div default.
            return sourceVoltsPerDiv.HasValue && _possibleVoltsPerDivision.Contains(sourceVoltsPerDiv.Value)
                ? sourceVoltsPerDiv.Value
                : DefaultVoltsPerDiv;
        }

        private void UpdateSource(IEnumAttribute<string> source, BatchedAttributeSetter attributeSetter)
        {
            var sourcePairs = GetSupportedSourcePairs<Channel>(source.CurrentValue);
            // With no channel to offer the source is left as it is, keeping its name even if that
            // channel is gone.
            if (!sourcePairs.Any())
            {
                return;
            }

            // A still-offered source keeps its value; otherwise the first key the dictionary
            // enumerates is taken.
            string newSource = sourcePairs.ContainsKey(source.CurrentValue) ? source.CurrentValue : sourcePairs.Keys.First();
            attributeSetter.AddAction(() => source.UpdateSupportedEnumValuePairsAndValue(sourcePairs, newSource), true);
        }

        private void UpdateWaveformFromSources(IDoubleRelativeWaveformAttribute target, IDoubleRelativeWaveformAttribute sourceA, IDoubleRelativeWaveformAttribute sourceB)
        {
            // The timing of the result is that of source A; both sources come from the same
            // acquisition, and the result is as long as the shorter one.
            RelativeWaveform<double> waveformA = sourceA.CurrentValue;
            // The operation is read at compute time, so a changed operation applies on the next
            // update of the last acquisition.
            var mathData = new MathDataCollection(waveformA.GetData(), sourceB.CurrentValue.GetData(), Operation.CurrentValue);
            // The acquisition mode is also taken from source A.
            target.UpdateWaveform(waveformA.StartTime, waveformA.TimeOffset, waveformA.SampleInterval, sourceA.AcquisitionMode, mathData.GetRawData());
        }

        private string CreateTierOneIndicatorString()
        {
            // The source's alias is preferred; the stored name is shown when the channel does not
            // resolve. Example: aliases ch0 and ch1 with Divide give "ch0 / ch1".
            string sourceA = SourceAChannel?.Alias.CurrentValue ?? SourceA.CurrentValue;
            string sourceB = SourceBChannel?.Alias.CurrentValue ?? SourceB.CurrentValue;
            switch (Operation.CurrentValue)
            {
                case MathOperation.Subtract:
                    return $"{sourceA} - {sourceB}";
                case MathOperation.Multiply:
                    return $"{sourceA} * {sourceB}";
                case MathOperation.Divide:
                    return $"{sourceA} / {sourceB}";
                case MathOperation.AddOverTwo:
                    return $"({sourceA} + {sourceB}) / 2";
                case MathOperation.SubtractOverTwo:
                    return $"({sourceA} - {sourceB}) / 2";
                default:
                    return $"{sourceA} + {sourceB}";
            }
        }

        private IEnumerable<IAttribute> CollectSourceAttributes<T>(Func<T, IEnumerable<IAttribute>> collect) where T : class
        {
            // OfType drops null sources and those not implementing T, and a null result from
            // collect counts as no attributes.
            return new[] { SourceAChannel, SourceBChannel }
                .OfType<T>()
                .SelectMany(source => collect(source) ?? Enumerable.Empty<IAttribute>());
        }
    }
}
