/*
 * Feeds synthetic waveforms sampled every 1 µs through WaveformMeasurementsFactory and compares
 * the measurements with values worked out from how the waveforms are built. Sine and Pulses
 * produce the data. Measure calls the factory with default reference levels of 10, 50 and 90 %
 * unless settings are given. The tests cover levels and timing on one channel, timing between two
 * channels through the second-channel setters, FFT tones, spectra, peak-detect pairs, and input
 * that cannot be measured.
 */
using System;
using System.Linq;
using NationalInstruments.InstrumentFramework.Scope.Measurement;
using Xunit;

namespace Scope.Tests
{
    /// <summary>Measurement families through the public WaveformMeasurementsFactory, on waveforms with known answers.</summary>
    public class WaveformMeasurementsTests
    {
        /// <summary>
        /// 1 µs between samples is a 1 MHz rate, so 10000 samples span 10 ms, ten periods of 1 kHz.
        /// </summary>
        private const double SampleInterval = 1e-6;

        private sealed class Settings : IMeasurementSettings
        {
            public HighLowMethod HighLowMethod { get; set; } = HighLowMethod.AutoSelect;
            public double ActiveLowReferenceLevelValue { get; set; } = 10;
            public double ActiveMidReferenceLevelValue { get; set; } = 50;
            public double ActiveHighReferenceLevelValue { get; set; } = 90;
            public ReferenceLevelUnit ReferenceLevelUnit { get; set; } = ReferenceLevelUnit.Percentage;
        }

        /// <summary>
        /// Sample i lies at time i × SampleInterval.
        /// </summary>
        private static double[] Sine(double frequency, double amplitude, double offset, int samples) =>
            Enumerable.Range(0, samples).Select(i => offset + amplitude * Math.Sin(2 * Math.PI * frequency * i * SampleInterval)).ToArray();

        // 1 kHz pulse train between 0 and 1, high for the given share of the period, 10 us linear edges.
        private static double[] Pulses(double duty, double delay, int samples) =>
            Enumerable.Range(0, samples).Select(i =>
            {
                // Position within the 1 ms period after the delay; the second modulo turns C#'s
                // negative remainder positive, e.g. i = 0 and delay 37.5 µs give −37.5 µs, then
                // 962.5 µs.
                var t = ((i * SampleInterval - delay) % 1e-3 + 1e-3) % 1e-3;
                var high = duty * 1e-3;
                // A rising ramp from 0 to 1 over 10 µs, high until duty × 1 ms, a falling 10 µs
                // ramp, then 0 for the rest of the period.
                return t < 10e-6 ? t / 10e-6 : t < high ? 1 : t < high + 10e-6 ? 1 - (t - high) / 10e-6 : 0;
            }).ToArray();

        private static IWaveformMeasurements Measure(double[] data, WaveformTypes type = WaveformTypes.SampleMode, IMeasurementSettings settings = null) =>
            WaveformMeasurementsFactory.GetWaveformMeasurements(type, data, settings ?? new Settings(), 0, SampleInterval);

        [Fact]
        public void SineGivesAmplitudeRmsMeanAndFrequency()
        {
            var m = Measure(Sine(1000, 2, 0.5, 10000));

            Assert.Equal(0.5, m[ScopeMeasurementType.Mean], 3);
            Assert.Equal(0.5, m[ScopeMeasurementType.Median], 1);
            // RMS of offset plus sine is √(offset² + A²/2) = √(0.25 + 2) = 1.5.
            Assert.Equal(Math.Sqrt(0.25 + 2), m[ScopeMeasurementType.Rms], 3);
            Assert.Equal(2.5, m[ScopeMeasurementType.Maximum], 3);
            Assert.Equal(-1.5, m[ScopeMeasurementType.Minimum], 3);
            Assert.Equal(4, m[ScopeMeasurementType.PeakToPeak], 3);
            Assert.Equal(4, m[ScopeMeasurementType.Amplitude], 1);
            Assert.Equal(1000, m[ScopeMeasurementType.Frequency], 0);
            Assert.Equal(1e-3, m[ScopeMeasurementType.Period], 7);
            Assert.Equal(Math.Sqrt(0.25 + 2), m[ScopeMeasurementType.CycleRms], 2);
        }

        [Fact]
        public void PulseTrainGivesDutyCycleWidthsAndEdgeTimes()
        {
            var m = Measure(Pulses(0.25, 0, 10000));

            Assert.Equal(1, m[ScopeMeasurementType.VHigh], 3);
            Assert.Equal(0, m[ScopeMeasurementType.VLow], 3);
            Assert.Equal(25, m[ScopeMeasurementType.PositiveDutyCycle], 1);
            Assert.Equal(75, m[ScopeMeasurementType.NegativeDutyCycle], 1);
            // The edges cross 50 % at 5 µs and at 250 + 5 µs, so the high width at the mid level
            // is 250 µs.
            Assert.Equal(250e-6, m[ScopeMeasurementType.PositivePulseWidth], 7);
            Assert.Equal(750e-6, m[ScopeMeasurementType.NegativePulseWidth], 7);
            // 10 % to 90 % of a 10 us edge
            Assert.Equal(8e-6, m[ScopeMeasurementType.RiseTime], 8);
            Assert.Equal(8e-6, m[ScopeMeasurementType.FallTime], 8);
            // 0.8 V rise over 8 µs is 1e5 V/s.
            Assert.InRange(m[ScopeMeasurementType.RiseRate], 0.99e5, 1.01e5);
            Assert.Equal(0.1, m[ScopeMeasurementType.LowReference], 3);
            Assert.Equal(0.9, m[ScopeMeasurementType.HighReference], 3);
        }

        [Fact]
        public void ReferenceLevelsInVoltsMoveTheEdgeTimes()
        {
            // Absolute levels of 0.2, 0.5 and 0.8 V on the 0 to 1 pulse, replacing the percentage
            // defaults.
            var volts = new Settings { ReferenceLevelUnit = ReferenceLevelUnit.Volts, ActiveLowReferenceLevelValue = 0.2, ActiveMidReferenceLevelValue = 0.5, ActiveHighReferenceLevelValue = 0.8 };

            var m = Measure(Pulses(0.25, 0, 10000), settings: volts);

            // 0.2 to 0.8 V of a 10 µs edge takes 6 µs.
            Assert.Equal(6e-6, m[ScopeMeasurementType.RiseTime], 8);
            Assert.Equal(0.2, m[ScopeMeasurementType.LowReference], 3);
        }

        [Fact]
        public void TwoChannelsGiveDeltaSetupHoldTimesAndCrossPoint()
        {
            var first = Pulses(0.5, 0, 5000);
            // Same 50 % pulses, with the second one lagging by 37.5 µs.
            var second = Pulses(0.5, 37.5e-6, 5000);

            var m = Measure(first);
            m.SetDeltaTimeMeasurementSecondChannelData(second);
            m.SetSetupTimeMeasurementSecondChannelData(second);
            m.SetHoldTimeMeasurementSecondChannelData(second);

            Assert.Equal(37.5e-6, m[ScopeMeasurementType.DeltaTime], 8);
            Assert.Equal(37.5e-6, m[ScopeMeasurementType.SetupTime], 8);
            // Hold time is the half period minus the lag: 500 − 37.5 = 462.5 µs.
            Assert.Equal(462.5e-6, m[ScopeMeasurementType.HoldTime], 8);

            var ramp = Enumerable.Range(0, 1000).Select(i => i / 1000.0).ToArray();
            var crossing = Measure(ramp);
            // The ramp from 0 to 0.999 meets the constant 0.3 line once, at 0.3 V.
            crossing.SetCrossPointMeasurementSecondChannelData(Enumerable.Repeat(0.3, 1000).ToArray());
            Assert.Equal(0.3, crossing[ScopeMeasurementType.CrossPointVoltage], 3);
        }

        [Fact]
        public void ToneGivesHighestToneFrequencyAndAmplitude()
        {
            // 8192 samples at 12345 Hz do not hold a whole number of periods, yet the tone must be
            // found to 0 decimals.
            var m = Measure(Sine(12345, 1.5, 0, 8192));

            Assert.Equal(12345, m[ScopeMeasurementType.FFTHighestToneFrequency], 0);
            Assert.Equal(1.5, m[ScopeMeasurementType.FFTHighestToneAmplitude], 2);
        }

        [Fact]
        public void SpectrumSupportsLevelsOnlyAndRefusesSecondChannel()
        {
            var spectrum = new double[512];
            spectrum[100] = 3;

            // A 512-bin spectrum with a single bin of 3 at index 100.
            var m = Measure(spectrum, WaveformTypes.FFTMode);

            Assert.Equal(3, m[ScopeMeasurementType.Maximum]);
            // On spectra, statistics such as Mean and tone measurements give NaN; Maximum still
            // works.
            Assert.True(double.IsNaN(m[ScopeMeasurementType.Mean]));
            Assert.True(double.IsNaN(m[ScopeMeasurementType.FFTHighestToneFrequency]));
            Assert.Throws<InvalidOperationException>(() => m.SetDeltaTimeMeasurementSecondChannelData(spectrum));
        }

        [Fact]
        public void PeakDetectPairsGiveEnvelopeExtremesAndFrequency()
        {
            // Each pair is the minimum and maximum of two samples of a 1 kHz sine; pairs are 2 us apart.
            var sine = Sine(1000, 1, 0, 10000);
            var pairs = new double[sine.Length];
            // The loop steps by two and reads i + 1, so the length must be even, as 10000 is.
            for (var i = 0; i < sine.Length; i += 2)
            {
                pairs[i] = Math.Min(sine[i], sine[i + 1]);
                pairs[i + 1] = Math.Max(sine[i], sine[i + 1]);
            }

            var m = Measure(pairs, WaveformTypes.PeakDetectMode);

            // The length counts min/max pairs: 10000 values give 5000.
            Assert.Equal(5000, m.WaveformLength);
            Assert.Equal(1, m[ScopeMeasurementType.Maximum], 3);
            Assert.Equal(-1, m[ScopeMeasurementType.Minimum], 3);
            Assert.Equal(1000, m[ScopeMeasurementType.Frequency], 0);
        }

        [Fact]
        public void SignalsThatCannotBeMeasuredGiveNaNOrFlatLevels()
        {
            var flat = Measure(Enumerable.Repeat(0.7, 1000).ToArray());
            // A constant 0.7 gives amplitude 0, both levels at 0.7, and NaN for anything needing
            // edges.
            Assert.Equal(0, flat[ScopeMeasurementType.Amplitude]);
            Assert.Equal(0.7, flat[ScopeMeasurementType.VLow]);
            Assert.True(double.IsNaN(flat[ScopeMeasurementType.Frequency]));
            Assert.True(double.IsNaN(flat[ScopeMeasurementType.RiseTime]));

            // less than one period of a 100 Hz sine
            var partial = Measure(Sine(100, 1, 0, 5000));
            // 5000 samples cover 5 ms, half of the 10 ms period, so cycle-based results are NaN.
            Assert.True(double.IsNaN(partial[ScopeMeasurementType.Period]));
            Assert.True(double.IsNaN(partial[ScopeMeasurementType.CycleMean]));
            Assert.True(double.IsNaN(partial[ScopeMeasurementType.DeltaTime]));

            // A 10-sample second channel against 5000 samples of the first throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => partial.SetDeltaTimeMeasurementSecondChannelData(new double[10]));
            // For a WaveformTypes value cast from 7, the factory returns null rather than
            // throwing.
            Assert.Null(WaveformMeasurementsFactory.GetWaveformMeasurements((WaveformTypes)7, new double[10], new Settings(), 0, SampleInterval));
        }
    }
}
