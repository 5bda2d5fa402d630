/*
 * Serves scope measurements for one waveform on demand, computing each group of related results at
 * most once. The indexer and GetMeasurementType look up a ScopeMeasurementType in a map of
 * Lazy<double> entries. Each entry reads one property of a Lazy group object whose value comes
 * from an abstract Get* factory a subclass supplies, so reading Amplitude and then PeakToPeak
 * makes one GetStateMeasurements call. The four two-channel groups start as single-channel objects
 * reporting NaN. The Set*SecondChannelData methods swap in a factory over a copied second
 * waveform, and must run before that measurement is first read.
 */
using System;
using System.Collections.Generic;
using NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements;
using NationalInstruments.InstrumentFramework.Scope.Measurement;

namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements
{
    internal abstract class WaveformMeasurements : IWaveformMeasurements
    {
        /// <summary>
        /// Keyed by measurement type; each Lazy&lt;double&gt; caches its first result, so a value
        /// once read never changes, even if the group field it reads is replaced later.
        /// </summary>
        private readonly Dictionary<ScopeMeasurementType, Lazy<double>> _measurements;
        /// <summary>
        /// Group results built by the subclass factories; readonly because they are assigned once
        /// in the constructor and never swapped.
        /// </summary>
        private readonly Lazy<StateMeasurements> _stateMeasurements;
        private readonly Lazy<MinMaxMeasurements> _minMaxMeasurements;
        private readonly Lazy<RisingTransMeasurements> _risingTransMeasurements;
        private readonly Lazy<IRisingPulseMeasurements> _risingPulseMeasurements;
        private readonly Lazy<IFallingTransMeasurements> _fallingTransMeasurements;
        private readonly Lazy<IFallingPulseMeasurements> _fallingPulseMeasurements;
        private readonly Lazy<IMeanMeasurement> _meanMeasurement;
        private readonly Lazy<IMedianMeasurement> _medianMeasurement;
        private readonly Lazy<RmsMeasurement> _rmsMeasurement;
        private readonly Lazy<ICycleMeasurements> _cycleMeasurements;
        private readonly Lazy<ISingleToneMeasurements> _singleToneMeasurements;
        /// <summary>
        /// Not readonly: the Set*SecondChannelData methods replace these four with factories for
        /// the two-channel computation.
        /// </summary>
        private Lazy<DeltaTimeMeasurement> _deltaTimeMeasurement;
        private Lazy<SetupTimeMeasurement> _setupTimeMeasurement;
        private Lazy<HoldTimeMeasurement> _holdTimeMeasurement;
        private Lazy<CrossPointMeasurements> _crossPointMeasurements;

        /// <summary>
        /// Exposed to subclasses for use by their Get* factories; set once in the constructor and
        /// not changed afterwards.
        /// </summary>
        protected double WaveformStartTime { get; }
        protected double SampleInterval { get; }
        protected IMeasurementSettings Settings { get; }

        protected WaveformMeasurements(double waveformStartTime, double sampleInterval, IMeasurementSettings settings)
        {
            WaveformStartTime = waveformStartTime;
            SampleInterval = sampleInterval;
            Settings = settings;

            // Only delegates are created here; no factory override is called from this
            // constructor, and each runs on the first read of its group. With this Lazy
            // constructor the mode is ExecutionAndPublication, so concurrent first reads run a
            // factory once, and an exception it throws is cached and rethrown on every later read.
            _stateMeasurements = new Lazy<StateMeasurements>(GetStateMeasurements);
            _minMaxMeasurements = new Lazy<MinMaxMeasurements>(GetMinMaxMeasurements);
            _risingTransMeasurements = new Lazy<RisingTransMeasurements>(GetRisingTransMeasurements);
            _risingPulseMeasurements = new Lazy<IRisingPulseMeasurements>(GetRisingPulseMeasurements);
            _fallingTransMeasurements = new Lazy<IFallingTransMeasurements>(GetFallingTransMeasurements);
            _fallingPulseMeasurements = new Lazy<IFallingPulseMeasurements>(GetFallingPulseMeasurements);
            _meanMeasurement = new Lazy<IMeanMeasurement>(GetMeanMeasurement);
            _medianMeasurement = new Lazy<IMedianMeasurement>(GetMedianMeasurement);
            _rmsMeasurement = new Lazy<RmsMeasurement>(GetRmsMeasurement);
            _cycleMeasurements = new Lazy<ICycleMeasurements>(GetCycleMeasurements);
            _singleToneMeasurements = new Lazy<ISingleToneMeasurements>(GetSingleToneMeasurements);
            // Until second-channel data is set, these four report NaN, because the single-channel
            // types fill their values with NaN.
            _deltaTimeMeasurement = new Lazy<DeltaTimeMeasurement>(() => new SingleChannelDeltaTimeMeasurement());
            _setupTimeMeasurement = new Lazy<SetupTimeMeasurement>(() => new SingleChannelSetupTimeMeasurement());
            _holdTimeMeasurement = new Lazy<HoldTimeMeasurement>(() => new SingleChannelHoldTimeMeasurement());
            _crossPointMeasurements = new Lazy<CrossPointMeasurements>(() => new SingleChannelCrossPointMeasurements());

            // Each lambda reads its group field when evaluated, not now, which is why swapping a
            // two-channel field still takes effect if done before that entry's first read. Several
            // types share a group: Period, Frequency and the positive pulse values all come from
            // the rising-pulse results, and the three reference levels come only from the
            // rising-transition results. PositiveUndershoot reads that group's PositivePreshoot.
            _measurements = new Dictionary<ScopeMeasurementType, Lazy<double>>
            {
                { ScopeMeasurementType.Amplitude, new Lazy<double>(() => _stateMeasurements.Value.Amplitude) },
                { ScopeMeasurementType.CrossPointVoltage, new Lazy<double>(() => _crossPointMeasurements.Value.CrossPointVoltageVoltage) },
                { ScopeMeasurementType.CycleMean, new Lazy<double>(() => _cycleMeasurements.Value.CycleMean) },
                { ScopeMeasurementType.CycleRms, new Lazy<double>(() => _cycleMeasurements.Value.CycleRms) },
                { ScopeMeasurementType.DeltaTime, new Lazy<double>(() => _deltaTimeMeasurement.Value.DeltaTimeDiff) },
                { ScopeMeasurementType.FallRate, new Lazy<double>(() => _fallingTransMeasurements.Value.FallRate) },
                { ScopeMeasurementType.FallTime, new Lazy<double>(() => _fallingTransMeasurements.Value.FallTime) },
                { ScopeMeasurementType.FFTHighestToneAmplitude, new Lazy<double>(() => _singleToneMeasurements.Value.FftAmplitude) },
                { ScopeMeasurementType.FFTHighestToneFrequency, new Lazy<double>(() => _singleToneMeasurements.Value.FftFrequency) },
                { ScopeMeasurementType.Frequency, new Lazy<double>(() => _risingPulseMeasurements.Value.Frequency) },
                { ScopeMeasurementType.HighReference, new Lazy<double>(() => _risingTransMeasurements.Value.HighRefVal) },
                { ScopeMeasurementType.HoldTime, new Lazy<double>(() => _holdTimeMeasurement.Value.HoldTime) },
                { ScopeMeasurementType.LowReference, new Lazy<double>(() => _risingTransMeasurements.Value.LowRefVal) },
                { ScopeMeasurementType.Maximum, new Lazy<double>(() => _minMaxMeasurements.Value.Maximum) },
                { ScopeMeasurementType.Mean, new Lazy<double>(() => _meanMeasurement.Value.Mean) },
                { ScopeMeasurementType.Median, new Lazy<double>(() => _medianMeasurement.Value.Median) },
                { ScopeMeasurementType.MidReference, new Lazy<double>(() => _risingTransMeasurements.Value.MidRefVal) },
                { ScopeMeasurementType.Minimum, new Lazy<double>(() => _minMaxMeasurements.Value.Minimum) },
                { ScopeMeasurementType.NegativeDutyCycle, new Lazy<double>(() => _fallingPulseMeasurements.Value.NegativeDutyCycle) },
                { ScopeMeasurementType.NegativeOvershoot, new Lazy<double>(() => _fallingTransMeasurements.Value.NegativeOvershoot) },
                { ScopeMeasurementType.NegativePulseWidth, new Lazy<double>(() => _fallingPulseMeasurements.Value.NegativePulseWidth) },
                { ScopeMeasurementType.NegativeUndershoot, new Lazy<double>(() => _fallingTransMeasurements.Value.NegativeUndershoot) },
                { ScopeMeasurementType.PeakToPeak, new Lazy<double>(() => _stateMeasurements.Value.PeakToPeak) },
                { ScopeMeasurementType.Period, new Lazy<double>(() => _risingPulseMeasurements.Value.Period) },
                { ScopeMeasurementType.PositiveDutyCycle, new Lazy<double>(() => _risingPulseMeasurements.Value.PositiveDutyCycle) },
                { ScopeMeasurementType.PositiveOvershoot, new Lazy<double>(() => _risingTransMeasurements.Value.PositiveOvershoot) },
                { ScopeMeasurementType.PositivePulseWidth, new Lazy<double>(() => _risingPulseMeasurements.Value.PositivePulseWidth) },
                { ScopeMeasurementType.PositiveUndershoot, new Lazy<double>(() => _risingTransMeasurements.Value.PositivePreshoot) },
                { ScopeMeasurementType.RiseRate, new Lazy<double>(() => _risingTransMeasurements.Value.RiseRate) },
                { ScopeMeasurementType.RiseTime, new Lazy<double>(() => _risingTransMeasurements.Value.RiseTime) },
                { ScopeMeasurementType.Rms, new Lazy<double>(() => _rmsMeasurement.Value.Rms) },
                { ScopeMeasurementType.SetupTime, new Lazy<double>(() => _setupTimeMeasurement.Value.SetupTime) },
                { ScopeMeasurementType.VHigh, new Lazy<double>(() => _stateMeasurements.Value.High) },
                { ScopeMeasurementType.VLow, new Lazy<double>(() => _stateMeasurements.Value.Low) }
            };
        }

        public double this[ScopeMeasurementType measurementType] => GetMeasurementType(measurementType);

        /// <summary>
        /// Used by the second-channel length check and WaveformLength; it is called on each access,
        /// not cached.
        /// </summary>
        protected abstract int GetWaveformLength();

        protected abstract StateMeasurements GetStateMeasurements();
        protected abstract MinMaxMeasurements GetMinMaxMeasurements();
        protected abstract RisingTransMeasurements GetRisingTransMeasurements();
        protected abstract IRisingPulseMeasurements GetRisingPulseMeasurements();
        protected abstract IFallingTransMeasurements GetFallingTransMeasurements();
        protected abstract IFallingPulseMeasurements GetFallingPulseMeasurements();
        protected abstract IMeanMeasurement GetMeanMeasurement();
        protected abstract IMedianMeasurement GetMedianMeasurement();
        protected abstract RmsMeasurement GetRmsMeasurement();
        protected abstract ICycleMeasurements GetCycleMeasurements();
        protected abstract ISingleToneMeasurements GetSingleToneMeasurements();

        public int WaveformLength => GetWaveformLength();

        /// <summary>
        /// Throws KeyNotFoundException for a type with no entry in the map. Otherwise the first
        /// call computes or reuses the group, and later calls return the cached double.
        /// </summary>
        public double GetMeasurementType(ScopeMeasurementType measurementType) => _measurements[measurementType].Value;

        /// <summary>
        /// Validates and copies the array before creating the factory, so later edits to the
        /// caller's array do not reach the computation. A null array throws NullReferenceException
        /// from the length check. Calling this after DeltaTime has been read leaves the cached
        /// value unchanged. The setup, hold and cross-point setters below follow the same pattern.
        /// </summary>
        public virtual void SetDeltaTimeMeasurementSecondChannelData(double[] secondChannelWaveformData)
        {
            ThrowIfWaveformLengthMismatch(secondChannelWaveformData);
            var localWaveformCopy = CopyWaveformData(secondChannelWaveformData);
            // The lambda captures the private copy, so the factory sees the samples as they were
            // when this call ran, whenever it is first evaluated.
            _deltaTimeMeasurement = new Lazy<DeltaTimeMeasurement>(() => GetTwoChannelDeltaTimeMeasurement(localWaveformCopy));
        }

        public virtual void SetSetupTimeMeasurementSecondChannelData(double[] secondChannelWaveformData)
        {
            ThrowIfWaveformLengthMismatch(secondChannelWaveformData);
            var localWaveformCopy = CopyWaveformData(secondChannelWaveformData);
            _setupTimeMeasurement = new Lazy<SetupTimeMeasurement>(() => GetTwoChannelSetupTimeMeasurement(localWaveformCopy));
        }

        public virtual void SetHoldTimeMeasurementSecondChannelData(double[] secondChannelWaveformData)
        {
            ThrowIfWaveformLengthMismatch(secondChannelWaveformData);
            var localWaveformCopy = CopyWaveformData(secondChannelWaveformData);
            _holdTimeMeasurement = new Lazy<HoldTimeMeasurement>(() => GetTwoChannelHoldTimeMeasurements(localWaveformCopy));
        }

        public virtual void SetCrossPointMeasurementSecondChannelData(double[] secondChannelWaveformData)
        {
            ThrowIfWaveformLengthMismatch(secondChannelWaveformData);
            var localWaveformCopy = CopyWaveformData(secondChannelWaveformData);
            // CrossPointVoltage is the only map entry reading this group, and it reads
            // CrossPointVoltageVoltage.
            _crossPointMeasurements = new Lazy<CrossPointMeasurements>(() => GetTwoChannelCrossPointMeasurements(localWaveformCopy));
        }

        /// <summary>
        /// Returns an independent array of the same length; since double is a value type,
        /// Array.Copy copies the samples themselves.
        /// </summary>
        private static double[] CopyWaveformData(double[] secondChannelWaveformData)
        {
            var localWaveformCopy = new double[secondChannelWaveformData.Length];
            Array.Copy(secondChannelWaveformData, localWaveformCopy, localWaveformCopy.Length);
            return localWaveformCopy;
        }

        /// <summary>
        /// Example: a 1000-sample first channel with a 999-sample second throws ArgumentException
        /// for secondChannelWaveformData, with a message naming both lengths; equal lengths pass.
        /// The check runs before any copy, so a failing call leaves the current factory in place.
        /// </summary>
        private void ThrowIfWaveformLengthMismatch(double[] secondChannelWaveformData)
        {
            if (WaveformLength != secondChannelWaveformData.Length)
            {
                throw new ArgumentException(
                    $"Waveform data length mismatch, first channel is {WaveformLength}, second channel is {secondChannelWaveformData.Length}",
                    nameof(secondChannelWaveformData));
            }
        }

        /// <summary>
        /// Subclass factories for the two-channel groups; each receives the copy made by its
        /// setter, whose length matched WaveformLength when it was set.
        /// </summary>
        protected abstract TwoChannelDeltaTimeMeasurement GetTwoChannelDeltaTimeMeasurement(double[] otherChannelWaveformData);

        protected abstract TwoChannelCrossPointMeasurements GetTwoChannelCrossPointMeasurements(double[] otherChannelWaveformData);

        protected abstract TwoChannelSetupTimeMeasurement GetTwoChannelSetupTimeMeasurement(double[] otherChannelWaveformData);

        protected abstract TwoChannelHoldTimeMeasurement GetTwoChannelHoldTimeMeasurements(double[] otherChannelWaveformData);
    }
}
