using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Scope.Resources;
using System.Collections.Generic;
using Strings = NationalInstruments.InstrumentFramework.Scope.Resources.Strings;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// The constants defined in this class are used inside the plug-in and not exposed to the application.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// An identifier unique to the channel settings tier two window that belongs to the Scope instrument category.
        /// This can be provided to the <see cref="IInstrumentSolution.FindWindow(string)"/>, 
        /// <see cref="IInstrumentSolution.FindActiveWindow(string)"/>, and 
        /// <see cref="IInstrumentSolution.SendCommand(string, System.Collections.Generic.IEnumerable{string})"/> methods.
        /// </summary>
        public const string ChannelSettingsTierTwoWindowIdentifier = "ChannelSettingsIdentifier";

        /// <summary>
        /// An identifier unique to the software input channel settings tier two window that belongs to the Scope instrument category.
        /// This can be provided to the <see cref="IInstrumentSolution.FindWindow(string)"/>, 
        /// <see cref="IInstrumentSolution.FindActiveWindow(string)"/>, and 
        /// <see cref="IInstrumentSolution.SendCommand(string, System.Collections.Generic.IEnumerable{string})"/> methods.
        /// </summary>
        public const string SoftwareChannelSettingsTierTwoWindowIdentifier = "SoftwareChannelSettingsIdentifier";

        /// <summary>
        /// The string prefix of a channel source name.
        /// </summary>
        public const string ChannelSourceNamePrefix = "ch ";

        /// <summary>
        /// Defines the default vertical position for a channel.
        /// </summary>
        public const double DefaultVerticalPosition = 0.0;

        /// <summary>
        /// Defines the number of vertical divisions for time domain graphs 
        /// </summary>
        public const int TimeDomainVerticalDivisions = 8;

        /// <summary>
        /// The resistance used to convert voltages to power for FFT.
        /// </summary>
        public const double ResistanceForFFTConversions = 50.00;

        /// <summary>
        /// Specifies the graph height (in pixel) of a thumbnail graph when the instrument is on-demand mode.
        /// </summary>
        public const double ThumbnailGraphHeightForOnDemandMode = 30;

        /// <summary>
        /// Specifies the graph height (in pixel) of a thumbnail graph when the instrument is Live mode.
        /// </summary>
        public const double ThumbnailGraphHeightForLiveMode = 40;

        /// <summary>
        /// An <see cref="IEnumerable{T}"/> of hardware event - display name pairs in the order in which the events occur during an acquisition.
        /// </summary>
        public static readonly IEnumerable<KeyValuePair<Event, string>> OrderedHardwareEvents = new KeyValuePair<Event, string>[]
        {
            new KeyValuePair<Event, string>(Event.ReadyForStart, Strings.ReadyForStartEvent),
            new KeyValuePair<Event, string>(Event.StartTrigger, Strings.StartTrigger),
            new KeyValuePair<Event, string>(Event.ReadyForReference, Strings.ReadyForReferenceEvent),
            new KeyValuePair<Event, string>(Event.ReferenceTrigger, Strings.ReferenceTrigger),
            new KeyValuePair<Event, string>(Event.EndOfAcquisition, Strings.EndOfAcquisitionEvent)
        };

        /// <summary>
        /// An <see cref="IEnumerable{T}"/> of the <see cref="MetricPrefix"/>es supported by voltage attributes.
        /// </summary>
        public static readonly IEnumerable<MetricPrefix> SupportedPrefixesForVoltageAttributes = new List<MetricPrefix>
        {
            MetricPrefix.Milli,
            MetricPrefix.Micro,
            MetricPrefix.Nano,
            MetricPrefix.Pico
        };

        /// <summary>
        /// An <see cref="IEnumerable{T}"/> of the <see cref="MetricPrefix"/>es supported by frequency attributes.
        /// </summary>
        public static readonly IEnumerable<MetricPrefix> SupportedPrefixesForHertzAttributes = new List<MetricPrefix>
        {
            MetricPrefix.Giga,
            MetricPrefix.Mega,
            MetricPrefix.Kilo,
            MetricPrefix.None
        };

        /// <summary>
        /// An <see cref="IEnumerable{T}"/> of the <see cref="MetricPrefix"/>es supported by time attributes.
        /// </summary>
        public static readonly IEnumerable<MetricPrefix> SupportedPrefixesForTimeAttributes = new List<MetricPrefix>
        {
            MetricPrefix.None,
            MetricPrefix.Milli,
            MetricPrefix.Micro,
            MetricPrefix.Nano,
            MetricPrefix.Pico
        };

        /// <summary>
        /// An <see cref="IEnumerable{T}"/> of hardware that doesn't support TIS when using Compact PCI Express
        /// </summary>
        public static readonly IEnumerable<string> DevicesNotSupportingTISWithCXP = new List<string>
        {
            "PCI-5152",
            "PCI-5153",
            "PCI-5154",
            "PXI-5152",
            "PXI-5153",
            "PXI-5154"
        };

        /// <summary>
        /// Grid of the frequency-domain graph; markers step by one horizontal division of the span.
        /// </summary>
        public static class FFT
        {
            public const int HorizontalDivisions = 10;
            public const int VerticalDivisions = 10;
        }
    }
}
