using System.Collections.Generic;
using System.Linq;
using NationalInstruments.InstrumentFramework.AALCSharpWrapper;
using NationalInstruments.InstrumentFramework.Scope.Measurement;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// C# wrapper around the AAL functions required to get SFP into
    /// TestStand.  We only need methods we use for the Scope, so that's
    /// why this wrapper class only includes those methods we actually
    /// use.
    /// </summary>
    internal static class SfpAalMeasurements
    {
        /// <summary>
        /// The AAL takes polarity as an int; these are the values it expects, so callers pass these
        /// rather than a library enum.
        /// </summary>
        public const int AALFallingPolarity = 0;
        public const int AALRisingPolarity = 1;

        /// <summary>
        /// Passed unchanged to every AAL call that builds a histogram, so all measurements share
        /// one bin count.
        /// </summary>
        private const int HistogramSize = 256;  // Actual default size.
        
        // This is a value from SFP's AAL orchestration layer.  Other components (e.g. TS) will need to reapply this value
        // if they were to use the AAL functions directly.
        private const double MinimumPercentageForTransitionMeasurements = 1.0;

        /// <summary>
        /// Maps the reference level unit to the AAL integer code; a unit missing from this table
        /// cannot be sent to the AAL.
        /// </summary>
        private static readonly IDriverValueConverter<ReferenceLevelUnit, int> _referenceLevelUnitTypeConverter =
            DriverValueConverterFactory.Create(
                new Dictionary<ReferenceLevelUnit, int>
                {
                    { ReferenceLevelUnit.Percentage, 1 },
                    { ReferenceLevelUnit.Volts, 0 },
                });


        /// <summary>
        /// HighLow methods defined by the AAL.
        /// </summary>
        private static readonly IDriverValueConverter<HighLowMethod, int> _highLowMethodTypeConverter =
            DriverValueConverterFactory.Create(
                new Dictionary<HighLowMethod, int>
                {
                    { HighLowMethod.AutoSelect, 2 },
                    { HighLowMethod.Histogram, 0 },
                    { HighLowMethod.Peak, 1 },
                });

        /// <summary>
        /// Computes the transit measurements for the given waveform data and settings.
        /// </summary>
        /// <param name="waveformData">The waveform data.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="sampleInterval">The sample interval.</param>
        /// <param name="polarity">The polarity.</param>
        /// <param name="slope">The slope.</param>
        /// <param name="transDuration">Duration of the trans.</param>
        /// <param name="lowRefVal">The low reference value.</param>
        /// <param name="midRefVal">The mid reference value.</param>
        /// <param name="highRefVal">The high reference value.</param>
        /// <param name="preovershoot">The preovershoot.</param>
        /// <param name="preundershoot">The preundershoot.</param>
        /// <param name="overshoot">The overshoot.</param>
        /// <param name="undershoot">The undershoot.</param>
        public static void ComputeTransMeasurements(
            double[] waveformData,
            IMeasurementSettings settings,
            double startTime,
            double sampleInterval,
            int polarity,
            out double slope,
            out double transDuration,
            out double lowRefVal,
            out double midRefVal,
            out double highRefVal,
            out double preovershoot,
            out double preundershoot,
            out double overshoot,
            out double undershoot)
        {
            // Outputs start as NaN so that any value the AAL leaves unwritten reads as "no
            // measurement" and not as a stale number.
            slope = double.NaN;
            transDuration = double.NaN;
            lowRefVal = double.NaN;
            midRefVal = double.NaN;
            highRefVal = double.NaN;
            preundershoot = double.NaN;
            preovershoot = double.NaN;
            overshoot = double.NaN;
            undershoot = double.NaN;

            double firstEdgeCrossTime = double.NaN;
            double secondEdgeCrossTime = double.NaN;
            double firstCrossMidRef = double.NaN;
            double secondCrossMidRef = double.NaN;
            double preshootCrossTime = double.NaN;
            double postshootCrossTime = double.NaN;
            double preshootCrossVal = double.NaN;
            double postshootCrossVal = double.NaN;
            double preshootMinVal = double.NaN;
            double postshootMinVal = double.NaN;
            double postshootMaxVal = double.NaN;
            double preshootMaxVal = double.NaN;

            // The error code is kept only to coerce the shoot values below; the timing and
            // reference outputs are returned as the AAL wrote them.
            var error = SfpAalDll.TransitionMeasurement(
                    waveformData,
                    startTime,
                    sampleInterval,
                    waveformData.Length,
                    polarity,
                    MinimumPercentageForTransitionMeasurements,
                    settings.ActiveLowReferenceLevelValue,
                    settings.ActiveMidReferenceLevelValue,
                    settings.ActiveHighReferenceLevelValue,
                    _referenceLevelUnitTypeConverter.ConvertValueToDriver(settings.ReferenceLevelUnit),
                    _highLowMethodTypeConverter.ConvertValueToDriver(settings.HighLowMethod),
                    HistogramSize,
                    ref firstEdgeCrossTime,
                    ref secondEdgeCrossTime,
                    ref slope,
                    ref transDuration,
                    ref firstCrossMidRef,
                    ref secondCrossMidRef,
                    ref lowRefVal,
                    ref midRefVal,
                    ref highRefVal,
                    ref preundershoot,
                    ref preovershoot,
                    ref undershoot,
                    ref overshoot,
                    ref preshootCrossTime,
                    ref postshootCrossTime,
                    ref preshootCrossVal,
                    ref postshootCrossVal,
                    ref preshootMinVal,
                    ref postshootMinVal,
                    ref postshootMaxVal,
                    ref preshootMaxVal);

            // Shoot values depend on the histogram; a value under 1.0 or warning 20021 is reported
            // as NaN, not as a small number.
            preundershoot = CoerceHistogramMeasurement(preundershoot, error);
            preovershoot = CoerceHistogramMeasurement(preovershoot, error);
            undershoot = CoerceHistogramMeasurement(undershoot, error);
            overshoot = CoerceHistogramMeasurement(overshoot, error);
        }

        /// <summary>
        /// Computes the configured pulses on a waveform.
        /// </summary>
        /// <param name="waveformData">The waveform data.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="sampleInterval">The sample interval.</param>
        /// <param name="polarity">The polarity.</param>
        /// <param name="period">The period.</param>
        /// <param name="frequency">The frequency.</param>
        /// <param name="pulseWidth">Width of the pulse.</param>
        /// <param name="dutyCycle">The duty cycle.</param>
        public static void ComputePulseMeasurements(
            double[] waveformData,
            IMeasurementSettings settings,
            double startTime,
            double sampleInterval,
            int polarity,
            out double period,
            out double frequency,
            out double pulseWidth,
            out double dutyCycle)
        {
            period = double.NaN;
            frequency = double.NaN;
            dutyCycle = double.NaN;
            pulseWidth = double.NaN;

            double firstEdgeCrossTime = double.NaN;
            double secondEdgeCrossTime = double.NaN;
            double midCrossRef = double.NaN;
            double lowRef = double.NaN;
            double highRef = double.NaN;
            double minValue = double.NaN;
            double maxValue = double.NaN;
            double topValue = double.NaN;

            // The return code is ignored here, so a failed call leaves whatever the AAL wrote, or
            // the NaN defaults.
            SfpAalDll.PulseMeasurement(
                    waveformData,
                    startTime,
                    sampleInterval,
                    waveformData.Length,
                    polarity,
                    MinimumPercentageForTransitionMeasurements,
                    settings.ActiveLowReferenceLevelValue,
                    settings.ActiveMidReferenceLevelValue,
                    settings.ActiveHighReferenceLevelValue,
                    _referenceLevelUnitTypeConverter.ConvertValueToDriver(settings.ReferenceLevelUnit),
                    _highLowMethodTypeConverter.ConvertValueToDriver(settings.HighLowMethod),
                    HistogramSize,
                    ref firstEdgeCrossTime,
                    ref secondEdgeCrossTime,
                    ref midCrossRef,
                    ref period,
                    ref frequency,
                    ref pulseWidth,
                    ref lowRef,
                    ref dutyCycle,
                    ref highRef,
                    ref minValue,
                    ref maxValue,
                    ref topValue);

            // The AAL returns duty cycle as a fraction; it is scaled to percent, for example 0.25
            // becomes 25. NaN is kept as it is.
            if (!double.IsNaN(dutyCycle))
            {
                dutyCycle *= 100;
            }
        }

        /// <summary>
        /// Gets the cycle measurements on the given waveform.  The cycle mean and cycle RMS measurements.
        /// </summary>
        /// <param name="waveformData">The waveform data.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="sampleInterval">The sample interval.</param>
        /// <param name="cycleMean">The cycle mean.</param>
        /// <param name="cycleRms">The cycle RMS.</param>
        public static void ComputeCycleMeasurements(
            double[] waveformData,
            IMeasurementSettings settings,
            double startTime,
            double sampleInterval,
            out double cycleMean,
            out double cycleRms)
        {
            cycleMean = double.NaN;
            cycleRms = double.NaN;

            double midCrossRef = double.NaN;
            double lo = double.NaN;
            double hi = double.NaN;
            double max = double.NaN;
            double min = double.NaN;

            // The reference levels are passed high, mid, low here, the reverse of the low, mid,
            // high order used by the other AAL calls; keep this order when changing the call.
            SfpAalDll.CycleRMSAverage(
                waveformData,
                startTime,
                sampleInterval,
                waveformData.Length,
                MinimumPercentageForTransitionMeasurements,
                settings.ActiveHighReferenceLevelValue,
                settings.ActiveMidReferenceLevelValue,
                settings.ActiveLowReferenceLevelValue,
                _referenceLevelUnitTypeConverter.ConvertValueToDriver(settings.ReferenceLevelUnit),
                _highLowMethodTypeConverter.ConvertValueToDriver(settings.HighLowMethod),
                HistogramSize,
                ref cycleMean,
                ref cycleRms,
                ref midCrossRef,
                ref lo,
                ref hi,
                ref max,
                ref min);
        }

        /// <summary>
        /// Gets the minimum maximum measurements on the given wavform.  max and min are the min and max
        /// values found on the sample rate domain.
        /// </summary>
        /// <param name="waveformData">The waveform data.</param>
        /// <param name="minimum">The minimum.</param>
        /// <param name="maximum">The maximum.</param>
        public static void ComputeMinMaxMeasurements(
            double[] waveformData,
            out double minimum,
            out double maximum)
        {
            maximum = double.NaN;
            minimum = double.NaN;

            double maxMinIndex = double.NaN;

            // The index output is required by the signature but not returned to callers.
            SfpAalDll.MaxMinMeas(waveformData, waveformData.Length, ref maximum, ref minimum, ref maxMinIndex);
        }


        /// <summary>
        /// Gets the state measurements.
        /// </summary>
        /// <param name="waveformData">The waveform data.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="high">The high.</param>
        /// <param name="low">The low.</param>
        /// <param name="amplitude">The amplitude.</param>
        /// <param name="peakToPeak">The peak to peak.</param>
        public static void ComputeStateMeasurements(
            double[] waveformData,
            IMeasurementSettings settings,
            double maximum,
            out double high,
            out double low,
            out double amplitude,
            out double peakToPeak)
        {
            high = double.NaN;
            low = double.NaN;
            amplitude = double.NaN;
            peakToPeak = double.NaN;

            var errorCode = SfpAalDll.StateLevels(
                    waveformData,
                    waveformData.Length,
                    _highLowMethodTypeConverter.ConvertValueToDriver(settings.HighLowMethod),
                    HistogramSize,
                    ref high,
                    ref low,
                    ref amplitude,
                    ref peakToPeak);

            // The coercion must run after StateLevels, because it overwrites all four outputs when
            // the error code matches.
            CoerceStateLevels(ref high, ref low, ref amplitude, ref peakToPeak, maximum, errorCode);
        }

        /// <summary>
        /// Calculates the mean value of waveform
        /// </summary>
        /// <param name="waveformData">The waveform data.</param>
        /// <param name="mean">The mean.</param>
        public static void ComputeMean(double[] waveformData, out double mean)
        {
            mean = double.NaN;

            SfpAalDll.Mean(waveformData, waveformData.Length, ref mean);
        }

        /// <summary>
        /// Calculates the median value of a waveform.
        /// </summary>
        /// <param name="waveformData">The waveform data.</param>
        /// <param name="median">The median.</param>
        public static void ComputeMedian(double[] waveformData, out double median)
        {
            median = double.NaN;

            SfpAalDll.Median(waveformData, waveformData.Length, ref median);
        }

        /// <summary>
        /// Calculates the root mean squared value of waveform in SFP
        /// </summary>
        /// <param name="waveformData">The waveform data.</param>
        /// <param name="rms">The root mean squared value.</param>
        public static void ComputeRMS(double[] waveformData, out double rms)
        {
            rms = double.NaN;

            SfpAalDll.RMS(waveformData, waveformData.Length, ref rms);
        }

        /// <summary>
        /// Gets an edge time measurement.
        /// </summary>
        /// <param name="waveformData">The waveform data.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="sampleInterval">The sample interval.</param>
        /// <param name="edgeNum1">The first Edge Number.</param>
        /// <param name="edgeNum2">The second Edge number.</param>
        /// <param name="lowRefVal">The low reference value.</param>
        /// <param name="midRefVal">The mid reference value.</param>
        /// <param name="highRefVal">The high reference value.</param>
        /// <param name="edgeCrossTime1">The edge cross time one.</param>
        /// <param name="edgeCrossTime2">The edge cross time two.</param>
        public static void ComputeEdgeTimeMeasurements(
            double[] waveformData,
            IMeasurementSettings settings,
            double startTime,
            double sampleInterval,
            int edgeNum1,
            int edgeNum2,
            out double lowRefVal,
            out double midRefVal,
            out double highRefVal,
            out double edgeCrossTime1,
            out double edgeCrossTime2)
        {
            // The reference values start at 0, not NaN, so callers get 0 for them when the AAL
            // throws.
            lowRefVal = 0;
            midRefVal = 0;
            highRefVal = 0;
            edgeCrossTime1 = double.NaN;
            edgeCrossTime2 = double.NaN;

            // The AAL takes this 1 as its edge direction.
            const int edgeDirection = 1; // ALL EDGES
            // The shoot and cross-time outputs are required by the AAL signature and are
            // discarded.
            double preundershoot = 0;
            double preovershoot = 0;
            double undershoot = 0;
            double overshoot = 0;
            double preshootCrossTime = 0;
            double postshootCrossTime = 0;

            // A throwing AAL call is turned into NaN edge times, so the method never throws from
            // the native call.
            try
            {
                SfpAalDll.EdgeTimeMeasurement(
                    waveformData,
                    startTime,
                    sampleInterval,
                    waveformData.Length,
                    settings.ActiveLowReferenceLevelValue,
                    settings.ActiveMidReferenceLevelValue,
                    settings.ActiveHighReferenceLevelValue,
                    _referenceLevelUnitTypeConverter.ConvertValueToDriver(settings.ReferenceLevelUnit),
                    HistogramSize,
                    _highLowMethodTypeConverter.ConvertValueToDriver(settings.HighLowMethod),
                    edgeNum1,
                    edgeNum2,
                    edgeDirection,
                    ref lowRefVal,
                    ref midRefVal,
                    ref highRefVal,
                    ref preundershoot,
                    ref undershoot,
                    ref overshoot,
                    ref preovershoot,
                    ref preshootCrossTime,
                    ref postshootCrossTime,
                    ref edgeCrossTime1,
                    ref edgeCrossTime2);
            }
            catch
            {
                edgeCrossTime1 = double.NaN;
                edgeCrossTime2 = double.NaN;
            }
        }

        /// <summary>
        /// Gets the setup time measurements.
        /// </summary>
        /// <param name="waveformData1">The waveform data1.</param>
        /// <param name="waveformData2">The waveform data2.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="sampleInterval">The sample interval.</param>
        /// <param name="midRefVal1">The mid reference value for the first waveform.</param>
        /// <param name="midRefVal2">The mid reference value for the second waveform.</param>
        /// <param name="crossTime1">The cross time one.</param>
        /// <param name="crossTime2">The cross time two.</param>
        public static void ComputeSetupTimeMeasurements(
            double[] waveformData1,
            double[] waveformData2,
            IMeasurementSettings settings,
            double startTime,
            double sampleInterval,
            out double midRefVal1,
            out double midRefVal2,
            out double crossTime1,
            out double crossTime2)
        {
            // As in the edge time method, the mid reference outputs default to 0 while the cross
            // times default to NaN.
            midRefVal1 = 0;
            midRefVal2 = 0;
            crossTime1 = double.NaN;
            crossTime2 = double.NaN;

            // The query edge is half the sample count, for example 500 for 1000 samples; integer
            // division rounds odd lengths down.
            int queryEdgeNum = waveformData1.Length / 2;
            try
            {
                // The same low, mid and high levels are given to both waveforms. Both arrays are
                // assumed to hold waveformData1.Length samples.
                SfpAalDll.SetupTimeMeasurement(
                    waveformData1,
                    waveformData2,
                    waveformData1.Length,
                    startTime,
                    sampleInterval,
                    settings.ActiveLowReferenceLevelValue,
                    settings.ActiveMidReferenceLevelValue,
                    settings.ActiveHighReferenceLevelValue,
                    settings.ActiveLowReferenceLevelValue,
                    settings.ActiveMidReferenceLevelValue,
                    settings.ActiveHighReferenceLevelValue,
                    _referenceLevelUnitTypeConverter.ConvertValueToDriver(settings.ReferenceLevelUnit),
                    HistogramSize,
                    _highLowMethodTypeConverter.ConvertValueToDriver(settings.HighLowMethod),
                    queryEdgeNum,
                    ref midRefVal1,
                    ref midRefVal2,
                    ref crossTime1,
                    ref crossTime2);
            }
            catch
            {
                crossTime1 = double.NaN;
                crossTime2 = double.NaN;
            }
        }

        /// <summary>
        /// Gets the cross point measurement (relative to the first waveform) where the two waveforms cross each other.
        /// </summary>
        /// <param name="waveformData1">The waveform data1.</param>
        /// <param name="waveformData2">The waveform data2.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="sampleInterval">The sample interval.</param>
        /// <param name="crossTime">The cross time.</param>
        /// <param name="crossVoltage">The cross voltage.</param>
        /// <param name="found">if set to <c>true</c> [found].</param>
        public static void ComputeCrossPointMeasurement(
            double[] waveformData1,
            double[] waveformData2,
            double startTime,
            double sampleInterval,
            out double crossTime,
            out double crossVoltage,
            out int found)
        {
            crossTime = double.NaN;
            crossVoltage = double.NaN;
            found = 0;

            // The search stops at the first half of the record, for example startTime + 500 * dt
            // for 1000 samples; the integer division happens before the multiply.
            double stopTime = startTime + ((waveformData1.Length / 2) * sampleInterval); // stop the search in first half
            SfpAalDll.CrossPoint(
                waveformData1,
                waveformData2,
                startTime,
                waveformData1.Length,
                sampleInterval,
                stopTime,
                ref crossTime,
                ref crossVoltage,
                ref found);
        }

        /// <summary>
        /// Gets single tone measurements.
        /// </summary>
        /// <param name="waveformData">The waveform data.</param>
        /// <param name="sampleInterval">The sample interval.</param>
        /// <param name="frequency">The frequency.</param>
        /// <param name="amplitude">The amplitude.</param>
        /// <param name="phase">The phase.</param>
        public static void ComputeSingleToneMeasurement(
            double[] waveformData,
            double sampleInterval,
            out double frequency,
            out double amplitude,
            out double phase)
        {
            frequency = double.NaN;
            amplitude = double.NaN;
            phase = double.NaN;

            // These fixed search parameters are passed to the AAL through AALSearchType.
            double attenuation = 50.0; // signal strength
            int power = 3;  // Increment this value if results are not accurate.
            // A sampleInterval of zero makes the rate infinite, and an empty waveform makes the
            // frequency step infinite.
            double sampleRate = 1.0 / sampleInterval;
            double nyquistFreq = sampleRate / 2; // The largest frequency we can measure without aliasing
            double frequencyInterval = sampleRate / waveformData.Length;  // resolution, also goes by frequency step size.
            // For example, at 1 MS/s with 1000 samples: Nyquist is 500 kHz, the step is 1 kHz, and
            // eps is 503 kHz.
            double eps = nyquistFreq + power * frequencyInterval;
            var searchParameters = new SfpAalDll.AALSearchType(eps, attenuation);

            try
            {
                SfpAalDll.SingleToneInfo(
                    waveformData,
                    waveformData.Length,
                    sampleInterval,
                    ref searchParameters,
                    ref frequency,
                    ref amplitude,
                    ref phase);
            }
            catch
            {
                frequency = double.NaN;
                amplitude = double.NaN;
                phase = double.NaN;
            }
        }

        /// <summary>
        /// Returns NaN for a histogram based measurement when the AAL reported warning 20021
        /// or when the value is below one; otherwise returns the value.
        /// </summary>
        /// <param name="value">The measured value.</param>
        /// <param name="errorCode">The error code returned by the AAL.</param>
        /// <returns>The coerced value.</returns>
        private static double CoerceHistogramMeasurement(double value, int errorCode)
        {
            // Values under 1.0 are treated as not measured, so a real shoot below one unit is also
            // reported as NaN.
            if (errorCode == 20021 || value < 1.0)
            {
                return double.NaN;
            }

            return value;
        }

        /// <summary>
        /// When the AAL reports error -20309, sets high and low to the maximum and
        /// amplitude and peak to peak to zero.
        /// </summary>
        /// <param name="high">The high.</param>
        /// <param name="low">The low.</param>
        /// <param name="amplitude">The amplitude.</param>
        /// <param name="peakToPeak">The peak to peak.</param>
        /// <param name="max">The maximum of the waveform.</param>
        /// <param name="errorCode">The error code returned by the AAL.</param>
        private static void CoerceStateLevels(ref double high, ref double low, ref double amplitude, ref double peakToPeak, double max, int errorCode)
        {
            // On -20309 the state is reported as flat at the waveform maximum, with zero amplitude
            // and zero peak to peak.
            if (errorCode == -20309)
            {
                high = max;
                low = max;
                amplitude = 0;
                peakToPeak = 0;
            }
        }
    }
}
