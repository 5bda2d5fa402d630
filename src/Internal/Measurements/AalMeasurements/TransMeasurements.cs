/*
 * Runs one combined transition computation for a given edge polarity and keeps its nine results in
 * read-only protected properties. RisingTransMeasurements and FallingTransMeasurements pass their
 * polarity constants and republish chosen values under edge-specific public names.
 */
namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    internal abstract class TransMeasurements
    {
        protected TransMeasurements(double[] waveform, Scope.Measurement.IMeasurementSettings settings, double startTime, double sampleInterval, int polarity)
        {
            // All nine results come from this single call, so building the object does the full
            // computation even if only one value is later read.
            SfpAalMeasurements.ComputeTransMeasurements(
                waveform, 
                settings, 
                startTime, 
                sampleInterval, 
                polarity, 
                out double slope, 
                out double transDuration, 
                out double lowRefVal, 
                out double midRefVal, 
                out double highRefVal, 
                out double preOverShoot, 
                out double preUnderShoot, 
                out double overShoot, 
                out double underShoot);

            this.Slope = slope;
            this.TransDuration = transDuration;
            this.LowRefVal = lowRefVal;
            this.MidRefVal = midRefVal;
            this.HighRefVal = highRefVal;
            this.PreOverShoot = preOverShoot;
            this.PreUnderShoot = preUnderShoot;
            this.OverShoot = overShoot;
            this.UnderShoot = underShoot;
        }

        /// <summary>
        /// Protected so each subclass picks what to expose: the rising one exposes the overshoot
        /// pair and references, the falling one the undershoot pair.
        /// </summary>
        protected double Slope { get; }

        protected double TransDuration { get; }

        protected double LowRefVal { get; }

        protected double MidRefVal { get; }

        protected double HighRefVal { get; }

        protected double PreOverShoot { get; }

        protected double PreUnderShoot { get; }

        protected double OverShoot { get; }

        protected double UnderShoot { get; }
    }
}
