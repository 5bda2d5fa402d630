/*
 * Holds what the interpolation helper computes for one channel and the current time axis: the
 * upsampling scale, the interpolation mode and sample interval that result, where the window
 * starts in seconds, and an inclusive window of raw sample indexes.
 */
namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    // Handles calculation and storage of interpolation related calculations based on the current time axis
    internal sealed class InterpolationInformation
    {
        public InterpolationInformation(
            int scale,
            InterpolationMode mode,
            double sampleInterval,
            double rangeStartInSeconds,
            int visibleGraphRangeStartIndex,
            int visibleGraphRangeEndIndex)
        {
            Scale = scale;
            Mode = mode;
            SampleInterval = sampleInterval;
            RangeStartInSeconds = rangeStartInSeconds;
            VisibleGraphRangeStartIndex = visibleGraphRangeStartIndex;
            VisibleGraphRangeEndIndex = visibleGraphRangeEndIndex;
            // Both indexes are inclusive, so a start of 10 and an end of 19 give 10 samples; the
            // helper clamps the end to be no smaller than the start, so its instances always count
            // at least one.
            NumberOfSamplesForInterpolation = VisibleGraphRangeEndIndex - VisibleGraphRangeStartIndex + 1;
        }

        public int Scale { get; }

        public InterpolationMode Mode { get; set; }

        public double SampleInterval { get; set; }

        public int NumberOfSamplesForInterpolation { get; }

        public double RangeStartInSeconds { get; }

        public int VisibleGraphRangeStartIndex { get; }

        public int VisibleGraphRangeEndIndex { get; }
    }
}
