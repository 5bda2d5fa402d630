using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// This class manages all of the information centrally about measurement sources. It holds all of the
    /// available sources
    /// </summary>
    internal sealed class MeasurementSourcesViewModel : BaseViewModel, IChannelCollectionObserver, IFinalizeViewModelObserver, IInstrumentAttributeObserver
    {
        #region Fields
        private readonly IInstrumentViewModel _instrumentViewModel;
        /// <summary>
        /// Holds one alias attribute per time-domain channel; keys match those of the action list
        /// map, and both are added and removed together.
        /// </summary>
        private readonly Dictionary<ITimeDomainChannel, IStringViewModelAttribute> _sources = new Dictionary<ITimeDomainChannel, IStringViewModelAttribute>();
        private readonly Dictionary<ITimeDomainChannel, IList<IViewModelAttributeActionList>> _actionListsForChannel = new Dictionary<ITimeDomainChannel, IList<IViewModelAttributeActionList>>();
        private readonly Dictionary<ITimeDomainChannel, MeasurementsConfigurationViewModel> _measurementsByChannel = new Dictionary<ITimeDomainChannel, MeasurementsConfigurationViewModel>();

        /// <summary>
        /// Attributes whose change can alter a source's label; an attribute change notification
        /// causes a refresh only when it touches one of these.
        /// </summary>
        private readonly HashSet<IAttribute> _attributesImpactingSources = new HashSet<IAttribute>();
        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a new MeasurementSourcesViewModel object
        /// </summary>
        /// <param name="instrumentViewModel"> The InstrumentViewModel object containing the measurement sources</param>
        public MeasurementSourcesViewModel(IInstrumentViewModel instrumentViewModel)
        {
            _instrumentViewModel = instrumentViewModel;

            // Channel observation starts at once, but attribute observation waits until the first
            // measurement collection is registered.
            _instrumentViewModel.Instrument.AddChannelCollectionObserver(this);
            _instrumentViewModel.AddFinalizeObserver(this);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Provides a read-only collection of channels and representing ViewModels, for source data.
        /// </summary>
        public IReadOnlyDictionary<ITimeDomainChannel, IStringViewModelAttribute> Sources => _sources;

        #endregion

        #region Methods
        /// <summary>
        /// Adds a <see cref="MeasurementsConfigurationViewModel"/> to a channel to navigate to
        /// when Measurements change.
        /// </summary>
        /// <param name="channel"> The channel on which to register.</param>
        /// <param name="measurements"> The  measurements container to add.</param>
        public void RegisterMeasurementCollectionForChannel(ITimeDomainChannel channel, MeasurementsConfigurationViewModel measurements)
        {
            // The attribute observer is registered only on the empty-to-non-empty transition, so
            // it is added once however many channels register.
            if (!_measurementsByChannel.Any())
            {
                RegisterAttributeObserver();
            }

            // The indexer replaces an existing entry, so registering a channel twice keeps one
            // collection and does not re-register the observer.
            _measurementsByChannel[channel] = measurements;
        }

        #region IFinalizeViewModelObserver
        /// <summary>
        /// Finalizes the ViewModel.
        /// </summary>
        public void FinalizeViewModel()
        {
            _instrumentViewModel.Instrument.RemoveChannelCollectionObserver(this);

            // Unregisters only when collections exist, matching the one registration made for the
            // first collection.
            if (_measurementsByChannel.Any())
            {
                UnregisterAttributeObserver();
            }
        }
        #endregion

        #region IChannelCollectionObserver
        /// <summary>
        /// Notifies observers that channels have been added to the collection.
        /// </summary>
        /// <param name="channelCollection">The collection of channels into which the channels were added.</param>
        /// <param name="channels">The channels that were added.</param>
        public void OnAddChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels)
        {
            // Only time-domain channels can be measurement sources; other channel kinds are
            // ignored.
            List<ITimeDomainChannel> sources = channels.OfType<ITimeDomainChannel>().ToList();

            if (!sources.Any())
            {
                return;
            }

            AddSources(sources);
            RefreshSources();
        }

        /// <summary>
        /// Notifies observers that channels have been removed from the collection.
        /// </summary>
        /// <param name="channelCollection">The collection of channels from which the channels were removed.</param>
        /// <param name="channels">The channels that were removed.</param>
        public void OnRemoveChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels)
        {
            List<ITimeDomainChannel> sources = channels.OfType<ITimeDomainChannel>().ToList();

            if (!sources.Any())
            {
                return;
            }

            foreach (ITimeDomainChannel source in sources)
            {
                _sources.Remove(source);

                // Removing the last registered collection drops the attribute observer, mirroring
                // the registration on the first one.
                if (_measurementsByChannel.Remove(source) && !_measurementsByChannel.Any())
                {
                    UnregisterAttributeObserver();
                }

                // The indexer throws if the channel was never added as a source, so a removed
                // channel must have come through OnAddChannels first.
                foreach (IViewModelAttributeActionList actionList in _actionListsForChannel[source])
                {
                    _instrumentViewModel.RemoveAttributeActionList(actionList);
                }

                _actionListsForChannel.Remove(source);

                // Removes shared attributes by value, so an attribute also returned for a
                // remaining channel is removed from the set as well.
                foreach (IAttribute attributeImpactingSources in GetAttributesImpactingSourcesForChannel(source))
                {
                    _attributesImpactingSources.Remove(attributeImpactingSources);
                }
            }

            RefreshSources();
        }

        /// <summary>
        /// Notifies observers that sources have been updated in the collection.
        /// </summary>
        /// <param name="channelCollection">The collection of channels from which the channels were undated.</param>
        /// <param name="channels">The channels that were updated.</param>
        public void UpdateChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels)
        {
            // Updates are treated as additions for channels not yet present in the sources;
            // channels already present keep their source and action lists.
            AddSources(channels.OfType<ITimeDomainChannel>().Where(channel => !_sources.ContainsKey(channel)).ToList());
            RefreshSources();
        }

        #endregion

        #region IInstrumentAttributeObserver
        /// <summary>
        /// Notifies the observer that the values of the specified source attributes have been changed.
        /// </summary>
        /// <param name="instrument">The instrument that owns the changed instrument source attributes.</param>
        /// <param name="attributes">The source attributes that have been changed.</param>
        public void OnChangeAttributes(IInstrument instrument, IReadOnlyCollection<IAttribute> attributes)
        {
            if (attributes.Any(attribute => _attributesImpactingSources.Contains(attribute)))
            {
                RefreshSources();
            }
        }
        #endregion

        private void AddSources(IEnumerable<ITimeDomainChannel> channels)
        {
            foreach (ITimeDomainChannel channel in channels)
            {
                // Each source is shown by its alias, so alias edits flow through the action lists
                // added below.
                var source = channel.Alias.CreateStringViewModelAttribute(_instrumentViewModel.Instrument);
                _sources.Add(channel, source);

                List<IViewModelAttributeActionList> newlyCreatedActionListsForChannel = new List<IViewModelAttributeActionList>();
                newlyCreatedActionListsForChannel.AddRange(source.CreateViewModelAttributeActionLists());
                _actionListsForChannel[channel] = newlyCreatedActionListsForChannel;

                foreach (IViewModelAttributeActionList actionList in newlyCreatedActionListsForChannel)
                {
                    _instrumentViewModel.AddAttributeActionList(actionList);
                }

                _attributesImpactingSources.AddRange(GetAttributesImpactingSourcesForChannel(channel));
            }
        }

        private void RefreshSources()
        {
            foreach (MeasurementsConfigurationViewModel measurements in _measurementsByChannel.Values)
            {
                measurements.RefreshSourcesForMeasurements(_sources);
            }
        }

        /// <summary>
        /// Lists every attribute that can change how a channel is named or resolved: index for base
        /// channels, pin and site settings for all, and both inputs for math channels.
        /// </summary>
        private static IEnumerable<IAttribute> GetAttributesImpactingSourcesForChannel(ITimeDomainChannel channel)
        {
            if (channel is BaseChannel analogChannel)
            {
                yield return analogChannel.Index;
            }

            IPinSiteConfiguration pinSiteConfiguration = channel.PinSiteConfiguration;
            yield return pinSiteConfiguration.Pin;
            yield return pinSiteConfiguration.Site;
            yield return pinSiteConfiguration.ChosenSite;
            yield return pinSiteConfiguration.IsPinSelected;
            
            if (channel is MathChannel mathChannel)
            {
                yield return mathChannel.SourceA;
                yield return mathChannel.SourceB;
            }
        }

        private void RegisterAttributeObserver()
        {
            _instrumentViewModel.Instrument.AddAttributeObserver(this);
        }

        private void UnregisterAttributeObserver()
        {
            _instrumentViewModel.Instrument.RemoveAttributeObserver(this);
        }

        #endregion
    }
}
