/*
 * Supplies the measurements available for one stored sample array by overriding the base class's
 * factory methods. Min/max, rising-transition, RMS and state measurements are built over the
 * array. The remaining single-channel factories return placeholder objects whose values read NaN.
 * Two-channel work is refused in two ways: the public setters throw InvalidOperationException,
 * while the protected two-channel factories log an error and return null. State measurements take
 * the Maximum value through the base indexer, so building them also evaluates that measurement.
 */
using NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements;
using NationalInstruments.InstrumentFramework.Scope.Measurement;
using NationalInstruments.Core;

namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements
{
    internal sealed class FFTWaveformMeasurements : WaveformMeasurements
    {
        /// <summary>
        /// Shared by all eight two-channel entry points, both the throwing setters and the logging
        /// factories.
        /// </summary>
        private const string TwoChannelErrorMessage = "Two channel measurements are not supported for FFT waveforms";
        #region Private Members
        /// <summary>
        /// Stored as given, without a copy; every supported measurement object is built over this
        /// same array.
        /// </summary>
        private readonly double[] _waveformData;

        #endregion

        #region Public Interface

        public FFTWaveformMeasurements(double[] waveformData, double waveformStartTime, double sampleInterval, IMeasurementSettings settings)
            : base(waveformStartTime, sampleInterval, settings)
        {
            // There is no null check here; GetWaveformLength reads Length, so a null array fails
            // only when that is first called.
            _waveformData = waveformData;
        }
        #endregion
        /// <summary>
        /// Throws at once, so nothing is stored and no second-channel state exists on this class.
        /// </summary>
        public override void SetCrossPointMeasurementSecondChannelData(double[] secondChannelWaveformData)
        {
            throw new System.InvalidOperationException(TwoChannelErrorMessage);
        }

        public override void SetDeltaTimeMeasurementSecondChannelData(double[] secondChannelWaveformData)
        {
            throw new System.InvalidOperationException(TwoChannelErrorMessage);
        }

        public override void SetHoldTimeMeasurementSecondChannelData(double[] secondChannelWaveformData)
        {
            throw new System.InvalidOperationException(TwoChannelErrorMessage);
        }

        public override void SetSetupTimeMeasurementSecondChannelData(double[] secondChannelWaveformData)
        {
            throw new System.InvalidOperationException(TwoChannelErrorMessage);
        }

        #region WaveformMeasurements Overrides

        /// <summary>
        /// Each call returns a new placeholder, and both of its properties read NaN.
        /// </summary>
        protected override ICycleMeasurements GetCycleMeasurements()
        {
            return new UnsupportedCycleMeasurements();
        }

        protected override IFallingPulseMeasurements GetFallingPulseMeasurements()
        {
            return new UnsupportedFallingPulseMeasurements();
        }

        protected override IFallingTransMeasurements GetFallingTransMeasurements()
        {
            return new UnsupportedFallingTransMeasurements();
        }

        protected override IMeanMeasurement GetMeanMeasurement()
        {
            return new UnsupportedMeanMeasurement();
        }

        protected override IMedianMeasurement GetMedianMeasurement()
        {
            return new UnsupportedMedianMeasurement();
        }

        protected override MinMaxMeasurements GetMinMaxMeasurements()
        {
            return new MinMaxMeasurements(_waveformData);
        }

        protected override IRisingPulseMeasurements GetRisingPulseMeasurements()
        {
            return new UnsupportedRisingPulseMeasurements();
        }

        protected override RisingTransMeasurements GetRisingTransMeasurements()
        {
            // Rising transitions also need the settings, start time and sample interval kept by
            // the base class, not only the samples.
            return new RisingTransMeasurements(_waveformData, Settings, WaveformStartTime, SampleInterval);
        }

        protected override RmsMeasurement GetRmsMeasurement()
        {
            return new RmsMeasurement(_waveformData);
        }

        protected override ISingleToneMeasurements GetSingleToneMeasurements()
        {
            return new UnsupportedSingleToneMeasurements();
        }

        protected override StateMeasurements GetStateMeasurements()
        {
            // The Maximum value comes from the base indexer, so creating state measurements causes
            // that measurement to be looked up first.
            return new StateMeasurements(_waveformData, Settings, this[ScopeMeasurementType.Maximum]);
        }

        protected override int GetWaveformLength()
        {
            return _waveformData.Length;
        }

        /// <summary>
        /// Unlike the public setters, these factories do not throw; they log with code 0 and return
        /// null, so callers must handle a null result.
        /// </summary>
        protected override TwoChannelCrossPointMeasurements GetTwoChannelCrossPointMeasurements(double[] otherChannelWaveformData)
        {
            Log.ReportError(0u, TwoChannelErrorMessage);
            return null;
        }

        protected override TwoChannelDeltaTimeMeasurement GetTwoChannelDeltaTimeMeasurement(double[] otherChannelWaveformData)
        {
            Log.ReportError(0u, TwoChannelErrorMessage);
            return null;
        }

        protected override TwoChannelHoldTimeMeasurement GetTwoChannelHoldTimeMeasurements(double[] otherChannelWaveformData)
        {
            Log.ReportError(0u, TwoChannelErrorMessage);
            return null;
        }

        protected override TwoChannelSetupTimeMeasurement GetTwoChannelSetupTimeMeasurement(double[] otherChannelWaveformData)
        {
            Log.ReportError(0u, TwoChannelErrorMessage);
            return null;
        }
        #endregion
    }
}
