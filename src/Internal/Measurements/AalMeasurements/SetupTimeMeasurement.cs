namespace NationalInstruments.InstrumentFramework.Scope.Internal.Measurements.AalMeasurements
{
    /// <summary>
    /// Definition for measurement SetupTime
    /// </summary>
    internal abstract class SetupTimeMeasurement
    {
        /// <summary>
        /// Subclasses set this; the single-channel one uses NaN.
        /// </summary>
        public double SetupTime { get; protected set; }
    }
}
