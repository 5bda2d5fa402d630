using System;

namespace NationalInstruments.InstrumentFramework.Scope
{
    /// <summary>Represents the vertical range: the vertical span that the device scales across.</summary>
    public interface IVerticalRange : IEquatable<IVerticalRange>
    {
        /// <summary>
        /// Gets the maximum value of the vertical range.
        /// </summary>
        double MaximumValue { get; }

        /// <summary>
        /// Gets the minimum value of the vertical range.
        /// </summary>
        double MinimumValue { get; }

        /// <summary>
        /// <para>Gets the maximum value that the vertical range can adjust an offset. </para>
        /// </summary>
        double MaximumVerticalOffset { get; }

        /// <summary>
        /// Adjusts the range for the passed probe attenuation value.
        /// </summary>
        /// <param name="probeAttenuation">Attenuation factor of the probe (used to divide the vertical range)</param>
        /// <remarks>Consumers must call <see cref="IDriverOperations.ConfigureVertical"/> or <see cref="IDriverOperations.QueryVertical"/> after updating channel ranges.</remarks>
        IVerticalRange AdjustedForAttenuation(double probeAttenuation);
    }

}
