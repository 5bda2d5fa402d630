/*
 * Keeps the frequency-domain graph's frequency window, resolution bandwidth and amplitude axis
 * consistent with each other and with the device timing. The constructor builds every attribute
 * from the sample rate and record length. QueryGraphSettings queues one batched action that
 * re-ranges the frequency attributes to the new Nyquist frequency and recomputes the RBW.
 * UpdateImmediateAttributes reacts to user edits. Both refresh the cached full-scale voltage and
 * impedance before any amplitude work. The amplitude axis is set either to a full scale computed
 * from those cached values or, on a one-shot auto-scale request, to the data of the enabled FFT
 * channels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using NationalInstruments.InstrumentFramework.Axis;
using NationalInstruments.InstrumentFramework.Converters;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Settings of the frequency-domain graph. The frequency axis runs from 0 to half the sample
    /// rate; start/stop and center/span are two views of one window and are kept in step. The
    /// amplitude axis is given by the reference level (top) and the range below it, in the FFT units.
    /// </summary>
    internal sealed class FrequencyDomainGraphSettings : IFrequencyDomainGraphSettings
    {
        /// <summary>
        /// Used both at construction and in ConfigureDefaults, so a new graph and a reset graph
        /// both start in this unit.
        /// </summary>
        private const Units DefaultUnits = Units.Dbm;
        /// <summary>
        /// For decibel units the axis always shows this many dB below the reference level when set
        /// to full scale.
        /// </summary>
        private const double DecibelRange = 100.0;
        /// <summary>
        /// Decibel tops and bottoms are rounded outward to multiples of this step.
        /// </summary>
        private const double DecibelStep = 10.0;
        /// <summary>
        /// Bounds the reference level to ±1E+6 and caps the range, whatever the FFT unit.
        /// </summary>
        private const double MaximumAmplitude = 1E+6;
        /// <summary>
        /// Lower bound of Range; SetAmplitudeAxis also uses it as the threshold below which a
        /// computed range is replaced by 1.0.
        /// </summary>
        private const double MinimumRange = 1E-9;

        /// <summary>
        /// Keys written by ExchangeConfiguration. Center, span, RBW and auto-scale have no key:
        /// center and span are rebuilt from start and stop on import.
        /// </summary>
        private const string StartKey = "Start Frequency";
        private const string StopKey = "Stop Frequency";
        private const string ScalingKey = "Scaling";
        private const string FFTUnitsKey = "FFT Units";
        private const string ReferenceLevelKey = "Reference Level";
        private const string RangeKey = "Range";

        /// <summary>
        /// The units offered for the amplitude axis. ConvertRmsToUnits has a case for each of them
        /// except dBm, which it reaches through its default branch.
        /// </summary>
        private static readonly IDictionary<Units, string> _fftUnitsPairs = new Dictionary<Units, string>
        {
            { Units.Dbm, "dBm" },
            { Units.DbV, "dBV" },
            { Units.DbmV, "dBmV" },
            { Units.DbFS, "dBFS" },
            { Units.DbmPerHz, "dBm/Hz" },
            { Units.VRMS, "Vrms" },
            { Units.VPeriod, "V/\u221AHz" },
        };

        private static readonly IDictionary<ScaleKind, string> _scalingPairs = new Dictionary<ScaleKind, string>
        {
            { ScaleKind.Linear, "Linear" },
            { ScaleKind.Logarithmic, "Logarithmic" },
        };

        /// <summary>
        /// Cached from the latest QueryGraphSettings or UpdateImmediateAttributes call and read
        /// only by ConvertRmsToUnits, so a full-scale computation uses the values of the last
        /// update.
        /// </summary>
        private double _maximumVerticalRangeInRms;
        private double _impedance;

        public FrequencyDomainGraphSettings(double sampleRate, long recordLength, double maximumVerticalRangeInRms, double impedance)
        {
            _maximumVerticalRangeInRms = maximumVerticalRangeInRms;
            _impedance = impedance;
            // Example: 1 MS/s gives 500 kHz, the upper bound of all four frequency attributes.
            double nyquistFrequency = sampleRate / 2.0;
            var hertz = UnitsFactory.CreateMetricUnits(Units.Hertz, Constants.SupportedPrefixesForHertzAttributes);

            // The four initial values agree with each other: at 1 MS/s start 0, stop 500 kHz,
            // center 250 kHz, span 500 kHz.
            Start = AttributeFactory.CreateDoubleCoercibleAttribute(AttributeAccessBehavior.InactiveSessionReadOnly, UpdateBehavior.Immediate, new HelpSource("Scope.FrequencyDomainGraphSettings.Start"), hertz, 0.0, nyquistFrequency, 0.0);
            Stop = AttributeFactory.CreateDoubleCoercibleAttribute(AttributeAccessBehavior.InactiveSessionReadOnly, UpdateBehavior.Immediate, new HelpSource("Scope.FrequencyDomainGraphSettings.Stop"), hertz, 0.0, nyquistFrequency, nyquistFrequency);
            CenterFrequency = AttributeFactory.CreateDoubleCoercibleAttribute(AttributeAccessBehavior.InactiveSessionReadOnly, UpdateBehavior.Immediate, new HelpSource("Scope.FrequencyDomainGraphSettings.CenterFrequency"), hertz, 0.0, nyquistFrequency, nyquistFrequency / 2.0);
            Span = AttributeFactory.CreateDoubleCoercibleAttribute(AttributeAccessBehavior.InactiveSessionReadOnly, UpdateBehavior.Immediate, new HelpSource("Scope.FrequencyDomainGraphSettings.Span"), hertz, 0.0, nyquistFrequency, nyquistFrequency);
            Scaling = AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.InactiveSessionReadOnly, UpdateBehavior.Immediate, new HelpSource("Scope.FrequencyDomainGraphSettings.Scaling"), _scalingPairs, ScaleKind.Linear);
            // The RBW is what the record gives; it is set by the user only with manual RBW, and
            // then changes the record length, so it goes to the hardware.
            RBW = AttributeFactory.CreateDoubleCoercibleAttribute(AttributeAccessBehavior.InactiveSessionReadOnly, UpdateBehavior.RequiresUpdateFromHardware, new HelpSource("Scope.FrequencyDomainGraphSettings.RBW"), hertz, 0.0, double.PositiveInfinity, GetResolutionBandwidth(sampleRate, recordLength));
            FFTUnits = AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.InactiveSessionReadOnly, UpdateBehavior.Immediate, new HelpSource("Scope.FrequencyDomainGraphSettings.FFTUnits"), _fftUnitsPairs, DefaultUnits);
            // Reference level and range are unitless because their numbers are in whatever
            // FFTUnits currently selects, dB or volts.
            ReferenceLevel = AttributeFactory.CreateDoubleCoercibleAttribute(AttributeAccessBehavior.InactiveSessionReadOnly, UpdateBehavior.Immediate, new HelpSource("Scope.FrequencyDomainGraphSettings.ReferenceLevel"), UnitsFactory.CreateMetricUnits(Units.None), -MaximumAmplitude, MaximumAmplitude, 0.0);
            Range = AttributeFactory.CreateDoubleCoercibleAttribute(AttributeAccessBehavior.InactiveSessionReadOnly, UpdateBehavior.Immediate, new HelpSource("Scope.FrequencyDomainGraphSettings.Range"), UnitsFactory.CreateMetricUnits(Units.None), MinimumRange, MaximumAmplitude, DecibelRange);
            AutoScaleYAxis = AttributeFactory.CreateBooleanAttribute(AttributeAccessBehavior.InactiveSessionReadOnly, UpdateBehavior.Immediate, new HelpSource("Scope.FrequencyDomainGraphSettings.AutoScaleYAxis"), initialValue: false);

            // Must come after every attribute is created: it reads FFTUnits and, for dBm/Hz, RBW,
            // and it writes ReferenceLevel and Range, using the fields assigned at the top.
            SetAmplitudeAxisToFullScale();
        }

        public IDoubleAttribute Start { get; }

        public IDoubleAttribute Stop { get; }

        public IDoubleAttribute CenterFrequency { get; }

        public IDoubleAttribute Span { get; }

        public IEnumAttribute<ScaleKind> Scaling { get; }

        public IDoubleAttribute RBW { get; }

        public IEnumAttribute<Units> FFTUnits { get; }

        public IDoubleAttribute ReferenceLevel { get; }

        public IDoubleAttribute Range { get; }

        public IBooleanAttribute AutoScaleYAxis { get; }

        public IEnumerable<IAttribute> CollectSynchronizedAttributes()
        {
            return new IAttribute[] { Start, Stop, CenterFrequency, Span, Scaling, RBW, FFTUnits, ReferenceLevel, Range, AutoScaleYAxis };
        }

        public IEnumerable<IAttribute> CollectAttributesCausingPersistenceClear()
        {
            // RBW and AutoScaleYAxis are left out; an RBW change resets averaging instead.
            return new IAttribute[] { Start, Stop, CenterFrequency, Span, Scaling, FFTUnits, ReferenceLevel, Range };
        }

        /// <summary>The spectra averaged so far no longer line up when the bin width changes.</summary>
        public IEnumerable<IAttribute> CollectAttributesCausingAveragingReset()
        {
            return new IAttribute[] { RBW };
        }

        /// <summary>Shows the whole band, linear frequency scale, default units at full scale.</summary>
        public void ConfigureDefaults()
        {
            // Stop.Maximum is the Nyquist frequency of the most recent range update.
            Start.CurrentValue = 0.0;
            Stop.CurrentValue = Stop.Maximum;
            // Center and span are not set directly; they follow from start and stop, so the two
            // views cannot disagree.
            UpdateCenterAndSpanFromStartAndStop();
            Scaling.CurrentValue = ScaleKind.Linear;
            FFTUnits.CurrentValue = DefaultUnits;
            AutoScaleYAxis.CurrentValue = false;
            SetAmplitudeAxisToFullScale();
        }

        /// <summary>
        /// Follows the timing the device reports: the band ends at half the sample rate and the
        /// RBW is the sample rate over the record length. Without FFT channels the whole band is shown.
        /// </summary>
        public void QueryGraphSettings(BatchedAttributeSetter attributeSetter, IEnumerable<FFTChannel> fftChannels, long recordLength, IRange rbwRange, double sampleRate, double maximumVerticalRangeInRms, int impedance, bool hasFFTChannels)
        {
            double nyquistFrequency = sampleRate / 2.0;
            double resolutionBandwidth = GetResolutionBandwidth(sampleRate, recordLength);
            attributeSetter.AddAction(() =>
            {
                _maximumVerticalRangeInRms = maximumVerticalRangeInRms;
                _impedance = impedance;
                // Values are read before UpdateFrequencyRanges changes the ranges. Example: the
                // rate falls to 200 kS/s (Nyquist 100 kHz) with stop at 300 kHz and start at 150
                // kHz; stop becomes 100 kHz and start is lowered to 100 kHz by the Math.Min below.
                double start = hasFFTChannels ? Start.CurrentValue : 0.0;
                double stop = hasFFTChannels ? Math.Min(Stop.CurrentValue, nyquistFrequency) : nyquistFrequency;
                // Ranges are widened or narrowed first so that the start and stop written next lie
                // inside the new band.
                UpdateFrequencyRanges(nyquistFrequency);
                Start.CoerceAndUpdateValue(Math.Min(start, stop));
                Stop.CoerceAndUpdateValue(stop);
                UpdateCenterAndSpanFromStartAndStop();

                // The device's RBW range is widened to include the computed RBW. With no range
                // given it becomes 0 to infinity; a range of 10 to 100 Hz with a computed 1000 Hz
                // becomes 10 to 1000 Hz.
                double minimumRbw = Math.Min(rbwRange?.Minimum ?? 0.0, resolutionBandwidth);
                double maximumRbw = Math.Max(rbwRange?.Maximum ?? double.PositiveInfinity, resolutionBandwidth);
                RBW.UpdateRangeAndValue(resolutionBandwidth, minimumRbw, maximumRbw, RBW.Units);

                if (AutoScaleYAxis.CurrentValue)
                {
                    AutoScaleAmplitudeAxis(fftChannels);
                }
            }, true);
        }

        /// <summary>
        /// Applies the settings changed without the hardware: keeps start/stop and center/span in
        /// step, moves the amplitude axis to the full scale when the units change, and runs a
        /// requested auto scale.
        /// </summary>
        public void UpdateImmediateAttributes(IEnumerable<IAttribute> changedAttributes, IEnumerable<FFTChannel> fftChannels, double maximumVerticalRangeInRms, int impedance)
        {
            // A null list is treated as no changes, so only the auto-scale request can still act.
            var changed = changedAttributes?.ToList() ?? new List<IAttribute>();
            _maximumVerticalRangeInRms = maximumVerticalRangeInRms;
            _impedance = impedance;

            // If both pairs changed in one batch, start and stop win and the center/span edit is
            // discarded by the else branch.
            if (changed.Contains(Start) || changed.Contains(Stop))
            {
                // A crossed window is closed to zero span at the stop frequency rather than
                // swapped.
                if (Start.CurrentValue > Stop.CurrentValue)
                {
                    Start.CoerceAndUpdateValue(Stop.CurrentValue);
                }

                UpdateCenterAndSpanFromStartAndStop();
            }
            else if (changed.Contains(CenterFrequency) || changed.Contains(Span))
            {
                // Example: center 200 kHz, span 100 kHz gives start 150 kHz and stop 250 kHz;
                // center and span are then rebuilt from what start and stop actually took.
                double halfSpan = Span.CurrentValue / 2.0;
                Start.CoerceAndUpdateValue(CenterFrequency.CurrentValue - halfSpan);
                Stop.CoerceAndUpdateValue(CenterFrequency.CurrentValue + halfSpan);
                UpdateCenterAndSpanFromStartAndStop();
            }

            // A unit change makes the old reference level meaningless, so the axis jumps to the
            // full scale in the new unit.
            if (changed.Contains(FFTUnits))
            {
                SetAmplitudeAxisToFullScale();
            }

            // Checked after the unit change, so a requested auto-scale works in the new unit and
            // overrides the full-scale axis.
            if (AutoScaleYAxis.CurrentValue)
            {
                AutoScaleAmplitudeAxis(fftChannels);
            }
        }

        public void ExchangeConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            lexicon.ExchangeConfiguration(container, StartKey, Start, export);
            lexicon.ExchangeConfiguration(container, StopKey, Stop, export);
            lexicon.ExchangeConfiguration(container, ScalingKey, Scaling, export);
            lexicon.ExchangeConfiguration(container, FFTUnitsKey, FFTUnits, export);
            lexicon.ExchangeConfiguration(container, ReferenceLevelKey, ReferenceLevel, export);
            lexicon.ExchangeConfiguration(container, RangeKey, Range, export);
            // On import only start and stop arrive, so center and span are derived from them here.
            if (!export)
            {
                UpdateCenterAndSpanFromStartAndStop();
            }
        }

        private static double GetResolutionBandwidth(double sampleRate, long recordLength)
        {
            // Example: 1 MS/s over 1000 samples gives 1 kHz. A record length of zero or less falls
            // back to the sample rate instead of dividing by zero.
            return recordLength > 0 ? sampleRate / recordLength : sampleRate;
        }

        private static bool IsDecibelUnit(Units units)
        {
            // Every unit other than the two voltage units counts as decibel, including the default
            // dBm.
            return units != Units.VRMS && units != Units.VPeriod;
        }

        private void UpdateFrequencyRanges(double nyquistFrequency)
        {
            Start.UpdateRange(0.0, nyquistFrequency, Start.Units);
            Stop.UpdateRange(0.0, nyquistFrequency, Stop.Units);
            CenterFrequency.UpdateRange(0.0, nyquistFrequency, CenterFrequency.Units);
            Span.UpdateRange(0.0, nyquistFrequency, Span.Units);
        }

        private void UpdateCenterAndSpanFromStartAndStop()
        {
            // Example: start 100 kHz, stop 300 kHz gives center 200 kHz, span 200 kHz.
            CenterFrequency.CoerceAndUpdateValue((Start.CurrentValue + Stop.CurrentValue) / 2.0);
            Span.CoerceAndUpdateValue(Stop.CurrentValue - Start.CurrentValue);
        }

        /// <summary>
        /// Puts the full-scale amplitude of the largest source at the top: for decibel units the
        /// level is rounded up to 10 dB and 100 dB are shown below it; for volts the axis runs from 0.
        /// </summary>
        private void SetAmplitudeAxisToFullScale()
        {
            double fullScale = ConvertRmsToUnits(_maximumVerticalRangeInRms, FFTUnits.CurrentValue);
            if (IsDecibelUnit(FFTUnits.CurrentValue))
            {
                // Example: 1 V rms into 50 Ω is about 13.0 dBm; 13.0 / 10 rounds up to 2, so the
                // top is 20 dBm and the axis runs down to -80 dBm.
                SetAmplitudeAxis(Math.Ceiling(fullScale / DecibelStep) * DecibelStep, DecibelRange);
            }
            else
            {
                // For volts the range equals the top, so the axis spans 0 to full scale.
                SetAmplitudeAxis(fullScale, fullScale);
            }
        }

        /// <summary>
        /// Fits the amplitude axis to the spectra of the enabled FFT channels, or to the full scale
        /// when there is no spectrum yet. The request is cleared afterwards.
        /// </summary>
        private void AutoScaleAmplitudeAxis(IEnumerable<FFTChannel> fftChannels)
        {
            // Only enabled channels contribute, and NaN or infinite bins are dropped so they
            // cannot set the extremes.
            var values = (fftChannels ?? Enumerable.Empty<FFTChannel>())
                .Where(channel => channel.Enabled.CurrentValue)
                .SelectMany(channel => channel.Waveform.CurrentValue.GetData())
                .Where(value => !double.IsNaN(value) && !double.IsInfinity(value))
                .ToList();

            if (!values.Any())
            {
                SetAmplitudeAxisToFullScale();
            }
            else if (IsDecibelUnit(FFTUnits.CurrentValue))
            {
                // Example: bins from -87 to -12 dBm give top -10 and bottom -90, range 80. If
                // every bin is equal the difference is 0 and the 10 dB minimum keeps the axis
                // open.
                double top = Math.Ceiling(values.Max() / DecibelStep) * DecibelStep;
                double bottom = Math.Floor(values.Min() / DecibelStep) * DecibelStep;
                SetAmplitudeAxis(top, Math.Max(DecibelStep, top - bottom));
            }
            else
            {
                // 10% headroom above the peak. Example: bins 0.5 to 2 V give top 2.2 V and range
                // 2.2 V (axis from 0). A minimum of -1 V gives range 3.2 V.
                double top = values.Max() * 1.1;
                SetAmplitudeAxis(top, top - Math.Min(0.0, values.Min()));
            }

            // Clearing the flag makes the request one-shot; later updates leave the axis where the
            // user or this fit put it.
            AutoScaleYAxis.CurrentValue = false;
        }

        private void SetAmplitudeAxis(double referenceLevel, double range)
        {
            ReferenceLevel.CoerceAndUpdateValue(referenceLevel);
            // A range at or below 1E-9, such as 0 for a zero full scale in volts, is replaced by
            // 1.0 so the axis keeps a visible height.
            Range.CoerceAndUpdateValue(range > MinimumRange ? range : 1.0);
        }

        /// <summary>Converts an RMS voltage to the FFT units, as the FFT channel converts each bin.</summary>
        private double ConvertRmsToUnits(double rms, Units units)
        {
            // Clamped only for the logarithms, so a zero voltage gives -400 dBV instead of
            // negative infinity; the two voltage cases use the unclamped value.
            double volts = Math.Max(rms, 1E-20);
            switch (units)
            {
                case Units.VRMS:
                    return rms;
                case Units.VPeriod:
                    return rms * Math.Sqrt(2.0);
                case Units.DbV:
                    return 20.0 * Math.Log10(volts);
                case Units.DbmV:
                    return 20.0 * Math.Log10(volts / 1E-3);
                case Units.DbFS:
                    return 0.0;
                case Units.DbmPerHz:
                    // dBm/Hz is the dBm power minus 10·log10(RBW). Example: 13.0 dBm with a 1 kHz
                    // RBW gives about -17.0 dBm/Hz. RBW is clamped the same way as the voltage.
                    return (10.0 * Math.Log10(volts * volts / _impedance / 1E-3)) - (10.0 * Math.Log10(Math.Max(RBW.CurrentValue, 1E-20)));
                default:
                    // Power into the cached impedance, relative to 1 mW. Example: 1 V rms into 50
                    // Ω is 20 mW, about 13.0 dBm.
                    return 10.0 * Math.Log10(volts * volts / _impedance / 1E-3);
            }
        }
    }
}
