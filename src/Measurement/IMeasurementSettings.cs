namespace NationalInstruments.InstrumentFramework.Scope.Measurement
{
    /// <summary>
    /// Represents the measurements settings shared at the driver level.
    /// </summary>
    public interface IMeasurementSettings
    {
        /// <summary>
        /// <para>Gets the method to use when locating the high measurement value</para>
        /// </summary>
        HighLowMethod HighLowMethod { get; }

        /// <summary>
        /// <para>Gets the low reference level.</para>
        /// </summary>
        double ActiveLowReferenceLevelValue { get; }

        /// <summary>
        /// <para>Gets the mid reference level.</para>
        /// </summary>
        double ActiveMidReferenceLevelValue { get; }

        /// <summary>
        /// <para>Gets the high reference level.</para>
        /// </summary>
        double ActiveHighReferenceLevelValue { get; }

        /// <summary>
        /// <para>Gets the Reference Level Unit.</para>
        /// </summary>
        ReferenceLevelUnit ReferenceLevelUnit { get; }
    }
}
