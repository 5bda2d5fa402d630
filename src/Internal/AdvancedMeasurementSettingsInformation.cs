/*
 * Immutable pair of an OtherChannelType and a default other-channel name, both fixed at
 * construction and exposed through read-only properties.
 */
using Newtonsoft.Json.Linq;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    internal sealed class AdvancedMeasurementSettingsInformation
    {
        public AdvancedMeasurementSettingsInformation(OtherChannelType otherChannelType, string defaultOtherChannelName)
        {
            OtherChannelType = otherChannelType;
            DefaultOtherChannelName = defaultOtherChannelName;
        }

        public OtherChannelType OtherChannelType { get; }
        public string DefaultOtherChannelName { get; }
    }
}
