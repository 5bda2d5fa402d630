// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Markers namespace: the markers of a
// frequency-domain graph (frequency and amplitude of each, peak search settings), their factory and view model.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using NationalInstruments.Controls.Shell;
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.InstrumentFramework.Controls.Menu;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Markers
{
    /// <summary>The markers of a frequency-domain graph.</summary>
    public interface IMarkerCollection : IConfigurationExchange
    {
        IBooleanAttribute MarkersEnabled { get; }

        IEnumerable<IAttribute> CollectSynchronizedAttributes();

        ViewModelAttributeListCreatorDelegate CreateDelegateForPeakSearchSettings(IInstrument instrument);

        void OnChannelsAdded(IEnumerable<IChannel> channels);

        void OnChannelsRemoved(IEnumerable<IChannel> channels);

        void QueryConfiguration(BatchedAttributeSetter attributeSetter, double maximumVerticalRange, int impedance, double resolutionBandwidth);

        void UpdateConfiguration(bool defaultConfiguration, double frequencyStep, IEnumerable<IAttribute> changedAttributes);

        void UpdateImmediateAttributes(double frequencyStep, IEnumerable<IAttribute> changedAttributes);

        void UpdateFromWaveform();
    }

    public static class MarkerCollectionFactory
    {
        /// <summary>Markers on the spectrum of the FFT channel named by <paramref name="selectedChannelName"/>.</summary>
        public static IMarkerCollection CreateMarkerCollection(object frequencyDomainGraphSettings, IStringAttribute selectedChannelName)
        {
            return new MarkerCollection(frequencyDomainGraphSettings, selectedChannelName);
        }
    }

    /// <summary>One marker: on or off, its frequency, and the spectrum's amplitude there.</summary>
    internal sealed class Marker : IConfigurationExchange
    {
        public Marker(int number)
        {
            Number = number;
            Enabled = AttributeFactory.CreateBooleanAttribute(
                AttributeAccessBehavior.AlwaysReadWrite, UpdateBehavior.Unsynchronized, new HelpSource("Markers.Marker" + number + ".Enabled"), false);
            Frequency = AttributeFactory.CreateDoubleAttribute(
                AttributeAccessBehavior.AlwaysReadWrite, UpdateBehavior.Unsynchronized, new HelpSource("Markers.Marker" + number + ".Frequency"),
                UnitsFactory.CreateMetricUnits(Units.Hertz), 0d, double.PositiveInfinity, 0d);
            Amplitude = AttributeFactory.CreateDoubleAttribute(
                AttributeAccessBehavior.AlwaysReadOnly, UpdateBehavior.Unsynchronized, new HelpSource("Markers.Marker" + number + ".Amplitude"),
                UnitsFactory.CreateMetricUnits(Units.None), double.NegativeInfinity, double.PositiveInfinity, 0d);
            Amplitude.MarkNotAvailable();
        }

        public int Number { get; }

        public IBooleanAttribute Enabled { get; }

        public IDoubleAttribute Frequency { get; }

        /// <summary>The spectrum's value at the marker; not available while there is none.</summary>
        public IDoubleAttribute Amplitude { get; }

        public void SetAmplitude(double value)
        {
            if (double.IsNaN(value))
            {
                Amplitude.MarkNotAvailable();
                return;
            }

            Amplitude.CurrentValue = value;
            Amplitude.MarkAvailable();
        }

        public void ExchangeConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            lexicon.ExchangeConfiguration(container, "Enabled", Enabled, export);
            lexicon.ExchangeConfiguration(container, "Frequency", Frequency, export);
        }
    }

    /// <summary>
    /// Markers read the spectrum of the selected FFT channel: each enabled marker's amplitude is the spectrum's value
    /// at the bin nearest its frequency. A new marker goes to the highest peak (above the peak threshold) that no
    /// marker holds yet.
    /// </summary>
    internal sealed class MarkerCollection : IMarkerCollection
    {
        public const int MaximumNumberOfMarkers = 4;

        private readonly IStringAttribute _selectedChannelName;
        private readonly List<IFFTChannel> _channels = new List<IFFTChannel>();

        public MarkerCollection(object frequencyDomainGraphSettings, IStringAttribute selectedChannelName)
        {
            GraphSettings = frequencyDomainGraphSettings;
            _selectedChannelName = selectedChannelName;
            MarkersEnabled = AttributeFactory.CreateBooleanAttribute(
                AttributeAccessBehavior.AlwaysReadWrite, UpdateBehavior.Unsynchronized, new HelpSource("Markers.Enabled"), false);
            PeakThreshold = AttributeFactory.CreateDoubleAttribute(
                AttributeAccessBehavior.AlwaysReadWrite, UpdateBehavior.Unsynchronized, new HelpSource("Markers.PeakThreshold"),
                UnitsFactory.CreateMetricUnits(Units.None), double.NegativeInfinity, double.PositiveInfinity, double.NegativeInfinity);
            Markers = Enumerable.Range(1, MaximumNumberOfMarkers).Select(number => new Marker(number)).ToList();
        }

        /// <summary>The graph settings the collection was created for (kept for the caller; the markers follow the spectrum).</summary>
        public object GraphSettings { get; }

        public IBooleanAttribute MarkersEnabled { get; }

        public IDoubleAttribute PeakThreshold { get; }

        public IReadOnlyList<Marker> Markers { get; }

        public double FrequencyStep { get; private set; }

        public double MaximumVerticalRange { get; private set; }

        public int Impedance { get; private set; }

        public double ResolutionBandwidth { get; private set; }

        public bool AllMarkersEnabled => Markers.All(marker => marker.Enabled.CurrentValue);

        public IEnumerable<IAttribute> CollectSynchronizedAttributes()
        {
            var attributes = new List<IAttribute> { MarkersEnabled, PeakThreshold };
            foreach (Marker marker in Markers)
            {
                attributes.Add(marker.Enabled);
                attributes.Add(marker.Frequency);
                attributes.Add(marker.Amplitude);
            }

            return attributes;
        }

        public ViewModelAttributeListCreatorDelegate CreateDelegateForPeakSearchSettings(IInstrument instrument)
        {
            return () =>
            {
                var builder = new TierTwoViewModelAttributeBuilder(instrument);
                using (builder.AddGroup("Peak Search"))
                {
                    builder.AddItem(PeakThreshold.CreateDoubleViewModelAttribute(builder.AttributeUpdater, builder.Parent, "Threshold"));
                }

                return builder.ViewModelAttributes;
            };
        }

        public void OnChannelsAdded(IEnumerable<IChannel> channels)
        {
            foreach (IFFTChannel channel in (channels ?? Enumerable.Empty<IChannel>()).OfType<IFFTChannel>())
            {
                if (!_channels.Contains(channel))
                {
                    _channels.Add(channel);
                }
            }
        }

        public void OnChannelsRemoved(IEnumerable<IChannel> channels)
        {
            foreach (IFFTChannel channel in (channels ?? Enumerable.Empty<IChannel>()).OfType<IFFTChannel>())
            {
                _channels.Remove(channel);
            }

            if (_channels.Count == 0)
            {
                foreach (Marker marker in Markers)
                {
                    marker.SetAmplitude(double.NaN);
                }
            }
        }

        public void QueryConfiguration(BatchedAttributeSetter attributeSetter, double maximumVerticalRange, int impedance, double resolutionBandwidth)
        {
            MaximumVerticalRange = maximumVerticalRange;
            Impedance = impedance;
            ResolutionBandwidth = resolutionBandwidth;
        }

        /// <summary>A default configuration turns every marker off; the step is the frequency interval of a marker move.</summary>
        public void UpdateConfiguration(bool defaultConfiguration, double frequencyStep, IEnumerable<IAttribute> changedAttributes)
        {
            if (defaultConfiguration)
            {
                ConfigureDefaults();
            }

            SetFrequencyStep(frequencyStep);
        }

        public void UpdateImmediateAttributes(double frequencyStep, IEnumerable<IAttribute> changedAttributes)
        {
            SetFrequencyStep(frequencyStep);
        }

        public void UpdateFromWaveform()
        {
            double[] data = GetSelectedSpectrum(out double startFrequency, out double frequencyIncrement);
            foreach (Marker marker in Markers)
            {
                marker.SetAmplitude(marker.Enabled.CurrentValue && data != null
                    ? data[BinOf(marker.Frequency.CurrentValue, startFrequency, frequencyIncrement, data.Length)]
                    : double.NaN);
            }
        }

        public void ConfigureDefaults()
        {
            MarkersEnabled.CurrentValue = false;
            foreach (Marker marker in Markers)
            {
                marker.Enabled.CurrentValue = false;
                marker.Frequency.CurrentValue = 0d;
                marker.SetAmplitude(double.NaN);
            }
        }

        /// <summary>Turns the next marker on at the highest peak no marker holds yet; false when all are on.</summary>
        public bool AddMarker()
        {
            Marker marker = Markers.FirstOrDefault(m => !m.Enabled.CurrentValue);
            if (marker == null)
            {
                return false;
            }

            MarkersEnabled.CurrentValue = true;
            double[] data = GetSelectedSpectrum(out double startFrequency, out double frequencyIncrement);
            if (data != null && data.Length > 0)
            {
                var heldBins = new HashSet<int>(Markers
                    .Where(m => m.Enabled.CurrentValue)
                    .Select(m => BinOf(m.Frequency.CurrentValue, startFrequency, frequencyIncrement, data.Length)));
                int peak = -1;
                for (int bin = 0; bin < data.Length; bin++)
                {
                    if (heldBins.Contains(bin) || double.IsNaN(data[bin]) || data[bin] < PeakThreshold.CurrentValue)
                    {
                        continue;
                    }

                    if (peak < 0 || data[bin] > data[peak])
                    {
                        peak = bin;
                    }
                }

                if (peak >= 0)
                {
                    marker.Frequency.CurrentValue = startFrequency + (peak * frequencyIncrement);
                    marker.SetAmplitude(data[peak]);
                }
            }

            marker.Enabled.CurrentValue = true;
            return true;
        }

        public void ExchangeConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            lexicon.ExchangeConfiguration(container, "Enabled", MarkersEnabled, export);
            lexicon.ExchangeConfiguration(container, "Peak Threshold", PeakThreshold, export);
            foreach (Marker marker in Markers)
            {
                lexicon.ExchangeConfiguration(container, "Marker " + marker.Number, marker, export);
            }
        }

        private void SetFrequencyStep(double frequencyStep)
        {
            if (frequencyStep > 0 && !double.IsInfinity(frequencyStep))
            {
                FrequencyStep = frequencyStep;
            }
        }

        private double[] GetSelectedSpectrum(out double startFrequency, out double frequencyIncrement)
        {
            startFrequency = 0d;
            frequencyIncrement = 0d;
            string selectedName = _selectedChannelName?.CurrentValue;
            IFFTChannel channel = _channels.FirstOrDefault(c => c.Name.CurrentValue == selectedName) ?? _channels.FirstOrDefault();
            Spectrum<double> spectrum = channel?.Waveform.CurrentValue;
            if (spectrum == null)
            {
                return null;
            }

            startFrequency = spectrum.StartFrequency;
            frequencyIncrement = spectrum.FrequencyIncrement;
            double[] data = spectrum.GetData();
            return data != null && data.Length > 0 ? data : null;
        }

        private static int BinOf(double frequency, double startFrequency, double frequencyIncrement, int length)
        {
            if (frequencyIncrement <= 0 || double.IsNaN(frequency))
            {
                return 0;
            }

            int bin = (int)Math.Round((frequency - startFrequency) / frequencyIncrement);
            return Math.Max(0, Math.Min(length - 1, bin));
        }
    }

    /// <summary>The markers' view model: turning markers on, adding one, and the peak search settings button.</summary>
    public class MarkerCollectionViewModel : BaseViewModel
    {
        private readonly IInstrumentViewModel _instrumentViewModel;
        private readonly MarkerCollection _collection;
        private ShellToggleButton _peakSearchSettingsToggleButton;

        public MarkerCollectionViewModel(IInstrumentViewModel instrumentViewModel, IMarkerCollection markerCollection, ContextMenuProvider contextMenuProvider)
        {
            Verifier.VerifyArgumentIsNotNull(instrumentViewModel, nameof(instrumentViewModel));
            _instrumentViewModel = instrumentViewModel;
            _collection = markerCollection as MarkerCollection
                ?? throw new ArgumentException("The marker collection must come from MarkerCollectionFactory.", nameof(markerCollection));
            ContextMenuProvider = contextMenuProvider;
            MarkersEnabled = _collection.MarkersEnabled.CreateBooleanViewModelAttribute(instrumentViewModel.Instrument);
            foreach (IViewModelAttributeActionList list in MarkersEnabled.CreateViewModelAttributeActionLists())
            {
                instrumentViewModel.AddAttributeActionList(list);
            }

            IViewModelAttributeActionList markerList = AttributeActionListFactory.CreateViewModelAttributeActionList(NotifyPropertyChanged);
            foreach (Marker marker in _collection.Markers)
            {
                markerList.Add(marker.Enabled, () => AllMarkersEnabled);
            }

            instrumentViewModel.AddAttributeActionList(markerList);
        }

        public ContextMenuProvider ContextMenuProvider { get; }

        public IBooleanViewModelAttribute MarkersEnabled { get; }

        public bool AllMarkersEnabled => _collection.AllMarkersEnabled;

        /// <summary>Plot index of each FFT channel by name, for drawing each marker on its plot.</summary>
        public IReadOnlyDictionary<string, int> PlotIndices { get; private set; } = new Dictionary<string, int>();

        /// <summary>The button that opens the peak search settings (a WPF element, created on first use).</summary>
        public ShellToggleButton PeakSearchSettingsToggleButton => _peakSearchSettingsToggleButton ?? (_peakSearchSettingsToggleButton = new ShellToggleButton());

        public void AddMarker()
        {
            RunUpdate(() => _collection.AddMarker());
        }

        public void DefaultSetup()
        {
            RunUpdate(_collection.ConfigureDefaults);
        }

        public void OnPlotIndicesUpdated(object sender, IDictionary<string, int> plotIndices)
        {
            PlotIndices = new Dictionary<string, int>(plotIndices ?? new Dictionary<string, int>());
            NotifyPropertyChanged(nameof(PlotIndices));
        }

        private void RunUpdate(Action action)
        {
            IInstrument instrument = _instrumentViewModel.Instrument;
            if (instrument == null)
            {
                action();
            }
            else
            {
                instrument.UpdateHardwareWithAction(new UpdateAction(action));
            }
        }
    }
}
