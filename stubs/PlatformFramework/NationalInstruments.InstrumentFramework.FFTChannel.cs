// Stand-in for the host framework's NationalInstruments.InstrumentFramework namespace: the FFT channel base, which
// computes the spectrum of a source channel's samples (window, averaging, units) with MathNet.Numerics.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using MathNet.Numerics.IntegralTransforms;
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Essentials;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.InstrumentFramework
{
    /// <summary>Asks the channel queue for an FFT channel of the given source channel.</summary>
    public sealed class FFTChannelSpecification : IChannelSpecification
    {
        public FFTChannelSpecification(string source)
        {
            Source = source;
        }

        public string Function => "FFT";

        public string Source { get; }

        public ulong ProductIdentifier => 0;

        public Debug.DevicePresence DevicePresence => Debug.DevicePresence.InSystem;
    }

    /// <summary>Windows applied to the samples before the FFT.</summary>
    public enum FFTWindow
    {
        Rectangular,
        Hanning,
        Hamming,
        BlackmanHarris,
        ExactBlackman,
        Blackman,
        FlatTop,
        FourTermBHarris,
        SevenTermBHarris,
        LowSidelobe,
    }

    /// <summary>How successive spectra are averaged.</summary>
    public enum FFTAveragingMode
    {
        Disabled,
        RMS,
        Max,
    }

    /// <summary>An attribute holding a spectrum (the FFT channel's waveform).</summary>
    public interface ISpectrumAttribute : IAttribute
    {
        Spectrum<double> CurrentValue { get; }

        void SetSpectrum(Spectrum<double> spectrum);

        /// <summary>Replaces the spectrum with an empty one.</summary>
        void ClearWaveform();

        ISpectrumAttribute Duplicate();
    }

    /// <summary>An FFT channel as the views see it.</summary>
    public interface IFFTChannel : IChannel, IZIndexProvider
    {
        ISpectrumAttribute Waveform { get; }

        IEnumAttribute<FFTAveragingMode> AveragingMode { get; }

        IEnumAttribute<int> NumberOfAverages { get; }

        IIntegerAttribute NumberOfAveragedWaveforms { get; }

        IBooleanAttribute ResetNumberOfAveragedWaveforms { get; }
    }

    /// <summary>
    /// The host's FFT channel: window, averaging mode and count attributes, and the spectrum computation
    /// (ComputeFFT, ApplySpectralAverage, UpdateWaveform) the plug-in's FFT channel drives.
    /// </summary>
    public abstract class FFTChannel : SoftwareChannel, IFFTChannel, IProvideAttributesCausingPersistenceClear
    {
        private const double MinimumMagnitude = 1e-20;

        private static readonly IDictionary<FFTWindow, string> _windowPairs = Enum.GetValues(typeof(FFTWindow)).Cast<FFTWindow>().ToDictionary(value => value, value => value.ToString());

        private static readonly IDictionary<FFTAveragingMode, string> _averagingModePairs = new Dictionary<FFTAveragingMode, string>
        {
            { FFTAveragingMode.Disabled, "Disabled" },
            { FFTAveragingMode.RMS, "RMS" },
            { FFTAveragingMode.Max, "Peak Hold" },
        };

        private static readonly IDictionary<int, string> _numberOfAveragesPairs = Enumerable.Range(1, 12).Select(power => 1 << power).ToDictionary(value => value, value => value.ToString());

        private readonly IStringAttribute _displayColor;

        // Linear RMS magnitude per bin of the last computed spectrum, and the spectrum to show (averaged or not).
        private double[] _rmsSpectrum = Array.Empty<double>();
        private double[] _displaySpectrum = Array.Empty<double>();
        private double[] _averageState;
        private int _averagedCount;
        private Units _units;
        private double _sourceRangeInRms = 1.0;
        private double _impedance = 50.0;
        private double _equivalentNoiseBandwidth = 1.0;

        protected FFTChannel(SoftwareChannelConstructorParameters parameters, long fftIndex)
            : base(parameters)
        {
            FFTIndex = AttributeFactory.CreateIntegerAttribute(AttributeAccessBehavior.AlwaysReadOnly, UpdateBehavior.Unsynchronized, new HelpSource("FFTChannel.Index"), UnitsFactory.CreateMetricUnits(Units.None), 1, int.MaxValue, fftIndex);
            Window = AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.InactiveSessionReadOnly, UpdateBehavior.Synchronized, new HelpSource("FFTChannel.Window"), _windowPairs, FFTWindow.Hanning);
            AveragingMode = AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.InactiveSessionReadOnly, UpdateBehavior.Synchronized, new HelpSource("FFTChannel.AveragingMode"), _averagingModePairs, FFTAveragingMode.Disabled);
            NumberOfAverages = AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.InactiveSessionReadOnly, UpdateBehavior.Synchronized, new HelpSource("FFTChannel.NumberOfAverages"), _numberOfAveragesPairs, 16);
            NumberOfAveragedWaveforms = AttributeFactory.CreateIntegerAttribute(AttributeAccessBehavior.AlwaysReadOnly, UpdateBehavior.Unsynchronized, new HelpSource("FFTChannel.NumberOfAveragedWaveforms"), UnitsFactory.CreateMetricUnits(Units.None), 0, int.MaxValue, 0);
            ResetNumberOfAveragedWaveforms = AttributeFactory.CreateBooleanAttribute(AttributeAccessBehavior.InactiveSessionReadOnly, UpdateBehavior.Synchronized, new HelpSource("FFTChannel.ResetNumberOfAveragedWaveforms"), initialValue: false);
            ZIndex = ZIndexUtility.CreateZIndexAttribute("FFTChannel.ZIndex");
            _displayColor = AttributeFactory.CreateStringAttribute(AttributeAccessBehavior.AlwaysReadOnly, UpdateBehavior.Unsynchronized, new HelpSource("FFTChannel.DisplayColor"), PlotColor.CurrentValue);
            Waveform = new SpectrumAttribute(new HelpSource("FFTChannel.Waveform"));
        }

        protected FFTChannel(FFTChannel clone, IChannelCollection channelCollection)
            : base(clone, channelCollection)
        {
            FFTIndex = clone.FFTIndex.Duplicate();
            Window = clone.Window.Duplicate();
            AveragingMode = clone.AveragingMode.Duplicate();
            NumberOfAverages = clone.NumberOfAverages.Duplicate();
            NumberOfAveragedWaveforms = clone.NumberOfAveragedWaveforms.Duplicate();
            ResetNumberOfAveragedWaveforms = clone.ResetNumberOfAveragedWaveforms.Duplicate();
            ZIndex = clone.ZIndex.Duplicate();
            _displayColor = clone._displayColor.Duplicate();
            Waveform = clone.Waveform.Duplicate();
            _rmsSpectrum = (double[])clone._rmsSpectrum.Clone();
            _displaySpectrum = (double[])clone._displaySpectrum.Clone();
            _averageState = (double[])clone._averageState?.Clone();
            _averagedCount = clone._averagedCount;
        }

        /// <summary>Number of the FFT channel (1, 2, ...).</summary>
        public IIntegerAttribute FFTIndex { get; }

        public IEnumAttribute<FFTWindow> Window { get; }

        public IEnumAttribute<FFTAveragingMode> AveragingMode { get; }

        /// <summary>Number of spectra the average runs over (a power of two, 2 to 4096).</summary>
        public IEnumAttribute<int> NumberOfAverages { get; }

        /// <summary>Number of spectra averaged so far (up to NumberOfAverages).</summary>
        public IIntegerAttribute NumberOfAveragedWaveforms { get; }

        /// <summary>Set by the user to restart the average.</summary>
        public IBooleanAttribute ResetNumberOfAveragedWaveforms { get; }

        public IIntegerAttribute ZIndex { get; }

        /// <summary>The plot color, or transparent while the channel is disabled.</summary>
        public IStringAttribute DisplayColor
        {
            get
            {
                _displayColor.CurrentValue = Enabled.CurrentValue ? PlotColor.CurrentValue : "#00FFFFFF";
                return _displayColor;
            }
        }

        /// <summary>The spectrum shown: amplitude per frequency bin, in the units last asked for.</summary>
        public ISpectrumAttribute Waveform { get; }

        public bool AveragingIsEnabled => AveragingMode.CurrentValue != FFTAveragingMode.Disabled;

        public override bool MatchesUserFilter => HardwareSourceMatchesUserFilter;

        protected virtual bool HardwareSourceMatchesUserFilter => true;

        protected virtual bool AllowAutomaticSourceSwitchWhenSourceUnsupported => true;

        /// <summary>Restarts the spectral average.</summary>
        public void ResetChannelAveraging()
        {
            _averageState = null;
            _averagedCount = 0;
            NumberOfAveragedWaveforms.CurrentValue = 0;
            ResetNumberOfAveragedWaveforms.CurrentValue = false;
        }

        /// <summary>Restarts the spectral average (the record length changes the number of bins).</summary>
        public void ResetChannelAveraging(IIntegerAttribute recordLength)
        {
            ResetChannelAveraging();
        }

        public IEnumerable<IAttribute> CollectAttributesCausingPersistenceClear()
        {
            var attributes = new List<IAttribute> { Window, AveragingMode, NumberOfAverages };
            attributes.AddRange(CollectFFTChannelAttributesCausingPersistenceClear() ?? Enumerable.Empty<IAttribute>());
            return attributes;
        }

        /// <summary>
        /// Computes the spectrum of the samples: window, FFT, single-sided RMS magnitude per bin. The units, the source
        /// range (for dBFS) and the impedance (for dBm) are kept for the conversion in <see cref="UpdateWaveform(double)"/>.
        /// </summary>
        protected void ComputeFFT(double[] samples, Units units, double sampleRate, double sourceRangeInRms, int impedance)
        {
            Verifier.VerifyArgumentIsNotNull(samples, nameof(samples));
            _units = units;
            _sourceRangeInRms = sourceRangeInRms > 0 ? sourceRangeInRms : 1.0;
            _impedance = impedance > 0 ? impedance : 50.0;

            var length = samples.Length;
            if (length == 0)
            {
                _rmsSpectrum = Array.Empty<double>();
                _displaySpectrum = _rmsSpectrum;
                return;
            }

            var window = FFTWindows.Create(Window.CurrentValue, length);
            var coherentGain = window.Sum();
            _equivalentNoiseBandwidth = length * window.Sum(w => w * w) / (coherentGain * coherentGain);

            var buffer = new Complex[length];
            for (var i = 0; i < length; i++)
            {
                buffer[i] = new Complex(samples[i] * window[i], 0.0);
            }

            Fourier.Forward(buffer, FourierOptions.NoScaling);

            var bins = (length / 2) + 1;
            var rms = new double[bins];
            for (var k = 0; k < bins; k++)
            {
                var magnitude = buffer[k].Magnitude / coherentGain;
                var isEdge = k == 0 || (length % 2 == 0 && k == length / 2);
                // DC is its own RMS; any other bin holds half of a sine's peak on each side of the spectrum.
                rms[k] = k == 0 ? magnitude : (isEdge ? magnitude : 2.0 * magnitude) / Math.Sqrt(2.0);
            }

            _rmsSpectrum = rms;
            _displaySpectrum = rms;
        }

        /// <summary>Adds the last computed spectrum to the average (RMS: mean power; Max: peak hold) and shows the average.</summary>
        protected void ApplySpectralAverage()
        {
            if (!AveragingIsEnabled || _rmsSpectrum.Length == 0)
            {
                return;
            }

            if (_averageState == null || _averageState.Length != _rmsSpectrum.Length)
            {
                _averageState = new double[_rmsSpectrum.Length];
                _averagedCount = 0;
            }

            var maximumCount = Math.Max(1, NumberOfAverages.CurrentValue);
            _averagedCount = Math.Min(_averagedCount + 1, maximumCount);
            var result = new double[_rmsSpectrum.Length];
            for (var k = 0; k < _rmsSpectrum.Length; k++)
            {
                if (AveragingMode.CurrentValue == FFTAveragingMode.Max)
                {
                    _averageState[k] = _averagedCount == 1 ? _rmsSpectrum[k] : Math.Max(_averageState[k], _rmsSpectrum[k]);
                    result[k] = _averageState[k];
                }
                else
                {
                    // Mean of the power over the spectra so far; once the count is reached the mean keeps moving (exponential).
                    var power = _rmsSpectrum[k] * _rmsSpectrum[k];
                    _averageState[k] += (power - _averageState[k]) / _averagedCount;
                    result[k] = Math.Sqrt(_averageState[k]);
                }
            }

            _displaySpectrum = result;
            NumberOfAveragedWaveforms.CurrentValue = _averagedCount;
        }

        /// <summary>Converts the spectrum to the units and sets it on <see cref="Waveform"/>, bins xIncrement hertz apart.</summary>
        protected void UpdateWaveform(double xIncrement)
        {
            var values = new double[_displaySpectrum.Length];
            var unitName = _units.ToString().ToUpperInvariant();
            for (var k = 0; k < values.Length; k++)
            {
                values[k] = Convert(_displaySpectrum[k], k, unitName, xIncrement);
            }

            var spectrum = Spectrum<double>.FromArray1D(values);
            spectrum.StartFrequency = 0.0;
            spectrum.FrequencyIncrement = xIncrement;
            Waveform.SetSpectrum(spectrum);
        }

        protected virtual IEnumerable<IAttribute> CollectSynchronizedFFTChannelAttributes()
        {
            return Enumerable.Empty<IAttribute>();
        }

        protected virtual IEnumerable<IAttribute> CollectFFTChannelAttributesCausingPersistenceClear()
        {
            return Enumerable.Empty<IAttribute>();
        }

        protected virtual void ExchangeFFTChannelConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
        }

        protected sealed override IEnumerable<IAttribute> CollectSynchronizedSoftwareChannelAttributes()
        {
            var attributes = new List<IAttribute> { FFTIndex, Window, AveragingMode, NumberOfAverages, ResetNumberOfAveragedWaveforms, ZIndex };
            attributes.AddRange(CollectSynchronizedFFTChannelAttributes() ?? Enumerable.Empty<IAttribute>());
            return attributes;
        }

        protected sealed override void ExchangeSoftwareChannelConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            if (lexicon is BaseConfigurationLexicon baseLexicon)
            {
                lexicon.ExchangeConfiguration(container, baseLexicon.FFTIndex, FFTIndex, export);
                lexicon.ExchangeConfiguration(container, baseLexicon.FFTWindow, Window, export);
                lexicon.ExchangeConfiguration(container, baseLexicon.FFTAveragingMode, AveragingMode, export);
                lexicon.ExchangeConfiguration(container, baseLexicon.FFTNumberOfAverages, NumberOfAverages, export);
            }

            ExchangeFFTChannelConfiguration(lexicon, container, export);
        }

        private double Convert(double rms, int bin, string unitName, double binWidth)
        {
            var floored = Math.Max(rms, MinimumMagnitude);
            switch (unitName)
            {
                case "VRMS":
                    return rms;
                case "DBV":
                    return 20.0 * Math.Log10(floored);
                case "DBMV":
                    return 20.0 * Math.Log10(floored / 1e-3);
                case "DBM":
                    return 10.0 * Math.Log10(floored * floored / _impedance / 1e-3);
                case "DBMPERHZ":
                    return (10.0 * Math.Log10(floored * floored / _impedance / 1e-3)) - (10.0 * Math.Log10(Math.Max(binWidth * _equivalentNoiseBandwidth, MinimumMagnitude)));
                case "DBFS":
                    return 20.0 * Math.Log10(floored / _sourceRangeInRms);
                default:
                    // Volts: peak amplitude of the tone in the bin (DC as is).
                    return bin == 0 ? rms : rms * Math.Sqrt(2.0);
            }
        }
    }

    /// <summary>Window coefficients (periodic form) for the FFT.</summary>
    internal static class FFTWindows
    {
        public static double[] Create(FFTWindow window, int length)
        {
            switch (window)
            {
                case FFTWindow.Rectangular:
                    return MathNet.Numerics.Window.Dirichlet(length);
                case FFTWindow.Hanning:
                    return length > 1 ? MathNet.Numerics.Window.HannPeriodic(length) : new[] { 1.0 };
                case FFTWindow.Hamming:
                    return length > 1 ? MathNet.Numerics.Window.HammingPeriodic(length) : new[] { 1.0 };
                case FFTWindow.Blackman:
                    return CosineSum(length, 0.42, 0.5, 0.08);
                case FFTWindow.ExactBlackman:
                    return CosineSum(length, 7938.0 / 18608.0, 9240.0 / 18608.0, 1430.0 / 18608.0);
                case FFTWindow.BlackmanHarris:
                    return CosineSum(length, 0.42323, 0.49755, 0.07922);
                case FFTWindow.FourTermBHarris:
                    return length > 1 ? MathNet.Numerics.Window.BlackmanHarris(length) : new[] { 1.0 };
                case FFTWindow.SevenTermBHarris:
                    return CosineSum(length, 0.27105140069342, 0.43329793923448, 0.21812299954311, 0.06592544638803, 0.01081174209837, 0.00077658482522, 0.00001388721735);
                case FFTWindow.FlatTop:
                    return length > 1 ? MathNet.Numerics.Window.FlatTop(length) : new[] { 1.0 };
                case FFTWindow.LowSidelobe:
                    return CosineSum(length, 0.323215218, 0.471492057, 0.175534280, 0.028497078, 0.001261367);
                default:
                    throw new ArgumentOutOfRangeException(nameof(window), window, "Unknown window.");
            }
        }

        private static double[] CosineSum(int length, params double[] coefficients)
        {
            var result = new double[length];
            for (var i = 0; i < length; i++)
            {
                var value = 0.0;
                for (var k = 0; k < coefficients.Length; k++)
                {
                    var sign = (k % 2 == 0) ? 1.0 : -1.0;
                    value += sign * coefficients[k] * Math.Cos(2.0 * Math.PI * k * i / length);
                }

                result[i] = value;
            }

            return result;
        }
    }

    /// <summary>Holds the spectrum an FFT channel computed; read-only for the user, set by the channel.</summary>
    public sealed class SpectrumAttribute : AttributeBase<Spectrum<double>>, ISpectrumAttribute
    {
        public SpectrumAttribute(HelpSource helpSource)
            : base(AttributeAccessBehavior.AlwaysReadOnly, UpdateBehavior.Unsynchronized, helpSource, new Spectrum<double>(0))
        {
        }

        private SpectrumAttribute(SpectrumAttribute other)
            : base(other)
        {
            SetValueUnchecked(other.CurrentValue.Duplicate());
        }

        public void SetSpectrum(Spectrum<double> spectrum)
        {
            SetValueUnchecked(spectrum ?? new Spectrum<double>(0));
        }

        public void ClearWaveform()
        {
            SetSpectrum(new Spectrum<double>(0));
        }

        public ISpectrumAttribute Duplicate()
        {
            return new SpectrumAttribute(this);
        }

        public override void SetValueFromString(string text)
        {
            throw new InvalidOperationException("A spectrum cannot be set from text.");
        }

        protected override string FormatValue(Spectrum<double> value)
        {
            return value == null ? string.Empty : value.SampleCount + " points from " + value.StartFrequency + " Hz every " + value.FrequencyIncrement + " Hz";
        }
    }
}
