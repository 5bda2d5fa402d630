// Stand-in for the host framework's NationalInstruments.InstrumentFramework namespace: channels (base channel,
// channel collection and its observers, software channel parameters).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.InterfaceUtilities;
using NationalInstruments.Shell;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.InstrumentFramework
{
    /// <summary>A channel of an instrument.</summary>
    public interface IChannel
    {
        /// <summary>Site number of a source mapped to every site (function generator pins).</summary>
        public const int FunctionGeneratorMappedSitePseudoSite = -2;

        IStringAttribute Name { get; }

        IStringAttribute Alias { get; }

        IBooleanAttribute Enabled { get; }

        IStringAttribute PlotColor { get; }

        IBooleanAttribute PlotVisible { get; }

        /// <summary>Line thickness of the plot, in pixels (1 to 5).</summary>
        IEnumAttribute<int> PlotThickness { get; }

        IEnumAttribute<string> Source { get; }

        ImageSource IconSource { get; }

        bool MatchesUserFilter { get; }

        IPinSiteConfiguration PinSiteConfiguration { get; }

        void OnSiteFilterSettingsChanged(object sender, int chosenSite);
    }

    /// <summary>A collection of channels (the instrument memento).</summary>
    public interface IChannelCollection
    {
        IEnumerable<IChannel> Channels { get; }

        IEnumerable<IHardwareChannel> HardwareChannels { get; }

        IEnumerable<string> ActiveDevices { get; }
    }

    /// <summary>Is told when channels are added to or removed from a collection, or updated.</summary>
    public interface IChannelCollectionObserver
    {
        void OnAddChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels);

        void OnRemoveChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels);

        void UpdateChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels);
    }

    /// <summary>What a software channel is built from.</summary>
    public class SoftwareChannelConstructorParameters
    {
        public SoftwareChannelConstructorParameters(string name, string alias, string source, int channelIndex, IChannelCollection channelCollection, INameValidator nameValidator, IQueryService instrumentServices)
        {
            Name = name;
            Alias = alias;
            Source = source ?? string.Empty;
            ChannelIndex = channelIndex;
            ChannelCollection = channelCollection;
            NameValidator = nameValidator;
            InstrumentServices = instrumentServices;
        }

        public string Name { get; }

        public string Alias { get; }

        public string Source { get; }

        public int ChannelIndex { get; }

        public IChannelCollection ChannelCollection { get; }

        public INameValidator NameValidator { get; }

        public IQueryService InstrumentServices { get; }
    }

    /// <summary>
    /// The host's base channel: name, alias, enable, plot settings, source and index attributes, the site filter,
    /// and the exchange of these settings with a configuration. Channels sort by their index.
    /// </summary>
    public abstract class BaseChannel : IChannel, IConfigurationExchange, IComparable
    {
        private static readonly IDictionary<int, string> _plotThicknessPairs = Enumerable.Range(1, 5).ToDictionary(value => value, value => value.ToString());

        private int _chosenSite;

        protected BaseChannel(string name, string alias, string source, int channelIndex, IChannelCollection channelCollection, INameValidator nameValidator, IQueryService instrumentServices)
        {
            ChannelCollection = channelCollection;
            NameValidator = nameValidator;
            InstrumentServices = instrumentServices;
            Name = AttributeFactory.CreateStringAttribute(AttributeAccessBehavior.AlwaysReadOnly, UpdateBehavior.Unsynchronized, new HelpSource("Channel.Name"), name ?? string.Empty);
            Alias = AttributeFactory.CreateStringAttribute(AttributeAccessBehavior.AlwaysReadWrite, UpdateBehavior.Unsynchronized, new HelpSource("Channel.Alias"), alias ?? name ?? string.Empty);
            Enabled = AttributeFactory.CreateBooleanAttribute(AttributeAccessBehavior.MonitorModeReadOnly, UpdateBehavior.SingleSession, new HelpSource("Channel.Enabled"), initialValue: true);
            PlotColor = AttributeFactory.CreateStringAttribute(AttributeAccessBehavior.AlwaysReadWrite, UpdateBehavior.Unsynchronized, new HelpSource("Channel.PlotColor"), "#FFFFD700");
            PlotVisible = AttributeFactory.CreateBooleanAttribute(AttributeAccessBehavior.AlwaysReadWrite, UpdateBehavior.Unsynchronized, new HelpSource("Channel.PlotVisible"), initialValue: true);
            PlotThickness = AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.AlwaysReadWrite, UpdateBehavior.Unsynchronized, new HelpSource("Channel.PlotThickness"), _plotThicknessPairs, 1);
            Index = AttributeFactory.CreateIntegerAttribute(AttributeAccessBehavior.AlwaysReadOnly, UpdateBehavior.Unsynchronized, new HelpSource("Channel.Index"), UnitsFactory.CreateMetricUnits(Units.None), 0, int.MaxValue, channelIndex);
            InitialSource = source ?? string.Empty;
        }

        protected BaseChannel(BaseChannel clone, IChannelCollection channelCollection)
        {
            Verifier.VerifyArgumentIsNotNull(clone, nameof(clone));
            ChannelCollection = channelCollection;
            NameValidator = clone.NameValidator;
            InstrumentServices = clone.InstrumentServices;
            Name = clone.Name.Duplicate();
            Alias = clone.Alias.Duplicate();
            Enabled = clone.Enabled.Duplicate();
            PlotColor = clone.PlotColor.Duplicate();
            PlotVisible = clone.PlotVisible.Duplicate();
            PlotThickness = clone.PlotThickness.Duplicate();
            Index = clone.Index.Duplicate();
            InitialSource = clone.InitialSource;
            SpecificationFunction = clone.SpecificationFunction;
            _chosenSite = clone._chosenSite;
        }

        public IStringAttribute Name { get; }

        public IStringAttribute Alias { get; }

        public IBooleanAttribute Enabled { get; }

        public IStringAttribute PlotColor { get; }

        public IBooleanAttribute PlotVisible { get; }

        public IEnumAttribute<int> PlotThickness { get; }

        /// <summary>Position of the channel in its collection.</summary>
        public IIntegerAttribute Index { get; }

        public virtual IEnumAttribute<string> Source { get; protected set; }

        public virtual ImageSource IconSource => null;

        public virtual bool MatchesUserFilter => true;

        /// <summary>The site last chosen in the host's site filter.</summary>
        public int ChosenSite => _chosenSite;

        IPinSiteConfiguration IChannel.PinSiteConfiguration => GetPinSiteConfiguration();

        protected IChannelCollection ChannelCollection { get; }

        protected INameValidator NameValidator { get; }

        protected IQueryService InstrumentServices { get; }

        /// <summary>The source given at construction.</summary>
        protected string InitialSource { get; }

        /// <summary>The function of the channel specification the channel was created from (saved with the configuration).</summary>
        internal string SpecificationFunction { get; set; }

        public abstract IChannel Duplicate(IChannelCollection channelCollection);

        public int CompareTo(object obj) => obj is BaseChannel other ? Index.CurrentValue.CompareTo(other.Index.CurrentValue) : 1;

        public virtual void OnSiteFilterSettingsChanged(object sender, int chosenSite)
        {
            _chosenSite = chosenSite;
        }

        public IEnumerable<IAttribute> GetAttributesCausingLayoutChange()
        {
            return GetChannelAttributesCausingLayoutChange();
        }

        public virtual IEnumerable<IAttribute> GetChannelAttributesCausingLayoutChange()
        {
            return new IAttribute[] { Name };
        }

        /// <summary>Whether a pin map connection names this channel: the connection's instrument is the channel's device and its channel the source's channel.</summary>
        public virtual bool MatchesPinMapConnection(IConnection connection)
        {
            if (connection == null || Source == null)
            {
                return false;
            }

            var source = Source.CurrentValue ?? string.Empty;
            return string.Equals(connection.Instrument?.Name, source.GetDeviceNameFromChannelSource(), StringComparison.OrdinalIgnoreCase)
                && string.Equals(connection.Channel, source.GetChannelNameFromChannelSource(), StringComparison.OrdinalIgnoreCase);
        }

        public virtual IEnumerable<IAttributeDisplayInformation> CollectAttributesForTestStandExport()
        {
            return Enumerable.Empty<IAttributeDisplayInformation>();
        }

        /// <summary>Every attribute of the channel whose change the host tracks.</summary>
        public IEnumerable<IAttribute> CollectSynchronizedAttributes()
        {
            var attributes = new List<IAttribute> { Name, Alias, Enabled, PlotColor, PlotVisible, PlotThickness, Index };
            if (Source != null)
            {
                attributes.Add(Source);
            }

            attributes.AddRange(CollectSynchronizedChannelAttributes() ?? Enumerable.Empty<IAttribute>());
            return attributes.Where(attribute => attribute != null);
        }

        /// <summary>Writes (export) or reads (import) the channel's settings.</summary>
        public void ExchangeConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            var baseLexicon = lexicon as BaseConfigurationLexicon;
            if (baseLexicon != null)
            {
                if (export)
                {
                    lexicon.ExchangeConfiguration(container, baseLexicon.ChannelName, Name, true);
                }

                lexicon.ExchangeConfiguration(container, baseLexicon.ChannelAlias, Alias, export);
                lexicon.ExchangeConfiguration(container, baseLexicon.ChannelEnabled, Enabled, export);
                lexicon.ExchangeConfiguration(container, baseLexicon.ChannelPlotColor, PlotColor, export);
                lexicon.ExchangeConfiguration(container, baseLexicon.ChannelPlotVisible, PlotVisible, export);
            }

            ExchangeChannelConfiguration(lexicon, container, export);
        }

        protected virtual IPinSiteConfiguration GetPinSiteConfiguration()
        {
            return null;
        }

        protected virtual IEnumerable<IAttribute> CollectSynchronizedChannelAttributes()
        {
            return Enumerable.Empty<IAttribute>();
        }

        protected virtual void ExchangeChannelConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
        }

        /// <summary>Finds a channel of the same collection by name.</summary>
        protected IChannel GetChannelForSource(string source)
        {
            return ChannelCollection?.Channels.FirstOrDefault(channel => channel.Name.CurrentValue == source);
        }

        /// <summary>Source choices for a channel of type T: every channel of the collection of that type, by name.</summary>
        protected IDictionary<string, string> GetSupportedSourcePairs<T>(string currentSource)
        {
            var pairs = new Dictionary<string, string>();
            if (ChannelCollection != null)
            {
                foreach (var channel in ChannelCollection.Channels.OfType<T>().Cast<IChannel>())
                {
                    if (ReferenceEquals(channel, this))
                    {
                        continue;
                    }

                    if (!channel.MatchesUserFilter && channel.Name.CurrentValue != currentSource)
                    {
                        continue;
                    }

                    pairs[channel.Name.CurrentValue] = channel.Alias.CurrentValue;
                }
            }

            return pairs;
        }
    }
}
