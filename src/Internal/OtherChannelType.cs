namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>Denotes the other channel type used for calculating measurements.</summary>
    internal enum OtherChannelType
    {
        /// <summary>No other channel is used for calculation of measurements.</summary>
        None,

        /// <summary>Other channel is a default channel.</summary>
        Default,

        /// <summary>Other channel is a clock channel.</summary>
        Clock
    }
}
