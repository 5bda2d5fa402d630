using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Scope.Internal.TestStandIntegration;
using NationalInstruments.InstrumentFramework.TestStandIntegration;
using NationalInstruments.PinMap;
using NationalInstruments.Semiconductor.Specifications;
using NationalInstruments.SoftwareFrontPanel.SemiconductorModule;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Exports scope session settings and driver configuration to TestStand through the shared base
    /// operations.
    /// </summary>
    internal sealed class TestStandIntegrationOperations : BaseTestStandIntegrationOperations<InstrumentMemento, IDriverOperations>
    {
        public TestStandIntegrationOperations(InstrumentMemento memento, IDriverOperations driverOperations)
            : base(memento, driverOperations)
        {
        }

        protected override IEnumerable<TestStandDriverConfiguration> OnCollectDriverConfigurations(
            TestStandPinCentricExportParameters parameters,
            IReadOnlyDictionary<string, IEnumerable<string>> pinsToExportByChannelSource)
        {
            // Single() throws unless the base class returns exactly one configuration; this
            // override depends on that.
            var configurations = base.OnCollectDriverConfigurations(parameters, pinsToExportByChannelSource);

            return TestStandScopeDriverConfigurationHelper
                .Build(Memento, pinsToExportByChannelSource, configurations.Single())
                .ToEnumerable();
        }

        protected override IEnumerable<IAttributeDisplayInformation> CollectSessionAttributesForTestStandExport()
        {
            // The attributes are added in a fixed order: timing, trigger, probe compensation, then
            // hardware events.
            var sessionAttributes = new List<IAttributeDisplayInformation>();

            sessionAttributes.AddRange(Memento.Timing.CollectAttributesForTestStandExport());
            sessionAttributes.AddRange(Memento.TriggerSettings.CollectAttributesForTestStandExport());

            sessionAttributes.Add(
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(
                    Memento.EnableProbeCompensation.CurrentValueAsString,
                    Scope.Resources.Strings.ProbeCompensation));

            sessionAttributes.AddRange(
                Memento.EventsConfiguration.CollectAttributesForTestStandExport(
                    Constants.OrderedHardwareEvents, string.Empty));

            return sessionAttributes;
        }

        /// <summary>
        /// Check whether all two-channel measurements are valid for export.
        /// A measurement is valid for export if neither of its source channels are assigned to more than
        /// one mapped site and they are mapped to different sites. The measurement source is either a dropdown
        /// list of available channels mapped to the same instrument (if the second source is "On Another Channel"),
        /// or the dropdown of available channels (if the second source is "On Reference Waveform").
        /// For now, minimal effort has been made to check that an "On Reference Waveform" source channel is assigned
        /// to sites other than those that the measurement channel is assigned to.
        /// </summary>
        /// <returns>A tuple of whether the export is valid and, if not, a reason why it is invalid.</returns>
        private (bool, string) CanExportChannelMeasurementsToTestStand()
        {
            // Without a valid pin map there are no sites to compare, so export is allowed.
            if (!Memento.PinMapService.FileIsValid)
            {
                return (true, string.Empty);
            }

            var twoChannelMeasurements = FindAllTwoChannelMeasurements();

            // Returns at the first incompatible measurement, so only one error is reported.
            foreach (var (measurement, source) in twoChannelMeasurements)
            {
                if (IsOtherSourceSiteIncompatible(measurement, source))
                {
                    return (false, Scope.Resources.Strings.MeasurementSourcesInDifferentSitesExportError);
                }
            }

            return (true, string.Empty);
        }

        private IEnumerable<(Measurement Measurement, IScopeChannel Channel)> FindAllTwoChannelMeasurements()
        {
            // Only channels that match the user filter and are scope channels are checked.
            var measurements = Memento.Channels.Where(x => x.MatchesUserFilter).OfType<IScopeChannel>()
                .SelectMany(x => x.MeasurementCollection.Measurements.Select(m => (Measurement: m, Channel: x)));

            return measurements.Where(x => x.Measurement.ShowOtherChannelSettings);
        }

        // Passing both measurement and the scope channel is intentional
        // as the measurement object contains the source channel information
        // while the scope channel contains the time domain channel information
        // with site configurations
        private bool IsOtherSourceSiteIncompatible(Measurement measurement, IScopeChannel source)
        {
            string otherChannelName = measurement.OtherChannelName.CurrentValue;

            var otherSource = Memento.Channels.OfType<ITimeDomainChannel>().FirstOrDefault(x => x.Name.CurrentValue == otherChannelName);
            // An other-channel name that matches no time domain channel is not treated as
            // incompatible.
            return otherSource is not null && !source.IsOtherSourceSiteCompatible(otherSource);
        }

        private IDeviceInformation GetDeviceInformation(string device)
        {
            return DeviceManager.GetDeviceInformation(device);
        }
    }
}
