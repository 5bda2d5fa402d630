using NationalInstruments.InstrumentFramework.Converters;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Represents a channel that shows a waveform over time on the main graph: a hardware channel
    /// or a math channel.
    /// </summary>
    internal interface ITimeDomainChannel : IChannel, IZIndexProvider
    {
        /// <summary>Gets the short number shown on the channel's colour block, e.g. "0" or "M1".</summary>
        string ChannelNumber { get; }

        /// <summary>Gets how the waveform is drawn.</summary>
        IEnumAttribute<DisplayMode> DisplayMode { get; }

        /// <summary>Gets the measurements computed on this channel's waveform.</summary>
        BaseMeasurementCollection MeasurementCollection { get; }

        /// <summary>Gets the whole record, before interpolation.</summary>
        IDoubleRelativeWaveformAttribute RawData { get; }

        /// <summary>Gets the waveform shown on the main graph.</summary>
        IDoubleRelativeWaveformAttribute Waveform { get; }

        /// <summary>Gets the waveform shown on the thumbnail graph.</summary>
        IDoubleRelativeWaveformAttribute ThumbnailWaveform { get; }

        IDoubleAttribute VerticalOffset { get; }

        /// <summary>Gets the position of the trace on the graph, in divisions.</summary>
        IDoubleAttribute VerticalPosition { get; }

        /// <summary>Gets the span of the vertical range, in the channel's units.</summary>
        double VerticalRangeValue { get; }

        /// <summary>Gets the scale of the trace, in units per division.</summary>
        IEnumAttribute<double> YUnitsPerDiv { get; }

        /// <summary>Clears the waveforms and the displayed measurement values.</summary>
        void ClearWaveformAndMeasurements();
    }
}
