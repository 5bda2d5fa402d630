namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>Specifies the mode of interpolation being used by the driver.</summary>
    internal enum InterpolationMode
    {
        /// <summary>The driver will not perform any sine wave or linear interpolation.</summary>
        None,

        /// <summary>The hardware driver determines whether or not to perform interpolation.</summary>
        Auto,

        /// <summary>The hardware driver performs either a sine wave or linear interpolation of the data.</summary>
        On,
    }
}
