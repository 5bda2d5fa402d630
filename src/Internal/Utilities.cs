/*
 * Small shared helpers: enumerating enum values, choosing a preferred item from a sequence,
 * rounding integers to a multiple, and reading a waveform's voltage at a time offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.DataInfrastructure;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    internal static class Utilities
    {
        public static IEnumerable<TEnum> GetAllValuesOfEnumType<TEnum>() where TEnum : struct, IComparable, IFormattable, IConvertible
        {
            return Enum.GetValues(typeof(TEnum)).Cast<TEnum>();
        }

        public static T PreferredOrFirstValue<T>(T preferredValue, IEnumerable<T> possibleValues)
        {
            // If the preferred value is absent, First throws on an empty sequence.
            if (possibleValues.Contains(preferredValue))
                return preferredValue;

            return possibleValues.First();
        }

        public static int CoerceToMultipleOfDivisor(int number, int divisor, bool coerceUp = false)
        {
            // Integer division truncates toward zero, e.g. 17 and 5 give 15 and -17 gives -15; a
            // zero divisor throws.
            var coerced = (number / divisor) * divisor;

            // Adds one divisor even when number is already a multiple, e.g. 15 and 5 give 20.
            if (coerceUp)
                coerced += divisor;

            return coerced;
        }

        public static double GetVoltageAtTimeForWaveform(IDoubleRelativeWaveformAttribute waveformAttribute, double secondsSinceTriggerPosition)
        {
            Verifier.VerifyArgumentIsNotNull(waveformAttribute, nameof(waveformAttribute));

            var relativeWaveform = waveformAttribute.CurrentValue;

            // A missing or empty waveform yields NaN.
            if (relativeWaveform == null || relativeWaveform.SampleCount == 0)
                return double.NaN;

            var targetSampleIndex = waveformAttribute.GetIndexAtTimeInSeconds(secondsSinceTriggerPosition);

            var waveformArray = relativeWaveform.GetBuffer(false);

            // Peak-detect buffers hold min/max pairs, so the average at that index is returned.
            if (waveformAttribute.AcquisitionMode == AcquisitionMode.PeakDetect)
            {
                var peakDetectData = PeakDetectDataCollection.GetPeakDetectDataAtIndex(waveformArray, targetSampleIndex);

                if (peakDetectData != null)
                    return peakDetectData.Average;
            }
            else if (0 <= targetSampleIndex && targetSampleIndex < waveformArray.Count())
            {
                // The index is checked against the buffer bounds first; out of range falls through
                // to NaN.
                return waveformArray[targetSampleIndex];
            }

            return double.NaN;
        }
    }
}
