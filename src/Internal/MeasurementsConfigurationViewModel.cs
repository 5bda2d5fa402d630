using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// View model of a channel's measurements panel: one switch per measurement. It keeps the other
    /// channel of the two-channel measurements pointing at a channel that exists.
    /// </summary>
    internal sealed class MeasurementsConfigurationViewModel : BaseViewModel
    {
        private readonly IScopeChannel _channel;
        private readonly InstrumentViewModel _instrumentViewModel;

        public MeasurementsConfigurationViewModel(IScopeChannel channel, InstrumentViewModel instrumentViewModel, MeasurementSourcesViewModel measurementSourcesViewModel)
        {
            Verifier.VerifyArgumentIsNotNull(channel, nameof(channel));
            Verifier.VerifyArgumentIsNotNull(instrumentViewModel, nameof(instrumentViewModel));
            _channel = channel;
            _instrumentViewModel = instrumentViewModel;

            var measurements = new List<MeasurementItem>();
            foreach (var measurement in channel.MeasurementCollection.Measurements)
            {
                var enabled = measurement.Statistics.Enabled.CreateBooleanViewModelAttribute(instrumentViewModel.Instrument);
                foreach (IViewModelAttributeActionList attributeActionList in enabled.CreateViewModelAttributeActionLists())
                {
                    instrumentViewModel.AddAttributeActionList(attributeActionList);
                }

                measurements.Add(new MeasurementItem(measurement.Name, enabled));
            }

            Measurements = measurements;

            // Only time-domain channels can be the other channel of a measurement, so only their
            // panels follow the list of sources.
            if (channel is ITimeDomainChannel timeDomainChannel && measurementSourcesViewModel != null)
            {
                measurementSourcesViewModel.RegisterMeasurementCollectionForChannel(timeDomainChannel, this);
                RefreshSourcesForMeasurements(measurementSourcesViewModel.Sources);
            }
        }

        /// <summary>Gets the measurements of the channel, in display order.</summary>
        public IReadOnlyList<MeasurementItem> Measurements { get; }

        /// <summary>
        /// Called when the measurement sources change: a two-channel measurement whose other channel
        /// is no longer a source goes back to the default, the channel itself.
        /// </summary>
        public void RefreshSourcesForMeasurements(IReadOnlyDictionary<ITimeDomainChannel, IStringViewModelAttribute> sources)
        {
            var sourceNames = new HashSet<string>(sources.Keys.Select(source => source.Name.CurrentValue));
            var measurementsToReset = _channel.MeasurementCollection.Measurements
                .Where(measurement => measurement.ShowOtherChannelSettings && !sourceNames.Contains(measurement.OtherChannelName.CurrentValue))
                .ToList();
            if (measurementsToReset.Any())
            {
                UpdateOtherChannelNames(measurementsToReset);
            }
        }

        /// <summary>
        /// Puts the other channel of every two-channel measurement back to the default, the channel
        /// itself.
        /// </summary>
        public void ResetToDefaultMeasurementsSettings(IScopeChannel channel)
        {
            UpdateOtherChannelNames(channel.MeasurementCollection.Measurements.Where(measurement => measurement.ShowOtherChannelSettings).ToList());
            NotifyPropertyChanged(nameof(Measurements));
        }

        private void UpdateOtherChannelNames(IList<Measurement> measurements)
        {
            string defaultOtherChannelName = _channel.Name.CurrentValue;
            _instrumentViewModel.Instrument.UpdateHardwareWithAction(new UpdateAction(
                () =>
                {
                    foreach (var measurement in measurements)
                    {
                        measurement.OtherChannelName.CurrentValue = defaultOtherChannelName;
                    }
                },
                UpdateBehavior.CommitMeasurements));
        }

        /// <summary>One row of the panel: the measurement's name and its on/off switch.</summary>
        internal sealed class MeasurementItem
        {
            public MeasurementItem(string name, IBooleanViewModelAttribute enabled)
            {
                Name = name;
                Enabled = enabled;
            }

            public string Name { get; }

            public IBooleanViewModelAttribute Enabled { get; }
        }
    }
}
