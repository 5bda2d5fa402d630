using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Newtonsoft.Json.Linq;
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.InstrumentFramework.Controls.Menu;
using NationalInstruments.InstrumentFramework.Plugin;
using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.InstrumentFramework.Scope.Measurement;
using NationalInstruments.InstrumentFramework.Scope.Resources;
using NationalInstruments.Semiconductor.Specifications;
using NationalInstruments.Shell;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Utilities;
using NationalInstruments.InstrumentFramework.Converters;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Represents an FFT channel. This class computes the FFT, applies averaging, and updates measurements.
    /// </summary>
    internal sealed class FFTChannel : NationalInstruments.InstrumentFramework.FFTChannel, IScopeChannel
    {
        private const string ShortDisplayLetter = "F";
        private readonly FFTChannelMeasurementCollection _measurements;
        private bool _lastWaveformWasPeakDetect;

        /// <summary>
        /// Initializes a new instance of the <see cref="FFTChannel"/> class.
        /// </summary>
        /// <param name="parameters">Information about what instrument and session this channel belongs to.</param>
        /// <param name="source">Initial source for FFT channel.</param>
        /// <param name="fftIndex">FFT Index</param>
        /// <param name="timing">Everything X-axis related, including record length, sample rate.</param>
        /// <param name="frequencyDomainGraphSettings">Frequency-domain graph-specific settings (e.g. units).</param>
        /// <param name="measurementSettings">Measurement settings.</param>
        /// <param name="chosenSite">Initial site.</param>
        public FFTChannel(SoftwareChannelConstructorParameters parameters, string source, long fftIndex, Timing timing, IFrequencyDomainGraphSettings frequencyDomainGraphSettings, MeasurementSettings measurementSettings, Int32 chosenSite)
            : base(parameters, fftIndex)
        {
            // Measurement units are fixed from the graph settings at construction; later unit
            // changes reach the collection through Update, which rebuilds the units of every
            // amplitude measurement.
            _measurements = new FFTChannelMeasurementCollection(measurementSettings, frequencyDomainGraphSettings.FFTUnits.CurrentValue);

            // Passing null as the current value lists every supported time-domain channel; the
            // source cannot be changed while a session is active and only takes effect while
            // devices are stopped.
            TimeDomainSource = AttributeFactory.CreateEnumAttribute(
                AttributeAccessBehavior.InactiveSessionReadOnly,
                UpdateBehavior.UpdatesOnlyWhenDevicesAreStopped,
                new HelpSource(this, "Scope.FFTChannel.Source"),
                GetSupportedSourcePairs<ITimeDomainChannel>(null),
                source);

            // The cast assumes the initial source names an existing time-domain channel; a missing
            // source fails here rather than later.
            var timeDomainSource = (ITimeDomainChannel)GetChannelForSource(TimeDomainSource.CurrentValue);
            PlotColor.CurrentValue = timeDomainSource.PlotColor.CurrentValue;
            Enabled.CurrentValue = timeDomainSource.Enabled.CurrentValue;
            // Converts the source's vertical range, taken as peak-to-peak, to RMS of a full-scale
            // sine: range / (2 * sqrt 2). For a 10 V range this gives about 3.536 Vrms.
            HardwareSourceRangeInRms = timeDomainSource.VerticalRangeValue / (2 * Math.Sqrt(2));

            // Runs last so the site filter sees the colour, enable state and range already copied
            // from the source.
            OnSiteFilterSettingsChanged(this, chosenSite);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FFTChannel"/> class
        /// with the specified name.
        /// </summary>
        /// <param name="clone">The channel to clone.</param>
        /// <param name="channelCollection">The channel collection that holds the new channel.</param>
        public FFTChannel(FFTChannel clone, IChannelCollection channelCollection)
            : base(clone, channelCollection)
        {
            // The clone gets its own source attribute and measurement statistics, so changes to
            // the copy do not reach the original.
            TimeDomainSource = clone.TimeDomainSource.Duplicate();
            _measurements = clone._measurements.Duplicate();
        }

        /// <summary>
        /// The enum attribute that controls which channels to use for creating the FFT.
        /// </summary>
        public IEnumAttribute<string> TimeDomainSource { get; }

        /// <summary>
        /// Gets the number of the channel (e.g. F1).
        /// </summary>
        public string ChannelNumber => ShortDisplayLetter + this.FFTIndex.CurrentValue.ToString();

        /// <summary>
        /// Gets the source channel object with hardware capabilities.
        /// </summary>
        public IChannel SourceChannel => GetChannelForSource(TimeDomainSource.CurrentValue);

        /// <summary>
        /// Gets the hardware range (in RMS) for the time-domain channel generating
        /// this FFT channel.
        /// </summary>
        public double HardwareSourceRangeInRms { get; private set; }

        /// <summary>
        /// Gets the measurement collection associated with this FFT channel.
        /// </summary>
        public BaseMeasurementCollection MeasurementCollection => _measurements;

        /// <summary>
        /// Gets a value indicating whether the source channel changes to a different supported channel when
        /// the source channel is removed from the view.
        /// </summary>
        protected override bool AllowAutomaticSourceSwitchWhenSourceUnsupported => false;

        /// <summary>
        /// Gets a value indicating whether the hardware source for this FFT matches the User Filter.
        /// </summary>
        protected override bool HardwareSourceMatchesUserFilter
        {
            get
            {
                // Unlike the other lookups in this class, this one checks for null, so a removed
                // source reports a filter mismatch instead of throwing.
                var timeDomainSource = (ITimeDomainChannel)GetChannelForSource(TimeDomainSource.CurrentValue);
                if (timeDomainSource == null)
                {
                    return false;
                }
                return timeDomainSource.MatchesUserFilter;
            }
        }

        /// <summary>
        /// Gets attributes that would cause the FFT view plots to be re-placed in their grids.
        /// </summary>
        /// <returns>Collection of attributes that cause the view to be laid out again.</returns>
        public override IEnumerable<IAttribute> GetChannelAttributesCausingLayoutChange()
        {
            // Alias, Enabled and PlotColor are added because each changes how the FFT plot is
            // placed or drawn in the view grid.
            return base.GetChannelAttributesCausingLayoutChange().Concat(new IAttribute[] { Alias, Enabled, PlotColor });
        }

        /// <summary>
        /// Resets the X0 and DeltaX for the Measurement Collection.
        /// </summary>
        public void ResetChannelStatistics()
        {
            _measurements.ResetStatistics();
        }

        /// <summary>
        /// Clones this channel in a safe way.
        /// </summary>
        /// <param name="channelCollection">The collection the channel will go into.</param>
        /// <returns>The newly cloned channel.</returns>
        public override IChannel Duplicate(IChannelCollection channelCollection)
        {
            return new FFTChannel(this, channelCollection);
        }

        /// <summary>
        /// Queries the hardware to get current settings from the hardware.
        /// </summary>
        /// <param name="attributeSetter">The BatchedAttributeSetter to add the new attribute values to.</param>
        public void QueryConfiguration(BatchedAttributeSetter attributeSetter)
        {
            // The source is resolved first so the RMS range below uses the source that will be
            // applied, not the previous one.
            string newSource = UpdateTimeDomainSource(attributeSetter);
            var timeDomainSource = (ITimeDomainChannel)GetChannelForSource(newSource);
            // The range is updated at once, while colour and enable state wait for the batched
            // setter so they apply together with the new source value.
            HardwareSourceRangeInRms = timeDomainSource.VerticalRangeValue / (2 * Math.Sqrt(2));

            attributeSetter.AddAction(() =>
            {
                PlotColor.CurrentValue = timeDomainSource.PlotColor.CurrentValue;
                Enabled.CurrentValue = timeDomainSource.Enabled.CurrentValue;
            }, true);
        }

        /// <summary>
        /// Updates the channel based off of the Update Information.
        /// </summary>
        /// <param name="updateInformation">The session configuration.</param>
        public void ConfigureChannel(IUpdateInformation updateInformation)
        {
            // Only a change to the source or window clears the amplitude statistics; other driver
            // changes keep them accumulating.
            if (AttributesCausingChannelStatisticsReset().Any(attribute => updateInformation.ChangedDriverAttributes.Contains(attribute)))
            {
                ResetChannelStatistics();
            }
        }

        /// <summary>
        /// Determines whether attributes will cause a reset in averaging.
        /// </summary>
        /// <param name="changedDriverAttributes">Attributes that changed in the Update Information.</param>
        /// <returns>Whether averaging is to be reset.</returns>
        public bool ShouldResetAveraging(IEnumerable<IAttribute> changedDriverAttributes)
        {
            // Includes the source channel's own reset attributes, so changing the time-domain
            // setup restarts spectral averaging too.
            return AttributesCausingAveragingReset().Any(attribute => changedDriverAttributes.Contains(attribute));
        }

        /// <summary>
        /// Updates waveform.
        /// </summary>
        /// <param name="acquisitionMode">Current acquisition type.</param>
        /// <param name="sampleRate">Current sample rate.</param>
        /// <param name="units">Peak amplitude (eg. Volts or dbVrms).</param>
        public void UpdateWaveform(AcquisitionMode acquisitionMode, double sampleRate, Units units)
        {
            var timeDomainSource = (ITimeDomainChannel)GetChannelForSource(TimeDomainSource.CurrentValue);
            double[] samples = timeDomainSource.RawData.CurrentValue.GetData();

            // An empty record clears both the plot and the measurements, so no stale spectrum
            // stays visible.
            if (!samples.Any())
            {
                ClearWaveformAndMeasurements();
                return;
            }

            //peak detect data holds (max, min) pairs; we take the average of max and min
            //to make it a single value as it is needed for FFT
            _lastWaveformWasPeakDetect = acquisitionMode == AcquisitionMode.PeakDetect;
            if (acquisitionMode == AcquisitionMode.PeakDetect)
            {
                // Peak-detect data holds (max, min) pairs, so the collection has half as many
                // entries as the raw array; 2000 values give 1000 samples.
                var collection = new PeakDetectDataCollection(samples);
                samples = new double[collection.Length];
                for (int i = 0; i < collection.Length; i++)
                {
                    samples[i] = (collection[i].Average);
                }
            }

            // The FFT is scaled against the RMS range of the source; the last argument is passed
            // through to ComputeFFT unchanged.
            ComputeFFT(samples, units, sampleRate, HardwareSourceRangeInRms, 50);

            if (AveragingIsEnabled)
            {
                // Averaging runs after the new spectrum is computed, so the shown waveform is the
                // running average, not the latest record.
                ApplySpectralAverage();
            }

            // Bin width is sample rate over the number of samples actually transformed, after
            // peak-detect halving. At 1 MS/s with 1000 samples each bin is 1 kHz.
            double xIncrement = sampleRate / samples.Length;
            UpdateWaveform(xIncrement);
        }

        /// <summary>
        /// Updates the measurements.
        /// </summary>
        /// <param name="sampleRate">The sample rate.</param>
        /// <param name="units">The units for peak amplitude (e.g. Volts or dbVrms).</param>
        public void UpdateMeasurements(double sampleRate, Units units)
        {
            var timeDomainSource = (ITimeDomainChannel)GetChannelForSource(TimeDomainSource.CurrentValue);

            double[] samples = timeDomainSource.RawData.CurrentValue.GetData();
            // Measurements are skipped on an empty source record, leaving the previous statistics
            // untouched.
            if (samples.Any())
            {
                // This uses the same sample count the FFT used, so in peak-detect mode the (max, min)
                // pairs are counted once and the value matches the plotted bin width.
                int sampleCount = _lastWaveformWasPeakDetect ? samples.Length / PeakDetectDataCollection.PointsPerPeakDetectSample : samples.Length;
                double xIncrement = sampleRate / sampleCount;
                _measurements.Update(Waveform.CurrentValue.GetData(), xIncrement, units);
            }
        }

        /// <summary>
        /// Creates a delegate that returns attributes for the "view model" for a channel.
        /// </summary>
        /// <param name="instrument">The instrument.</param>
        /// <param name="averagingControlViewFactory">The averaging control view factory.</param>
        /// <returns>The attribute list creator delegate.</returns>
        public ViewModelAttributeListCreatorDelegate CreateAttributeListCreatorDelegate(IInstrument instrument, VisualFactory averagingControlViewFactory)
        {
            return () =>
            {
                // The command is built each time the delegate runs, so CanDeleteChannel is checked
                // against the current instrument.
                var deleteChannelCommand = new RelayCommand(o => DeleteChannel(instrument), o => CanDeleteChannel(instrument));
                var builder = new TierTwoViewModelAttributeBuilder(instrument);

                builder.AddCustomItem(averagingControlViewFactory);
                builder.AddCustomItem(new VisualFactory(() => new ShellButton
                {
                    Style = (Style)InstrumentPanelsResources.Instance["TierTwoButtonStyle"],
                    Content = Scope.Resources.Strings.DeleteChannel,
                    Command = deleteChannelCommand
                }));

                return builder.ViewModelAttributes;
            };
        }

        /// <summary>
        /// Creates a delegate that updates information in the measurements panel.
        /// </summary>
        /// <param name="instrumentViewModel">The instrument view model.</param>
        /// <param name="measurementsConfigurationViewFactory">The view to associate with the panel.</param>
        /// <returns>The list of attributes to display when the measurements panel corresponding to this channel is active.</returns>
        public ViewModelAttributeListCreatorDelegate CreateAttributeListCreatorDelegateForMeasurements(InstrumentViewModel instrumentViewModel, VisualFactory measurementsConfigurationViewFactory)
        {
            return () =>
            {
                var builder = new TierTwoViewModelAttributeBuilder(instrumentViewModel.Instrument);
                builder.AddCustomItem(measurementsConfigurationViewFactory);
                return builder.ViewModelAttributes;
            };
        }

        /// <summary>
        /// Creates attributes for the settings panel for this channel.
        /// </summary>
        /// <param name="builder">View model attribute builder.</param>
        /// <param name="showBlockSeparator">
        /// True if a block separator should show for the beginning of the indicator block.
        /// </param>
        /// <param name="itemPickerViewFactory">The item picker used to create the item picker UI.</param>
        /// <param name="tierOneIndicatorViewFactory">Tier one indicator view factory.</param>
        /// <param name="contextMenuService">Reference to the context menu manager.</param>
        public void CreateSettingsPanelViewModelAttributesForChannel(
            ISettingsPanelViewModelAttributeBuilder builder,
            bool showBlockSeparator,
            VisualFactory itemPickerViewFactory,
            VisualFactory tierOneIndicatorViewFactory,
            ContextMenuService contextMenuService)
        {
            // The disposed block and rows close the panel sections, so items must be added inside
            // these using scopes to land in the right group.
            using (builder.AddBlock(showBlockSeparator, DisplayColor.CurrentValue, contextMenuService))
            {
                ISettingsPanelGroupTierTwoInformation tierTwoInformation =
                    SettingsPanelGroupTierTwoInformationFactory.CreateSettingsPanelTierTwoInformation(
                        Constants.SoftwareChannelSettingsTierTwoWindowIdentifier,
                        Name.CurrentValue,
                        new HelpSource("Scope.FFTChannelSettings"));

                using (builder.AddRow(ScopeSettingsPanelRowTemplates.MathChannelHeaderRowLayoutInformation, tierTwoInformation))
                {
                    builder.AddItem(DisplayColor.CreateReadOnlyColorViewModelAttribute(builder.AttributeUpdater, builder.Parent, string.Empty, ChannelNumber.ToString(), false, true));
                    builder.AddItem(Alias.CreateReadOnlyStringViewModelAttribute(builder.AttributeUpdater, builder.Parent, string.Empty, StringControlType.Label, ViewModelAttributeOptions.NoBinding));
                }

                using (builder.AddRow())
                {
                    builder.AddItem(TimeDomainSource.CreateEnumViewModelAttribute(builder.AttributeUpdater, builder.Parent, Scope.Resources.Strings.Source, EnumControlType.ComboBox));
                    builder.AddItem(Window.CreateEnumViewModelAttribute(builder.AttributeUpdater, builder.Parent, Scope.Resources.Strings.Window, EnumControlType.ComboBox));
                }
            }
        }

        /// <summary>
        /// Gets the attributes that can be placed in the tier one indicator in a collapsed state
        /// because they are easily seen in the graph.
        /// </summary>
        /// <returns>Attributes for the tier one indicator.</returns>
        public IEnumerable<IAttribute> GetTierOneIndicatorAttributes()
        {
            return new List<IAttribute>();
        }

        /// <summary>
        /// Gets collection of attributes that affect THIS FFT channel's waveform, measurement,
        /// and power bands computation.
        /// </summary>
        /// <returns>Collection of attributes that affect this channel computation.</returns>
        public IEnumerable<IAttribute> GetAttributesCausingWaveformAndMeasurementUpdates()
        {
            return new List<IAttribute> { TimeDomainSource, Window };
        }

        /// <summary>
        /// Clears the waveform on the FFT channel and resets measurements.
        /// </summary>
        public void ClearWaveformAndMeasurements()
        {
            Waveform.ClearWaveform();
            _measurements.ClearValues();
        }

        /// <summary>
        /// Gathers attributes that a synchronized FFT channel needs.
        /// </summary>
        /// <returns>Attributes gathered.</returns>
        protected override IEnumerable<IAttribute> CollectSynchronizedFFTChannelAttributes()
        {
            List<IAttribute> fftChannelAttributes = new List<IAttribute>();
            fftChannelAttributes.Add(TimeDomainSource);
            fftChannelAttributes.AddRange(_measurements.CollectSynchronizedMeasurementAttributes());
            return fftChannelAttributes;
        }

        /// <summary>
        /// Collects the FFT-specific attributes that may prompt persistence clear from the hardware.
        /// </summary>
        /// <returns>The attributes.</returns>
        protected override IEnumerable<IAttribute> CollectFFTChannelAttributesCausingPersistenceClear()
        {
            // Persistence clearing depends only on the source channel; the cast requires every
            // time-domain source to provide these attributes.
            return ((IProvideAttributesCausingPersistenceClear)GetChannelForSource(TimeDomainSource.CurrentValue)).CollectAttributesCausingPersistenceClear();
        }

        /// <summary>
        /// Exchanges the FFT channel specific configuration with the specified lexicon and container.
        /// </summary>
        /// <param name="lexicon">The lexicon.</param>
        /// <param name="container">The container.</param>
        /// <param name="export">Exchange mode - import or export.</param>
        protected override void ExchangeFFTChannelConfiguration(
            IConfigurationLexicon lexicon, 
            JContainer container, 
            bool export)
        {
            ConfigurationLexicon configLexicon = (ConfigurationLexicon)lexicon;
            // Source and measurements are exchanged in one fixed order for both import and export,
            // keeping saved configurations in step.
            lexicon.ExchangeConfiguration(container, configLexicon.FFTSource, TimeDomainSource, export);
            lexicon.ExchangeConfiguration(container, configLexicon.Measurements, MeasurementCollection, export);
        }

        /// <summary>
        /// Queries the TimeDomainSource.
        /// </summary>
        /// <param name="attributeSetter">The BatchedAttributeSetter to add the new attribute values to.</param>
        /// <returns>The source for this FFT Channel to use.</returns>
        private string UpdateTimeDomainSource(BatchedAttributeSetter attributeSetter)
        {
            // The current value is passed so the supported pairs are built around the source now
            // selected.
            var sourceEnumPairs = GetSupportedSourcePairs<ITimeDomainChannel>(TimeDomainSource.CurrentValue);
            var sourceNames = sourceEnumPairs.Keys;

            // If the current source is no longer supported, the first supported source is used; an
            // empty list makes First throw.
            var currentSource = sourceNames.Where(ch => ch == TimeDomainSource.CurrentValue);

            string newSource = currentSource.Any() ? currentSource.First() : sourceNames.First();
            // The enum pairs and value are set in one batched action so the attribute never holds
            // a value outside its supported set.
            attributeSetter.AddAction(() => TimeDomainSource.UpdateSupportedEnumValuePairsAndValue(sourceEnumPairs, newSource), true);

            // If we do not have the current source anymore, reset averaging
            if (!currentSource.Any() && AveragingIsEnabled)
            {
                // Averages from the lost source would mix with the new one, so averaging restarts
                // when the source changes.
                attributeSetter.AddAction(ResetChannelAveraging, true);
            }

            return newSource;
        }

        /// <summary>
        /// Gets a collection of attributes that will result in a channel statistics reset when changed.
        /// </summary>
        /// <returns>List of attributes that we want to watch for.</returns>
        private IEnumerable<IAttribute> AttributesCausingChannelStatisticsReset()
        {
            return new IAttribute[]
            {
                TimeDomainSource, 
                Window
            };
        }

        /// <summary>
        /// Gets a collection of attributes that will result in an averaging reset when changed.
        /// </summary>
        /// <returns>List of attributes that we want to watch for.</returns>
        private IEnumerable<IAttribute> AttributesCausingAveragingReset()
        {
            var attributes = new List<IAttribute>()
            {
                TimeDomainSource,
                Window,
                AveragingMode,
                NumberOfAverages,
                ResetNumberOfAveragedWaveforms
            };

            var timeDomainSource = (ITimeDomainChannel)GetChannelForSource(TimeDomainSource.CurrentValue);
            // The cast requires the source to provide averaging-reset attributes; its changes
            // restart this channel's averaging.
            attributes.AddRange(((IProvideAttributesCausingAveragingReset)timeDomainSource).CollectAttributesCausingAveragingReset());

            return attributes;
        }
    }
}
