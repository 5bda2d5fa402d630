/*
 * Resamples the visible range of a waveform's samples into a new array for display, leaving the
 * upsampling step to derived classes. Interpolate runs the derived Upsample first and, when more
 * samples are visible than the size Upsample returns, replaces its output with a linear Downsample
 * to that size. LinearInterpolate copies the visible samples to the front of a larger array and
 * expands them in place, one interleaved lane per stride offset, filling each gap between
 * neighbouring samples with evenly spaced straight-line values. ResizeData is the shared copy step
 * behind both paths.
 */
using System;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Base class for interpolation strategies.
    /// </summary>
    internal abstract class BaseInterpolationStrategy : IInterpolationStrategy
    {
        internal const int MinimumHeadroomForCubicSpline = 5;

        #region IInterpolationStrategy

        #region Properties

        /// <inheritdoc/>
        int IInterpolationStrategy.MaximumSamplesInEndCondition
        {
            get
            {
                return MaximumSamplesInEndCondition;
            }
        }

        /// <summary>
        /// Derived strategies supply the count that callers read through
        /// IInterpolationStrategy.MaximumSamplesInEndCondition.
        /// </summary>
        protected abstract int MaximumSamplesInEndCondition { get; }

        #endregion

        #region Methods

        /// <inheritdoc/>
        public int Interpolate(
            IRelativeWaveformAttribute<double> data,
            InterpolationInformation interpolationInformation,
            out double[] interpolatedData,
            out int samplesInEndCondition)
        {
            int originalNumberOfSamples = interpolationInformation.NumberOfSamplesForInterpolation;
            // Upsample fills interpolatedData and samplesInEndCondition and returns the size it
            // produced.
            int revisedArraySize = Upsample(data, interpolationInformation, out interpolatedData, out samplesInEndCondition); // Upsample the waveform
            // When more samples are visible than that size, Upsample's array is replaced by a
            // linear Downsample to the same size, so the returned size is unchanged either way.
            if (originalNumberOfSamples > revisedArraySize)
            {
                Downsample(data, interpolationInformation, revisedArraySize, 1, out interpolatedData);
            }

            return revisedArraySize;
        }

        /// <inheritdoc/>
        public void Downsample(
            IRelativeWaveformAttribute<double> waveform,
            InterpolationInformation interpolationInformation,
            long newSize,
            int stride,
            out double[] interpolatedData)
        {
            // For example, 7 visible samples reduced to newSize 5 give scale 1.5, so output index
            // 1 maps to visible position 1.5.
            double scale = (interpolationInformation.NumberOfSamplesForInterpolation - 1d) / (newSize - 1d);
            double[] deinterpolatedData = waveform.CurrentValue.GetData();
            deinterpolatedData[0] = deinterpolatedData[interpolationInformation.VisibleGraphRangeStartIndex];

            // Results are written in place into the array from GetData; with scale of at least 1
            // each read position is at or after the slot being written, so walking forward only
            // reads values not yet overwritten.
            for (int index = 1; index < newSize - 1; index++)
            {
                double fractionalIndex = interpolationInformation.VisibleGraphRangeStartIndex + scale * index;
                int whole = (int)System.Math.Truncate(fractionalIndex);
                // With scale 1.5 and start 0, index 1 gives whole 1 and remainder 0.5, the
                // midpoint of samples 1 and 2.
                double remander = fractionalIndex - whole;

                deinterpolatedData[index] = deinterpolatedData[whole]
                                            + ((deinterpolatedData[whole + 1] - deinterpolatedData[whole])
                                               * remander);
            }

            // Both end points are copied exactly, so the first and last displayed values match the
            // visible range ends.
            deinterpolatedData[newSize - 1] = deinterpolatedData[interpolationInformation.VisibleGraphRangeEndIndex];

            var sourceStartIndex = 0;
            var numberOfElementsToCopy = (int)newSize;
            interpolatedData = new double[numberOfElementsToCopy];
            ResizeData(deinterpolatedData, interpolatedData, sourceStartIndex, numberOfElementsToCopy);
        }

        /// <inheritdoc/>
        int IInterpolationStrategy.LinearInterpolate(
            IRelativeWaveformAttribute<double> data,
            InterpolationInformation interpolationInformation,
            int stride,
            out double[] interpolatedData)
        {
            var numberOfSamplesForInterpolation = interpolationInformation.NumberOfSamplesForInterpolation;
            int visibleGraphSampleCountWithStride = numberOfSamplesForInterpolation / stride;

            // For example, 4 samples, stride 1 and Scale 3 give (3 * 3 + 1) * 1 = 10 slots;
            // integer division drops any partial trailing group of fewer than stride samples.
            var newSize = ((visibleGraphSampleCountWithStride - 1) * interpolationInformation.Scale + 1) * stride;

            interpolatedData = new double[newSize];

            // Visible samples land at the front; the remaining slots stay zero until the lanes are
            // expanded.
            ResizeData(data.CurrentValue.GetData(), interpolatedData, interpolationInformation.VisibleGraphRangeStartIndex, System.Math.Min(numberOfSamplesForInterpolation, newSize));

            // loop to apply interpolation to each stride length
            for (var strideOffset = 0; strideOffset < stride; strideOffset++)
            {
                LinearUpsampleWithStride(
                    interpolatedData,
                    interpolationInformation.Scale,
                    stride,
                    strideOffset,
                    numberOfSamplesForInterpolation,
                    newSize);
            }

            return newSize;
        }

        #endregion

        #endregion

        #region Utility

        /// <summary>
        /// Copies length elements from startIndex into the front of data without allocating;
        /// Array.Copy throws if either range runs past its array.
        /// </summary>
        protected void ResizeData(double[] sourceData, double[] data, int startIndex, int length)
        {
            Array.Copy(sourceData, startIndex, data, 0, length);
        }

        private void LinearUpsampleWithStride(double[] dataArray, int upsampleScale, int stride, int strideOffset, int originalLength, int newLength)
        {
            // last index position to upsample interpolate
            var dataArrayIndex = originalLength - stride + strideOffset;
            // Last output slot belonging to this lane.
            var originalArrayStartIndex = newLength - stride + strideOffset;

            // start from the end
            while (dataArrayIndex >= stride)
            {
                // The loop stops at the lane's first sample, index strideOffset, which already
                // sits in its final slot.
                double currentData = dataArray[dataArrayIndex], previousData = dataArray[dataArrayIndex - stride];
                double dataDifference = currentData - previousData;

                var upsampleStartIndex = originalArrayStartIndex;
                var jump = 0;
                for (var j = upsampleScale; j > 0; j--)
                {
                    double dividend = (double)j / upsampleScale;
                    // With samples a, b, c, d and scale 3, the first pass writes slots 9, 8, 7 as
                    // d, c+2/3(d-c), c+1/3(d-c), later passes fill 6 to 1, and a stays in slot 0.
                    dataArray[upsampleStartIndex - (jump * stride)] = previousData + (dataDifference * dividend);
                    jump++;
                }

                dataArrayIndex -= stride;
                // Working from the end lets each original sample be read before its slot is
                // overwritten.
                originalArrayStartIndex = originalArrayStartIndex - (stride * upsampleScale);
            }
        }

        #endregion

        #region Abstract and Virtual Methods

        protected abstract int Upsample(
            IRelativeWaveformAttribute<double> data,
            InterpolationInformation interpolationInformation,
            out double[] interpolatedData,
            out int samplesInEndCondition);

        #endregion
    }
}
