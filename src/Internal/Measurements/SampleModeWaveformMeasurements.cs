/*
 * Runs every measurement family directly on the raw sample array, with no envelope split. The
 * constructor checks the caller's array and keeps a reference to it, and passes the start time,
 * the unchanged sample interval and the settings to the base. Each Get override builds a new
 * AalMeasurements object from that same array on every call, and GetWaveformLength reports its
 * length.
 */
namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements
{
    internal sealed class SampleModeWaveformMeasurements : WaveformMeasurements
    {
        /// <summary>
        /// Holds the caller's array itself, not a copy, so changes the caller makes to it afterward
        /// are seen by measurements built later. Every Get method reads this one array.
        /// </summary>
        private readonly double[] _waveformData;

        // first in wfm because in middle waveform there is no tie between wfm and waveform feature
        private const int FirstEdgeInWfmValue = 1;

        /// <summary>
        /// Passed with FirstEdgeInWfmValue as the last two arguments of the delta-time measurement;
        /// neither constant is used anywhere else in this class.
        /// </summary>
        private const int SecondEdgeInWfmForTwoChMeasurementValue = 0;

        /// <summary>
        /// Unlike the peak-detect class, the sample interval goes to the base undoubled, because
        /// the array is measured as given.
        /// </summary>
        public SampleModeWaveformMeasurements(double[] waveformData, Scope.Measurement.IMeasurementSettings settings, double waveformStartTime, double sampleInterval)
            : base(waveformStartTime, sampleInterval, settings)
        {
            // Checked before storing, because every Get override and GetWaveformLength dereference
            // this array with no further checks.
            NationalInstruments.Verifier.VerifyArgumentIsNotNull(waveformData, nameof(waveformData));

            _waveformData = waveformData;
        }

        protected override AalMeasurements.ICycleMeasurements GetCycleMeasurements()
        {
            return new AalMeasurements.CycleMeasurements(_waveformData, Settings, WaveformStartTime, SampleInterval);
        }

        protected override AalMeasurements.IFallingPulseMeasurements GetFallingPulseMeasurements()
        {
            return new AalMeasurements.FallingPulseMeasurements(_waveformData, Settings, WaveformStartTime, SampleInterval);
        }

        protected override AalMeasurements.IFallingTransMeasurements GetFallingTransMeasurements()
        {
            return new AalMeasurements.FallingTransMeasurements(_waveformData, Settings, WaveformStartTime, SampleInterval);
        }

        protected override AalMeasurements.IMeanMeasurement GetMeanMeasurement()
        {
            return new AalMeasurements.MeanMeasurement(_waveformData);
        }

        protected override AalMeasurements.IMedianMeasurement GetMedianMeasurement()
        {
            return new AalMeasurements.MedianMeasurement(_waveformData);
        }

        protected override AalMeasurements.MinMaxMeasurements GetMinMaxMeasurements()
        {
            // Gets the same raw array as the mean and RMS inputs, where the peak-detect class
            // passes an interleaved min/max array instead.
            return new AalMeasurements.MinMaxMeasurements(_waveformData);
        }

        protected override AalMeasurements.IRisingPulseMeasurements GetRisingPulseMeasurements()
        {
            return new AalMeasurements.RisingPulseMeasurements(_waveformData, Settings, WaveformStartTime, SampleInterval);
        }

        protected override AalMeasurements.RisingTransMeasurements GetRisingTransMeasurements()
        {
            return new AalMeasurements.RisingTransMeasurements(_waveformData, Settings, WaveformStartTime, SampleInterval);
        }

        protected override AalMeasurements.RmsMeasurement GetRmsMeasurement()
        {
            return new AalMeasurements.RmsMeasurement(_waveformData);
        }

        protected override AalMeasurements.ISingleToneMeasurements GetSingleToneMeasurements()
        {
            return new AalMeasurements.SingleToneMeasurements(_waveformData, SampleInterval);
        }

        protected override AalMeasurements.StateMeasurements GetStateMeasurements()
        {
            // Reads this object's indexer for Maximum while building the state measurement, so
            // state results depend on that maximum value being obtainable.
            return new AalMeasurements.StateMeasurements(_waveformData, Settings, this[Scope.Measurement.ScopeMeasurementType.Maximum]);
        }

        protected override AalMeasurements.TwoChannelCrossPointMeasurements GetTwoChannelCrossPointMeasurements(double[] otherChannelWaveformData)
        {
            // This channel's array goes first and the other channel's array follows, as received.
            return new AalMeasurements.TwoChannelCrossPointMeasurements(_waveformData, otherChannelWaveformData, WaveformStartTime, SampleInterval);
        }

        protected override AalMeasurements.TwoChannelDeltaTimeMeasurement GetTwoChannelDeltaTimeMeasurement(double[] otherChannelWaveformData)
        {
            // The two edge constants end the argument list; the hold-time and setup-time
            // measurements below take no such values.
            return new AalMeasurements.TwoChannelDeltaTimeMeasurement(_waveformData,
                                                                      otherChannelWaveformData,
                                                                      Settings,
                                                                      WaveformStartTime,
                                                                      SampleInterval,
                                                                      FirstEdgeInWfmValue,
                                                                      SecondEdgeInWfmForTwoChMeasurementValue);
        }

        protected override AalMeasurements.TwoChannelHoldTimeMeasurement GetTwoChannelHoldTimeMeasurements(double[] otherChannelWaveformData)
        {
            return new AalMeasurements.TwoChannelHoldTimeMeasurement(_waveformData,
                                                                     otherChannelWaveformData,
                                                                     Settings,
                                                                     WaveformStartTime,
                                                                     SampleInterval);
        }

        protected override AalMeasurements.TwoChannelSetupTimeMeasurement GetTwoChannelSetupTimeMeasurement(double[] otherChannelWaveformData)
        {
            return new AalMeasurements.TwoChannelSetupTimeMeasurement(_waveformData,
                                                                     otherChannelWaveformData,
                                                                     Settings,
                                                                     WaveformStartTime,
                                                                     SampleInterval);
        }

        protected override int GetWaveformLength()
        {
            // The raw sample count, equal to the length of the array given to the constructor.
            return _waveformData.Length;
        }
    }
}
