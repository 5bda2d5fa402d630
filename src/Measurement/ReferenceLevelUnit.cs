namespace NationalInstruments.InstrumentFramework.Scope.Measurement
{
    /// <summary>
    /// <para>Specifies the unit of reference levels.</para>
    /// </summary>
    /// <remarks>
    /// <para>For additional information, refer to Specifying Measurement Reference Levels.</para>
    /// </remarks>
    public enum ReferenceLevelUnit
    {
        /// <summary>
        /// Specifies the unit of reference level as a percentage
        /// </summary>
        Percentage = 0,

        /// <summary>
        /// Specifies the unit of reference level is in volts.
        /// </summary>
        Volts = 1
    }
}
