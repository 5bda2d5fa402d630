namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>Represents the instrument's allowed time per division values.</summary>
    /// <remarks>
    /// For more information, see the documentation in the <c>SimpleScope</c> sample or the <em>LabVIEW FPGA
    /// Graph Control API Help</em>.
    /// </remarks>
    internal enum TimePerDivision
    {
        /// <summary>Some value specified in seconds per division.</summary>
        /// <remarks>
        /// The name of this enum member encodes the option it represents (for example, <c>Plus10s</c> represents +10 seconds per division).
        /// </remarks>
        Plus10s,

        /// <summary>
        /// Values run from the largest time per division down to the smallest in a 5, 2, 1 pattern.
        /// The numeric values are declaration positions, so inserting or reordering members shifts
        /// every later value.
        /// </summary>
        Plus5s,
        Plus2s,
        Plus1s,
        Plus500ms,
        Plus200ms,
        Plus100ms,
        Plus50ms,
        Plus20ms,
        Plus10ms,
        Plus5ms,
        Plus2ms,
        Plus1ms,
        Plus500us,
        Plus200us,
        Plus100us,
        Plus50us,
        Plus20us,
        Plus10us,
        Plus5us,
        Plus2us,
        Plus1us,
        Plus500ns,
        Plus200ns,
        Plus100ns,
        Plus50ns,
        Plus20ns,
        Plus10ns,
        Plus5ns,
        Plus2ns,
        Plus1ns,
        Plus500ps,
        Plus200ps,
        Plus100ps,
        Plus50ps,
        Plus20ps,
        Plus10ps,
        Plus5ps,
        Plus2ps,
        Plus1ps
    }
}
