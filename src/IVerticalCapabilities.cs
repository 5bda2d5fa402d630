using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework.Scope
{
    /// <summary>
    /// <para>An IVerticalCapabilities interface. </para>
    /// <para>Methods and properties in this interface define valid ranges of vertical settings for a particular module.</para>
    /// </summary>
    public interface IVerticalCapabilities
    {
        /// <summary>
        /// <para>Gets the default impedance to which the driver should change</para>
        /// <para>the impedance if the current value is not valid.</para>
        /// </summary>
        InputImpedance DefaultInputImpedance { get; }

        /// <summary>
        /// <para>Gets the valid input impedances for the channel.</para>
        /// </summary>
        System.Collections.Generic.IList<InputImpedance> InputImpedances { get; }

        /// <summary>
        /// <para>Gets the highest possible bandwidth setting</para>
        /// </summary>
        double MaximumPossibleBandwidth { get; }

        /// <summary>
        ///	<para>Gets the default bandwidth to which the driver should change</para>
        /// <para>bandwidth if the current value is not valid.</para>
        /// </summary>
        double DefaultBandwidth { get; }

        /// <summary>
        /// <para>Gets the valid filter bandwidths for the channel.</para>
        /// </summary>
        System.Collections.Generic.IList<double> Bandwidths { get; }

        /// <summary>
        /// <para>Gets the valid ranges for the channel.</para>
        /// </summary>
        System.Collections.Generic.IList<IVerticalRange> Ranges { get; }

        /// <summary>Gets the input coupling of the channel.</summary>
        System.Collections.Generic.IList<ChannelCoupling> VerticalCouplings { get; }

        /// <summary>
        /// Gets the minimum volts per division.
        /// </summary>
        double MinimumVoltsPerDiv { get; }
    }
}
