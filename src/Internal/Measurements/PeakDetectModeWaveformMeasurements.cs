/*
 * Splits a peak-detect waveform into per-entry minimum, average and maximum arrays, plus one
 * interleaved min/max array, and gives each measurement family the array that suits it. The
 * constructor builds all four arrays once from a PeakDetectDataCollection and gives the base twice
 * the raw sample interval. Each Get override builds a new AalMeasurements object on every call,
 * using those readonly arrays and the Settings, WaveformStartTime and SampleInterval held by the
 * base.
 */
namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements
{
    internal sealed class PeakDetectModeWaveformMeasurements : WaveformMeasurements
    {
        /// <summary>
        /// Per-entry minima, read only by the falling-transition measurement, so falling edges are
        /// found on the low envelope.
        /// </summary>
        private readonly double[] _minData;
        /// <summary>
        /// Per-entry averages. This is the default input for the cycle, pulse, mean, median, RMS,
        /// single-tone and two-channel measurements, and its length is what GetWaveformLength
        /// returns.
        /// </summary>
        private readonly double[] _midData;
        /// <summary>
        /// Per-entry maxima, read only by the rising-transition measurement.
        /// </summary>
        private readonly double[] _maxData;
        /// <summary>
        /// The minimum and maximum of every entry side by side, twice the entry count long. It is
        /// used where both extremes must count, as for the min/max and state measurements.
        /// </summary>
        private readonly double[] _minAndMaxData;

        // first in wfm because in middle waveform there is no tie between waveform and waveform feature
        private const int FirstEdgeInWfmValue = 1;

        /// <summary>
        /// Paired with FirstEdgeInWfmValue as the last two arguments of the two-channel delta-time
        /// measurement, which is the only place either constant is used.
        /// </summary>
        private const int SecondEdgeInWfmForTwoChMeasurementValue = 0;

        /// <summary>
        /// The base gets twice the raw sample interval, while the sample-mode class passes it
        /// unchanged, so any time value derived from SampleInterval here carries that doubling.
        /// </summary>
        public PeakDetectModeWaveformMeasurements(double[] waveformData, Scope.Measurement.IMeasurementSettings settings, double waveformStartTime, double sampleInterval)
            : base(waveformStartTime, sampleInterval * 2, settings)
        {
            // The Length, Average, Minimum and Maximum of this collection set the sizes and
            // contents of all four arrays.
            var peakDetectCollection = new PeakDetectDataCollection(waveformData);
            var numberOfSamples = peakDetectCollection.Length;

            _minData = new double[numberOfSamples];
            _midData = new double[numberOfSamples];
            _maxData = new double[numberOfSamples];
            _minAndMaxData = new double[numberOfSamples * 2];

            // j advances with i, so it equals i on every pass.
            for (int i = 0, j = 0; i < numberOfSamples; ++i, ++j)
            {
                _midData[j] = peakDetectCollection[i].Average;
                _minData[j] = peakDetectCollection[i].Minimum;
                _maxData[j] = peakDetectCollection[i].Maximum;

                // Interleaving trace: with three entries the array has six slots, and entry 1 puts
                // its minimum at slot 2 and its maximum at slot 3. So every even slot holds a
                // minimum and the next odd slot holds the matching maximum.
                int index = 2 * j;
                _minAndMaxData[index] = peakDetectCollection[i].Minimum;
                _minAndMaxData[index + 1] = peakDetectCollection[i].Maximum;
            }
        }

        protected override AalMeasurements.ICycleMeasurements GetCycleMeasurements()
        {
            return new AalMeasurements.CycleMeasurements(_midData, Settings, WaveformStartTime, SampleInterval);
        }

        protected override AalMeasurements.IFallingPulseMeasurements GetFallingPulseMeasurements()
        {
            return new AalMeasurements.FallingPulseMeasurements(_midData, Settings, WaveformStartTime, SampleInterval);
        }

        protected override AalMeasurements.IFallingTransMeasurements GetFallingTransMeasurements()
        {
            return new AalMeasurements.FallingTransMeasurements(_minData, Settings, WaveformStartTime, SampleInterval);
        }

        protected override AalMeasurements.IMeanMeasurement GetMeanMeasurement()
        {
            return new AalMeasurements.MeanMeasurement(_midData);
        }

        protected override AalMeasurements.IMedianMeasurement GetMedianMeasurement()
        {
            return new AalMeasurements.MedianMeasurement(_midData);
        }

        protected override AalMeasurements.MinMaxMeasurements GetMinMaxMeasurements()
        {
            // Given the interleaved array, so the values it sees include every entry's minimum and
            // every entry's maximum.
            return new AalMeasurements.MinMaxMeasurements(_minAndMaxData);
        }

        protected override AalMeasurements.IRisingPulseMeasurements GetRisingPulseMeasurements()
        {
            return new AalMeasurements.RisingPulseMeasurements(_midData, Settings, WaveformStartTime, SampleInterval);
        }

        protected override AalMeasurements.RisingTransMeasurements GetRisingTransMeasurements()
        {
            return new AalMeasurements.RisingTransMeasurements(_maxData, Settings, WaveformStartTime, SampleInterval);
        }

        protected override AalMeasurements.RmsMeasurement GetRmsMeasurement()
        {
            return new AalMeasurements.RmsMeasurement(_midData);
        }

        protected override AalMeasurements.ISingleToneMeasurements GetSingleToneMeasurements()
        {
            return new AalMeasurements.SingleToneMeasurements(_midData, SampleInterval);
        }

        protected override AalMeasurements.StateMeasurements GetStateMeasurements()
        {
           // Also uses the interleaved data, plus the value this object's indexer gives for
           // Maximum, so building the state measurement depends on that maximum result being
           // obtainable.
           return new AalMeasurements.StateMeasurements(_minAndMaxData, Settings, this[Scope.Measurement.ScopeMeasurementType.Maximum]);
        }

        protected override AalMeasurements.TwoChannelCrossPointMeasurements GetTwoChannelCrossPointMeasurements(double[] otherChannelWaveformData)
        {
            // The other channel's data is passed as received, with no peak-detect split, while
            // this channel contributes its averages.
            return new AalMeasurements.TwoChannelCrossPointMeasurements(_midData, otherChannelWaveformData, WaveformStartTime, SampleInterval);
        }

        protected override AalMeasurements.TwoChannelDeltaTimeMeasurement GetTwoChannelDeltaTimeMeasurement(double[] otherChannelWaveformData)
        {
            return new AalMeasurements.TwoChannelDeltaTimeMeasurement(_midData,
                                                                      otherChannelWaveformData,
                                                                      Settings,
                                                                      WaveformStartTime,
                                                                      SampleInterval,
                                                                      FirstEdgeInWfmValue,
                                                                      SecondEdgeInWfmForTwoChMeasurementValue);
        }

        protected override AalMeasurements.TwoChannelHoldTimeMeasurement GetTwoChannelHoldTimeMeasurements(double[] otherChannelWaveformData)
        {
            return new AalMeasurements.TwoChannelHoldTimeMeasurement(_midData,
                                                                     otherChannelWaveformData,
                                                                     Settings,
                                                                     WaveformStartTime,
                                                                     SampleInterval);
        }

        protected override AalMeasurements.TwoChannelSetupTimeMeasurement GetTwoChannelSetupTimeMeasurement(double[] otherChannelWaveformData)
        {
            return new AalMeasurements.TwoChannelSetupTimeMeasurement(_midData,
                                                                     otherChannelWaveformData,
                                                                     Settings,
                                                                     WaveformStartTime,
                                                                     SampleInterval);
        }

        protected override int GetWaveformLength()
        {
            // Returns the number of collection entries, not waveformData.Length.
            return _midData.Length;
        }
    }
}
