namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary> Specifies how a time-domain channel's samples are drawn. </summary>
    internal enum DisplayMode
    {
        /// <summary>Samples joined by lines.</summary>
        ConnectedLines,

        /// <summary>Each sample drawn as a separate point, used when samples are sparse on screen.</summary>
        Points,
    }
}
