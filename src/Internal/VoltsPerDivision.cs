namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>Represents the instrument's allowed volts per division values.</summary>
    /// <remarks>
    /// For more information, see the documentation in the <c>SimpleScope</c> sample or the <em>LabVIEW FPGA
    /// Graph Control API Help</em>.
    /// </remarks>
    internal enum VoltsPerDivision
    {
        /// <summary>Some value in volts per division.</summary>
        /// <remarks>
        /// The name of this enum member encodes the option it represents (for example, <c>Plus200MV</c> represents +200 MV/div).
        /// </remarks>
        Plus200MV,

        /// <summary>
        /// Order sets the numeric values, so reordering members changes how stored values are read.
        /// Lowercase mv and uv members name the millivolt and microvolt steps, while MV names a
        /// different magnitude.
        /// </summary>
        Plus100MV,
        Plus50MV,
        Plus20MV,
        Plus10MV,
        Plus5MV,
        Plus2MV,
        Plus1MV,
        Plus500kV,
        Plus200kV,
        Plus100kV,
        Plus50kV,
        Plus20kV,
        Plus10kV,
        Plus5kV,
        Plus2kV,
        Plus1kV,
        Plus500V,
        Plus200V,
        Plus100V,
        Plus50V,
        Plus20V,
        Plus10V,
        Plus5V,
        Plus2V,
        Plus1V,
        Plus500mv,
        Plus200mv,
        Plus100mv,
        Plus50mv,
        Plus20mv,
        Plus10mv,
        Plus5mv,
        Plus2mv,
        Plus1mv,
        Plus500uv,
        Plus200uv,
        Plus100uv
    }
}
