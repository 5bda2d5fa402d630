/*
 * Builds a TestStand scope driver configuration from an instrument memento, exporting only the
 * channels whose sources lead back to a channel listed in the export map. Each Build call creates
 * a private instance, and its constructor walks every channel and, through the recursive
 * IsSourceIncludedInExport overloads, fills three lookup tables of measurement sources keyed by
 * pin site name or channel alias. Build then walks the channels again and asks
 * TryGetTestStandScopeMeasurementSource for each source it needs. It keeps FFT channels, math
 * channels and enabled measurements only when every source they depend on was registered. The
 * tables are only written in the constructor, so every lookup in Build sees them complete.
 */
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.TestStandIntegration;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace NationalInstruments.InstrumentFramework.Scope.Internal.TestStandIntegration
{
    internal sealed class TestStandScopeDriverConfigurationHelper
    {
        // Indicates whether the source fully qualified channel name should be included in the export.
        private readonly IReadOnlyDictionary<string, IEnumerable<string>> _pinsToExportByFullyQualifiedChannelName;

        // list of pin sources for measurements
        private readonly Dictionary<string, TestStandScopeMeasurementSource> _pinSourcesByPinSiteName = new Dictionary<string, TestStandScopeMeasurementSource>();

        // list of channel fft sources for measurements
        private readonly Dictionary<string, TestStandScopeMeasurementSource> _fftChannelSourcesByName = new Dictionary<string, TestStandScopeMeasurementSource>();

        // list of math channel sources for measurements
        private readonly Dictionary<string, TestStandScopeMeasurementSource> _mathChannelSourcesByName = new Dictionary<string, TestStandScopeMeasurementSource>();

        // list of channels to export by channel name
        private readonly Dictionary<string, IChannel> _channelsByName = new Dictionary<string, IChannel>();

        /// <summary>
        /// Creates the <see cref="TestStandScopeDriverConfiguration"/>
        /// </summary>
        /// <param name="instrumentMemento">Memento containing configurations</param>
        /// <param name="pinsToExportByFullyQualifiedChannelName">
        /// A container containing the mapping from source fully qualified channel name to list of pins to export. 
        /// Indicates whether the specified source should be included in the export.
        /// </param>
        /// <param name="testStandDriverConfiguration">Driver configuration values</param>
        /// <returns><see cref="TestStandScopeDriverConfiguration"/></returns>
        public static TestStandScopeDriverConfiguration Build(InstrumentMemento instrumentMemento,
            IReadOnlyDictionary<string, IEnumerable<string>> pinsToExportByFullyQualifiedChannelName,
            TestStandDriverConfiguration testStandDriverConfiguration)
        {
            // Constructing the helper fills the source tables that every lookup below depends on.
            var export = new TestStandScopeDriverConfigurationHelper(
                instrumentMemento, pinsToExportByFullyQualifiedChannelName);

            var fftChannels = new List<TestStandScopeFFTChannel>();
            var mathChannels = new List<TestStandScopeMathChannel>();
            var measurements = new List<TestStandScopeMeasurement>();

            foreach (IChannel channel in instrumentMemento.Channels)
            {
                if (channel is FFTChannel fftChannel)
                {
                    // An FFT channel is kept only if its source channel resolves; the continue
                    // also skips the measurement loop for this channel.
                    if (!export.TryGetTestStandScopeMeasurementSource(fftChannel.SourceChannel, out var testStandScopeMeasurementSource))
                    {
                        continue;
                    }
                    fftChannels.Add(new TestStandScopeFFTChannel(fftChannel, testStandScopeMeasurementSource));
                }
                else if (channel is MathChannel mathChannel)
                {
                    // Both sources must resolve; because || short-circuits, source B is looked up
                    // only when source A was found, and a skip here also bypasses this channel's
                    // measurements.
                    if (!export.TryGetTestStandScopeMeasurementSource(mathChannel.SourceAChannel, out var testStandScopeMeasurementSourceA)
                       || !export.TryGetTestStandScopeMeasurementSource(mathChannel.SourceBChannel, out var testStandScopeMeasurementSourceB))
                    {
                        continue;
                    }
                    mathChannels.Add(new TestStandScopeMathChannel(mathChannel, testStandScopeMeasurementSourceA, testStandScopeMeasurementSourceB));
                }

                // Only channels implementing IScopeChannel carry a measurement collection; any
                // other channel type ends its iteration here.
                if (channel is not IScopeChannel scopeChannel)
                {
                    continue;
                }

                foreach (Measurement measurement in scopeChannel.MeasurementCollection.Measurements)
                {
                    // A measurement is dropped when its statistics are disabled or when the
                    // channel it belongs to has no registered source.
                    if (!measurement.Statistics.Enabled.CurrentValue
                        || !export.TryGetTestStandScopeMeasurementSource(channel, out var testStandScopeMeasurementSource))
                    {
                        continue;
                    }

                    if (measurement.ShowOtherChannelSettings)
                    {
                        // The indexer requires OtherChannelName to match the name of a channel in
                        // the memento; if that other channel has no source, the measurement is
                        // omitted rather than exported with a single source.
                        if (export.TryGetTestStandScopeMeasurementSource(
                            export._channelsByName[measurement.OtherChannelName.CurrentValue], out var otherChannelMeasurementSource))
                        {
                            measurements.Add(new TestStandScopeMeasurement(
                                 measurement.Name, testStandScopeMeasurementSource, otherChannelMeasurementSource));
                        }
                    }
                    else
                    {
                        measurements.Add(new TestStandScopeMeasurement(measurement.Name, testStandScopeMeasurementSource));
                    }
                }
            }

            var measurementSettings = new TestStandScopeMeasurementSettings(instrumentMemento);

            return new TestStandScopeDriverConfiguration(testStandDriverConfiguration,
                measurementSettings,
                measurements,
                fftChannels,
                mathChannels);
        }

        [SuppressMessage("Style", "IDE0025:Use block body for properties", Justification = "We prefer using the expression body syntax.")]
        private TestStandScopeDriverConfigurationHelper(InstrumentMemento instrumentMemento,
            IReadOnlyDictionary<string, IEnumerable<string>> pinsToExportByFullyQualifiedChannelName)
        {
            _pinsToExportByFullyQualifiedChannelName = pinsToExportByFullyQualifiedChannelName;
            foreach (IChannel channel in instrumentMemento.Channels)
            {
                // A later channel with the same name replaces an earlier one in the table.
                _channelsByName[channel.Name.CurrentValue] = channel;
                // The return value is discarded; the call runs for its side effect of registering
                // sources, and recursion registers upstream sources on demand, so channel order
                // does not matter.
                IsSourceIncludedInExport(channel);
            }
        }

        private bool TryGetTestStandScopeMeasurementSource(IChannel channel,
            out TestStandScopeMeasurementSource testStandScopeMeasurementSource)
        {
            // fft channels, external & internal
            if (channel is FFTChannel)
            {
                // Lookup keys mirror registration: the alias for FFT and math channels, and the
                // pin site name for hardware.
                return _fftChannelSourcesByName.TryGetValue(channel.Alias.CurrentValue,
                    out testStandScopeMeasurementSource);
            }

            // math, internal
            if (channel is MathChannel)
            {
                return _mathChannelSourcesByName.TryGetValue(channel.Alias.CurrentValue,
                    out testStandScopeMeasurementSource);
            }

            // hardware, external only
            if (channel is IScopeChannel)
            {
                return _pinSourcesByPinSiteName.TryGetValue(
                    channel.PinSiteConfiguration.PinSiteName,
                    out testStandScopeMeasurementSource);
            }

            // Any other channel type never has a measurement source.
            testStandScopeMeasurementSource = null;
            return false;
        }

        private bool IsSourceIncludedInExport(IChannel channel)
        {
            bool isIncludedInExport = false;
            if (channel is FFTChannel fftChannel)
            {
                isIncludedInExport = IsSourceIncludedInExport(fftChannel);
            }
            else if (channel is MathChannel mathChannel)
            {
                isIncludedInExport = IsSourceIncludedInExport(mathChannel);
            }
            else if (channel is IHardwareChannel hardwareChannel)
            {
                isIncludedInExport = IsSourceIncludedInExport(hardwareChannel);
            }

            return isIncludedInExport;
        }

        /// <summary>
        /// Returns true at once for an alias already registered; false results are not cached, so a
        /// source chain that is not exported is re-evaluated on every call.
        /// </summary>
        private bool IsSourceIncludedInExport(FFTChannel channel)
        {
            string channelAlias = channel.Alias.CurrentValue;
            if (_fftChannelSourcesByName.ContainsKey(channelAlias))
            {
                return true;
            }

            // For example, an FFT channel whose source is a hardware channel with an entry in the
            // export map registers the hardware source under its pin site name, then itself under
            // its alias with type "FFTChannel".
            if (IsSourceIncludedInExport(channel.SourceChannel))
            {
                var testStandScopeMeasurementSource = new TestStandScopeMeasurementSource(
                    channelAlias,
                    "FFTChannel");
                _fftChannelSourcesByName.Add(channelAlias, testStandScopeMeasurementSource);
                return true;
            }

            return false;
        }

        private bool IsSourceIncludedInExport(MathChannel channel)
        {
            string channelAlias = channel.Alias.CurrentValue;
            if (_mathChannelSourcesByName.ContainsKey(channelAlias))
            {
                return true;
            }

            // Both sources are evaluated before the test, so each exported side is still
            // registered when the other is not; with A exported and B not, A lands in the pin
            // table while the math channel stays unregistered.
            bool includedInExportA = IsSourceIncludedInExport(channel.SourceAChannel);
            bool includedInExportB = IsSourceIncludedInExport(channel.SourceBChannel);
            if (includedInExportA && includedInExportB)
            {
                var testStandScopeMeasurementSource = new TestStandScopeMeasurementSource(
                    channelAlias,
                    "MathChannel");
                _mathChannelSourcesByName.Add(channelAlias, testStandScopeMeasurementSource);
                return true;
            }

            return false;
        }

        private bool IsSourceIncludedInExport(IHardwareChannel channel)
        {
            // Channels sharing a pin site name share one source, and the first one registered sets
            // its pin list.
            string pinSiteName = channel.PinSiteConfiguration.PinSiteName;
            if (_pinSourcesByPinSiteName.ContainsKey(pinSiteName))
            {
                return true;
            }

            // The export map is keyed by the channel's Source value (its fully qualified channel
            // name), and the matching pin list becomes part of the registered source.
            if(_pinsToExportByFullyQualifiedChannelName.TryGetValue(channel.Source.CurrentValue, out var pinsByFullyQualifiedChannelName))
            {
                var testStandScopeMeasurementSource = new TestStandScopeMeasurementSource(
                    pinsByFullyQualifiedChannelName,
                    "Pin");
                _pinSourcesByPinSiteName.Add(pinSiteName, testStandScopeMeasurementSource);
                return true;
            }
            return false;
        }
    }
}
