/*
 * Picks the highest sample rate usable for the current sampling mode and for the channels enabled
 * on each device.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.InstrumentFramework.Scope;

public static class TimingUtility
{
    public const int MaximumCachedSamplesForMonitorMode = 30 * 10_000;
    public static double GetMaximumSampleRate(ITimingCapabilities timingCapabilities, SamplingMode currentSamplingMode, IEnumerable<string[]> enabledChannelNumbersForEachDevice)
    {
        // RIS mode, and devices without TIS support, ignore the channel lists entirely.
        if (currentSamplingMode == SamplingMode.RandomInterleavedSampling)
        {
            return timingCapabilities.MaximumRisSampleRate;
        }

        if (!timingCapabilities.SupportsTisSampleRate)
        {
            return timingCapabilities.MaximumRealTimeSampleRate;
        }

        var maximumSampleRatePerDevice = new List<double>();
        foreach (var enabledChannels in enabledChannelNumbersForEachDevice)
        {
            // A device with zero or one enabled channel uses the single-channel TIS rate.
            if (enabledChannels.Length <= 1)
            {
                maximumSampleRatePerDevice.Add(timingCapabilities.SingleChannelTISSampleRate);
            }
            else if (enabledChannels.Length > 1)
            {
                var sampleRateSpecified = false;
                foreach (var channelConfiguration in timingCapabilities.TISSampleRatesForChannelsEnabled.Keys)
                {
                    // A match needs the same channel names in the same order; a combination that
                    // is not listed falls back to the real-time maximum.
                    if (enabledChannels.SequenceEqual(channelConfiguration))
                    {
                        maximumSampleRatePerDevice.Add(timingCapabilities.TISSampleRatesForChannelsEnabled[channelConfiguration]);
                        sampleRateSpecified = true;
                        break;
                    }
                }
                if (!sampleRateSpecified)
                {
                    maximumSampleRatePerDevice.Add(timingCapabilities.MaximumRealTimeSampleRate);
                }
            }
        }
        // The slowest device bounds the result, so rates of 2e9 and 1e9 give 1e9. An empty device
        // list makes Min throw InvalidOperationException.
        return maximumSampleRatePerDevice.Min();
    }
}
