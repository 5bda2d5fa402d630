namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    /// <summary>
    /// Definition for measurement HoldTime
    /// </summary>
    internal abstract class HoldTimeMeasurement
    {
        /// <summary>
        /// Subclasses set this; the single-channel one uses NaN.
        /// </summary>
        public double HoldTime { get; protected set; }
    }
}
