// Stand-in for the host framework's NationalInstruments.Controls.Primitives namespace: a channel's pin and site configuration.
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.InterfaceUtilities;
using NationalInstruments.Shell;

namespace NationalInstruments.Controls.Primitives
{
    /// <summary>
    /// Follows the pin map for one channel: the connections that match the channel give its sites; the chosen site
    /// (site filter) selects the pin and site shown for the channel.
    /// </summary>
    public sealed class PinSiteConfiguration : IPinSiteConfiguration
    {
        private readonly BaseChannel _channel;
        private readonly IPinMapService _pinMapService;

        public PinSiteConfiguration(BaseChannel channel, IPinMapService pinMapService, int chosenSite)
        {
            Verifier.VerifyArgumentIsNotNull(channel, nameof(channel));
            _channel = channel;
            _pinMapService = pinMapService;
            ChosenSite = AttributeFactory.CreateIntegerAttribute(
                AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.Unsynchronized,
                new HelpSource("PinSiteConfiguration.ChosenSite"),
                UnitsFactory.CreateMetricUnits(Units.None),
                -1,
                int.MaxValue,
                chosenSite);
            Site = AttributeFactory.CreateIntegerAttribute(
                AttributeAccessBehavior.AlwaysReadOnly,
                UpdateBehavior.Unsynchronized,
                new HelpSource("PinSiteConfiguration.Site"),
                UnitsFactory.CreateMetricUnits(Units.None),
                -1,
                int.MaxValue,
                -1);
            Pin = AttributeFactory.CreateStringAttribute(
                AttributeAccessBehavior.AlwaysReadOnly,
                UpdateBehavior.Unsynchronized,
                new HelpSource("PinSiteConfiguration.Pin"),
                string.Empty);
            IsPinSelected = AttributeFactory.CreateBooleanAttribute(
                AttributeAccessBehavior.AlwaysReadOnly,
                UpdateBehavior.Unsynchronized,
                new HelpSource("PinSiteConfiguration.IsPinSelected"),
                initialValue: false);
            if (_pinMapService != null)
            {
                _pinMapService.PinMapChanged += (sender, e) => Refresh();
            }

            Refresh();
        }

        public IIntegerAttribute ChosenSite { get; }

        public IIntegerAttribute Site { get; }

        public IStringAttribute Pin { get; }

        public IBooleanAttribute IsPinSelected { get; }

        public IReadOnlyDictionary<int, IConnection> MappedConnections
        {
            get
            {
                var mapped = new SortedDictionary<int, IConnection>();
                if (_pinMapService != null && _pinMapService.FileIsValid)
                {
                    foreach (var connection in _pinMapService.Connections.Where(_channel.MatchesPinMapConnection))
                    {
                        if (!mapped.ContainsKey(connection.Site))
                        {
                            mapped.Add(connection.Site, connection);
                        }
                    }
                }

                return mapped;
            }
        }

        public bool MappedToCurrentlySelectedSite => MappedConnections.ContainsKey((int)ChosenSite.CurrentValue);

        public string PinSiteName
        {
            get
            {
                Refresh();
                if (string.IsNullOrEmpty(Pin.CurrentValue))
                {
                    return _channel.Source?.CurrentValue ?? string.Empty;
                }

                return Site.CurrentValue < 0 ? Pin.CurrentValue : Pin.CurrentValue + "/site" + Site.CurrentValue;
            }
        }

        /// <summary>Takes the site chosen in the host's site filter and shows the channel's pin on that site.</summary>
        public void UpdateChosenSite(int chosenSite)
        {
            ChosenSite.CurrentValue = chosenSite;
            Refresh();
        }

        /// <summary>Reads the pin map again: pin and site of the chosen site, else of the first mapped site.</summary>
        public void Refresh()
        {
            var mapped = MappedConnections;
            IConnection connection = null;
            if (mapped.Count > 0 && !mapped.TryGetValue((int)ChosenSite.CurrentValue, out connection))
            {
                connection = mapped.Values.First();
            }

            Pin.CurrentValue = connection?.Pin ?? string.Empty;
            Site.CurrentValue = connection?.Site ?? -1;
            IsPinSelected.CurrentValue = connection != null && MappedToCurrentlySelectedSite;
        }

        public PinSiteConfiguration Duplicate()
        {
            return new PinSiteConfiguration(_channel, _pinMapService, (int)ChosenSite.CurrentValue);
        }

        public IEnumerable<IAttribute> GetAttributesCausingLayoutChange()
        {
            return new IAttribute[] { ChosenSite, Site, Pin, IsPinSelected };
        }
    }
}
