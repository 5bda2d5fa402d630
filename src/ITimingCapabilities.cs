using System;
using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework.Scope
{
    /// <summary>
    /// <para>An ITimingCapabilities interface. </para>
    /// <para>Methods and properties in this interface define valid ranges of timing settings for a particular module.</para>
    /// </summary>
    public interface ITimingCapabilities
    {
        /// <summary>
        /// <para>Gets the minimum possible value of divisor to base sample rate.</para>
        /// </summary>
        uint MinimumTimebaseDivisor { get; }

        /// <summary>
        /// <para>Gets the maximum possible value of divisor to base sample rate.</para>
        /// </summary>
        uint MaximumTimebaseDivisor { get; }

        /// <summary>
        /// Gets the maximum real time sample rate in Hz the device will try to sample.
        /// </summary>
        ulong MaximumRealTimeSampleRate { get; }

        /// <summary>
        /// Gets the maximum real time sample in Hz the device will try to sample when RIS is enabled.
        /// </summary>
        ulong MaximumRisSampleRate { get; }

        /// <summary>
        /// Gets the TIS sample in Hz the device will try to sample a single channel enabled when TIS is available.
        /// </summary>
        ulong SingleChannelTISSampleRate { get; }

        /// <summary>
        /// Gets the TIS sample in Hz the device will try to sample various channel combinations enabled when TIS is available.
        /// </summary>
        IReadOnlyDictionary<string[], ulong> TISSampleRatesForChannelsEnabled { get; }

        /// <summary>
        /// Gets a value indicating whether the device supports random interleaved sampling mode.
        /// </summary>
        bool SupportsRisSamplingMode { get; }

        /// <summary>
        /// Gets a value indicating whether the device supports TIS sample rate.
        /// </summary>
        bool SupportsTisSampleRate { get; }

        /// <summary>
        /// Gets a ReadOnly collection of all possible reference clock sources for the device.
        /// </summary>
        System.Collections.Generic.IList<String> ReferenceClockInputSources { get; }
    }
}
