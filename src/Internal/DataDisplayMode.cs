namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Data display mode on the scope.
    /// </summary>
    internal enum DataDisplayMode
    {
        /// <summary>
        /// Live data display mode.
        /// </summary>
        Live,

        /// <summary>
        /// On-demand data display mode.
        /// </summary>
        OnDemand,
    }
}
