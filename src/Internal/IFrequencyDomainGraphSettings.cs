using System.Collections.Generic;
using NationalInstruments.InstrumentFramework.Axis;
using NationalInstruments.InstrumentFramework.Converters;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Settings of the frequency-domain graph shared by all FFT channels: the frequency axis
    /// (start, stop, center, span, scaling), the resolution bandwidth, and the amplitude axis
    /// (units, reference level at the top, range below it).
    /// </summary>
    internal interface IFrequencyDomainGraphSettings : IConfigurationExchange, IProvideAttributesCausingPersistenceClear, IProvideAttributesCausingAveragingReset
    {
        IDoubleAttribute Start { get; }

        IDoubleAttribute Stop { get; }

        IDoubleAttribute CenterFrequency { get; }

        IDoubleAttribute Span { get; }

        IEnumAttribute<ScaleKind> Scaling { get; }

        /// <summary>Gets the resolution bandwidth: the sample rate over the record length.</summary>
        IDoubleAttribute RBW { get; }

        IEnumAttribute<Units> FFTUnits { get; }

        /// <summary>Gets the amplitude at the top of the graph.</summary>
        IDoubleAttribute ReferenceLevel { get; }

        /// <summary>Gets the amplitude span of the graph, below the reference level.</summary>
        IDoubleAttribute Range { get; }

        /// <summary>Gets the request to fit the amplitude axis to the full scale; it clears itself once done.</summary>
        IBooleanAttribute AutoScaleYAxis { get; }

        IEnumerable<IAttribute> CollectSynchronizedAttributes();

        void ConfigureDefaults();

        void QueryGraphSettings(BatchedAttributeSetter attributeSetter, IEnumerable<FFTChannel> fftChannels, long recordLength, IRange rbwRange, double sampleRate, double maximumVerticalRangeInRms, int impedance, bool hasFFTChannels);

        void UpdateImmediateAttributes(IEnumerable<IAttribute> changedAttributes, IEnumerable<FFTChannel> fftChannels, double maximumVerticalRangeInRms, int impedance);
    }
}
