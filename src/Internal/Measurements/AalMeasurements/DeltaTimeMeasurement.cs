namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    /// <summary>
    /// Definition for measurement DeltaTime
    /// </summary>
    internal abstract class DeltaTimeMeasurement
    {
        /// <summary>
        /// Subclasses set this; the single-channel one uses NaN.
        /// </summary>
        public double DeltaTimeDiff { get; protected set; }
    }
}
