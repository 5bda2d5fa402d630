using System;
using System.Linq;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    internal sealed class InterpolationHelper
    {
        /// <summary>
        /// Every interpolation scale and end-condition padding computed below comes from this
        /// strategy, so swapping it changes how many extra samples are kept on each side of the
        /// visible range.
        /// </summary>
        public IInterpolationStrategy InterpolationStrategy { get; } = new RaisedCosineInterpolationStrategy();

        /// <summary>
        /// Determines interpolation information required for drawing graphs
        /// for specified instrument memento and channel.
        /// This is done by taking into account the waveform width and pixels per division/rasters
        /// as well as desired interpolation mode.
        /// </summary>
        public InterpolationInformation CalculateInterpolationInformation(InstrumentMemento instrumentMemento, Channel channel, bool updateSparseDataThreshold)
        {
            // Both arguments are dereferenced unconditionally below.
            Verifier.VerifyArgumentIsNotNull(instrumentMemento, nameof(instrumentMemento));
            Verifier.VerifyArgumentIsNotNull(channel, nameof(channel));

            Timing timing = instrumentMemento.Timing;
            // Indexes are found from the raw waveform first; they are widened by the interpolation
            // end condition and clamped again further down.
            CalculateMainGraphTimeAxisRangeIndexes(timing, channel, out var rangeStartIndex, out var rangeEndIndex);

            RelativeWaveform<double> waveform = channel.RawData.CurrentValue;
            var sampleCount = waveform.SampleCount; // not `waveform.WaveformWithoutInterpolation.Length` because this interpolation result is not used further.
            double waveformSampleInterval;
            // With no samples the waveform's own interval cannot be trusted, so the interval is
            // taken from the configured sample rate instead.
            if (sampleCount == 0)
            {
                // Waveforms are cleared when acquisition starts, which will occur before interpolation occurs in `ReadyForFetch`.
                //  We need to calculate interpolation information before the first Acquisition Complete fires, however, and the waveforms will be empty at that time.
                //  Therefore, we will try to calculate interpolation information using derived waveform information.
                waveformSampleInterval = 1.0d / timing.SampleRate.CurrentValue;
            }
            else
            {
                waveformSampleInterval = waveform.SampleInterval;
            }
            // Record length in divisions, e.g. 1000 samples at 1 ns with 100 ns/div gives 10
            // divisions.
            double graphWidthInSamples = sampleCount * waveform.SampleInterval / timing.TimePerDiv.CurrentValue;
            // Continuing the example, 10 divisions at 50 pixels per division gives 500 pixels for
            // the whole acquisition.
            double acquisitionLengthInPixels = graphWidthInSamples * timing.PixelsPerDivision.CurrentValue;
            double desiredSamplesPerChannel = graphWidthInSamples * acquisitionLengthInPixels + 1.0;

            CalculateWaveformParametersAndDisplayMode(
                instrumentMemento, waveformSampleInterval, sampleCount, instrumentMemento.AcquisitionSettings.CoercedSamplingMode.CurrentValue,
                channel.RawData.AcquisitionMode, desiredSamplesPerChannel, acquisitionLengthInPixels, updateSparseDataThreshold,
                out var coercedSampleInterval, out var coercedSamplesPerChannel, out var coercedInterpolationMode, out var displayMode);

            // The coerced mode is published on the memento so the rest of the UI sees None
            // whenever interpolation could not be applied, even if On was requested.
            instrumentMemento.CoercedInterpolationMode.CurrentValue = coercedInterpolationMode;
            channel.DisplayMode.CurrentValue = displayMode;

            int interpolationScale = 1;
            int interpolationGraphRangeAdjustment = 0;
            // A mode other than None is only returned when there are at least 2 samples, so the
            // divisor sampleCount - 1 below is never zero.
            if (coercedInterpolationMode != InterpolationMode.None)
            {
                // Output points per input interval, rounded up, e.g. (2998 - 1) / (1000 - 1) = 3.
                interpolationScale = (int)Math.Ceiling((double)(coercedSamplesPerChannel - 1) / (sampleCount - 1));
                // The interpolator needs extra real samples beyond each edge of the visible range
                // to settle its end condition, so the range is widened by that many samples on
                // both sides.
                interpolationGraphRangeAdjustment = InterpolationStrategy.MaximumSamplesInEndCondition;
            }

            // Clamp to the last valid sample index; with an empty waveform both bounds collapse to
            // 0.
            rangeStartIndex = MathUtility.CoerceIntoRange(0, Math.Max(0, waveform.SampleCount - 1), rangeStartIndex - interpolationGraphRangeAdjustment);
            // The end is clamped against the new start, so the range never ends before it begins.
            rangeEndIndex = MathUtility.CoerceIntoRange(rangeStartIndex, Math.Max(0, waveform.SampleCount - 1), rangeEndIndex + interpolationGraphRangeAdjustment);

            // Uses the widened start index, so this time can lie left of the visible window.
            var rangeStartInSeconds = waveform.StartTime + (rangeStartIndex * waveform.SampleInterval);

            return new InterpolationInformation(interpolationScale, coercedInterpolationMode, coercedSampleInterval, rangeStartInSeconds, rangeStartIndex, rangeEndIndex);
        }

        // The logically adjusted interpolation mode that may happen based on insufficient number of samples.
        private static InterpolationMode CalculateInterpolationMode(InterpolationMode desiredInterpolation, int numberOfSamples)
        {
            if (numberOfSamples < 2 || desiredInterpolation == InterpolationMode.None)
            {
                return InterpolationMode.None;
            }

            return InterpolationMode.On;
        }

        /// <summary>
        /// Determines range start index and range end index from `timing.MainGraphTimeRange` for specified channel
        /// </summary>
        private static void CalculateMainGraphTimeAxisRangeIndexes(
            Timing timing,
            Channel channel,
            out int rangeStartIndex,
            out int rangeEndIndex)
        {
            Verifier.VerifyArgumentIsNotNull(timing, nameof(timing));
            Verifier.VerifyArgumentIsNotNull(channel, nameof(channel));

            // The time range is in seconds relative to the waveform's offset start, so both ends
            // are converted to sample indexes by dividing by the sample interval.
            RelativeWaveform<double> waveform = channel.RawData.CurrentValue;
            var sampleCount = waveform.SampleCount; // not `waveform.WaveformWithoutInterpolation.Length` because this interpolation result is not used further.

            double startTime = timing.MainGraphTimeRange.Minimum - waveform.StartTimeWithOffset;
            // Floor so the first partly visible sample is included.
            rangeStartIndex = (int)Math.Floor(startTime / waveform.SampleInterval);

            // If waveform is in LvIFlat mode (equivalent to this statement: channel.RawData.AcquisitionMode == AcquisitionMode.Nifc4X6xIq_WaveformByPowerSpectrum),
            // the waveform is actually coming from the IQ acquisition mode where waveform length has to be even (multiple of 2).
            // We need to round the index to the multiple of 2 to map the raw data index (which may be odd index) to the derived waveform index (which is guaranteed to be even index).

            var isLVIFlatWaveform = channel.RawData.AcquisitionMode == AcquisitionMode.Nifc4X6xIq_WaveformByPowerSpectrum;

            if (isLVIFlatWaveform)
            {
                rangeStartIndex = Utilities.CoerceToMultipleOfDivisor(rangeStartIndex, 2);
            }

            // This upper bound is sampleCount, not sampleCount - 1; the caller clamps to the last
            // index afterwards.
            rangeStartIndex = MathUtility.CoerceIntoRange(0, sampleCount, rangeStartIndex);

            // At least the full width of the graph plus one division and one sample is kept, e.g.
            // 100 ns/div, 9.5 divisions rounded up to 10, at 1 ns per sample gives 1001 samples.
            double maximumRangeWithOneDivOverflow = (timing.TimePerDiv.CurrentValue * Math.Ceiling(timing.MainGraphHorizontalDivisions.CurrentValue) / waveform.SampleInterval) + 1;

            double endTime = timing.MainGraphTimeRange.Maximum - waveform.StartTimeWithOffset;
            // Take whichever end is later: the visible end rounded up, or start plus that minimum
            // span.
            rangeEndIndex = (int)Math.Max(Math.Ceiling(endTime / waveform.SampleInterval), rangeStartIndex + maximumRangeWithOneDivOverflow);

            if (isLVIFlatWaveform)
            {
                // The end is rounded up to an even index, then moved one past it, so the range
                // closes on an odd index and covers whole pairs.
                rangeEndIndex = Utilities.CoerceToMultipleOfDivisor(rangeEndIndex, 2, true) + 1;
            }

            rangeEndIndex = MathUtility.CoerceIntoRange(rangeStartIndex, sampleCount, rangeEndIndex);
        }

        /// <summary>
        /// Treats the waveform as aliased when the sample period is at least 1 / (2 × bandwidth),
        /// i.e. the sample rate is at or below twice the bandwidth; e.g. 100 MHz bandwidth gives 5
        /// ns.
        /// </summary>
        private static bool WaveformIsAliased(double waveformSamplePeriod, InstrumentMemento instrumentMemento)
        {
            // First() throws if no hardware channel is enabled; only the first enabled channel's
            // bandwidth is used.
            Channel channel = (Channel)instrumentMemento.HardwareChannels.First(
                scopeChannel => scopeChannel.Enabled.CurrentValue);

            // The settable bandwidth is used when available, otherwise the read-only indicator
            // value.
            double bandwidth = channel.Bandwidth.Available ?
                channel.Bandwidth.CurrentValue :
                channel.BandwidthIndicator.CurrentValue;

            double halfBandwidthSamplePeriod = 1.0 / (2.0 * bandwidth);

            return waveformSamplePeriod >= halfBandwidthSamplePeriod;
        }

        /// <summary>
        /// Decides the coerced interpolation mode, sample period, sample count and whether to draw
        /// lines or points. It also updates the stored sparse-data threshold when asked.
        /// </summary>
        private void CalculateWaveformParametersAndDisplayMode(
            InstrumentMemento instrumentMemento,
            double samplePeriod,
            int samplesPerChannel,
            SamplingMode sampleMode,
            AcquisitionMode acquisitionMode,
            double desiredSamplesPerChannel,
            double acquisitionLengthInPixels,
            bool updateSparseDataThreshold,
            out double coercedSamplePeriod,
            out uint coercedSamplesPerChannel,
            out InterpolationMode interpolationMode,
            out DisplayMode displayMode)
        {
            Verifier.VerifyArgumentIsNotNull(instrumentMemento, nameof(instrumentMemento));

            InterpolationMode desiredInterpolation = instrumentMemento.DesiredInterpolationMode.CurrentValue;
            interpolationMode = CalculateInterpolationMode(desiredInterpolation, samplesPerChannel);

            var isLVIFlat = acquisitionMode == AcquisitionMode.Nifc4X6xIq_WaveformByPowerSpectrum;
            var isRandomInterleaved = sampleMode == SamplingMode.RandomInterleavedSampling;
            // Sparse means sampling slower than the device's maximum allowed rate.
            var sparseData = samplePeriod > 1.0 / instrumentMemento.Timing.MaximumAllowedSampleRate;
            // True when the acquisition spans more pixels than samples, i.e. samples would be
            // spread out on screen.
            var isMoreDataThanPixels = acquisitionLengthInPixels > samplesPerChannel;

            // IQ-derived and random interleaved waveforms are never interpolated, whatever mode is
            // requested.
            var shouldInterpolate = !isLVIFlat
                                    && !isRandomInterleaved
                                    && isMoreDataThanPixels;

            var waveformIsAliased = false;

            if (shouldInterpolate)
            {
                shouldInterpolate =
                    // In interpolation mode Auto, we interpolate only if we have sparse data (more data than pixels).
                    // My multiple zoom levels, if we have more data than pixels it can still be acceptable especially if the data is smooth (less noisy).
                    // But in this mode, we prefer to interpolate and show smooth waveform just in case.
                    sparseData ||

                    // If the acquisition mode (or the driver) decided to use high sample rate (LvIFlat, RIS), then the dataset is usually set through a fixed list of sample rates.
                    // The user is not allowed to use any sample rate that they want to use unless interpolation mode is set to On.
                    // ("Use On to specify a specific time-per-record even if the sample rate used is higher than the maximum sample rate of your device.")
                    // Therefore, we don't interpolate in ("Not Auto" Or "Not On") mode.
                    //
                    // Also, the driver consider for example 205MHz valid sample rate, however, Scope internally coerces 205MHz to "1.0/sampleRateSmallest = 204.86914336MHz" which is insane,
                    // and it is further coerced into 200MHz, the maximum valid sample rate for the device, when performing acquisition.
                    // This 204.8MHz should not be used anywhere, especially for interpolation.
                    instrumentMemento.DesiredInterpolationMode.CurrentValue == InterpolationMode.On ||

                    // In interpolation mode Auto, if sample rate is explicitly set up by the user (or the driver returned unacceptable insane sample rate),
                    // we don't interpolate so that we can visualize samples at user requested sample rate.
                    (instrumentMemento.DesiredInterpolationMode.CurrentValue == InterpolationMode.Auto &&
                     instrumentMemento.Timing.ManualTimingSettings.UseManualSampleRate.CurrentValue);
                // The aliasing check runs only in Auto; with On, interpolation is applied even if
                // the data is aliased.
                if (shouldInterpolate && instrumentMemento.DesiredInterpolationMode.CurrentValue == InterpolationMode.Auto)
                {
                    waveformIsAliased = WaveformIsAliased(samplePeriod, instrumentMemento);
                }
            }

            if (interpolationMode == InterpolationMode.On &&
                shouldInterpolate &&
                !waveformIsAliased)
            {
                // Pixels per sample rounded up, e.g. 500 pixels over 200 samples gives 3.
                int interpolationScale = (int)Math.Ceiling(acquisitionLengthInPixels / samplesPerChannel);
                coercedSamplePeriod = samplePeriod / interpolationScale;
                // Keeps both end samples and adds scale − 1 points per interval, e.g. (200 − 1) ×
                // 3 + 1 = 598.
                coercedSamplesPerChannel = (uint)((samplesPerChannel - 1) * interpolationScale) + 1;
                displayMode = DisplayMode.ConnectedLines;
                return;
            }

            // If the desired interpolation mode is on but we are unable to interpolate, we must
            // indicate to the rest of the UI that interpolation is off

            interpolationMode = InterpolationMode.None;
            // Without interpolation the sample period is left unchanged.
            coercedSamplePeriod = samplePeriod;
            coercedSamplesPerChannel = (uint)Math.Max(samplesPerChannel, desiredSamplesPerChannel);

            // sample decimation can be done later on without compromising data quality.
            // Also data transfer is usually cheap enough that having decimated data on engine side is not advantageous
            double pixelsPerSample = acquisitionLengthInPixels / samplesPerChannel;

            // Persisted threshold would reset once someone changes manual timing override so that the threshold would be recalculated
            // based on the new acquisition settings / visualization state.
            if (updateSparseDataThreshold)
            {
                // The manual threshold never drops below the automatic threshold, so manual
                // settings only make point drawing less likely.
                _pixelsPerSampleForSparseDataInManualTimingSettings = Math.Max(PixelsPerSampleForSparseDataInAutomaticTimingSettings, pixelsPerSample);
            }

            // note that we cannot simply store the pixelPerSampleThreshold once because the manual timing configuration may be
            // enabled or disabled, in which case we want to use the appropriate field for making the decision
            var pixelsPerSampleThreshold = instrumentMemento.Timing.ManualTimingSettings.TimingConfigurationIsManual
                ? _pixelsPerSampleForSparseDataInManualTimingSettings
                : PixelsPerSampleForSparseDataInAutomaticTimingSettings;

            // Above the threshold, samples are far enough apart on screen to be drawn as separate
            // points.
            var dataIsSparse = pixelsPerSample > pixelsPerSampleThreshold;

            // Interpolated and random interleaved data are always drawn as lines.
            bool drawPointsSinceDataIsSparse = !shouldInterpolate &&
                                               !isRandomInterleaved &&
                                               dataIsSparse;

            displayMode = drawPointsSinceDataIsSparse ? DisplayMode.Points : DisplayMode.ConnectedLines;
        }

        private double _pixelsPerSampleForSparseDataInManualTimingSettings = PixelsPerSampleForSparseDataInAutomaticTimingSettings;

        /// <summary>
        /// Ten pixels per sample is the point at which automatic timing switches to drawing single
        /// points.
        /// </summary>
        private const double PixelsPerSampleForSparseDataInAutomaticTimingSettings = 10.0;
    }
}
