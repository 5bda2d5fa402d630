using System.Collections.Generic;
using System.Linq;
using NationalInstruments.InstrumentFramework.Converters;

namespace NationalInstruments.InstrumentFramework.Scope.Triggers.Internal
{
    /// <summary>
    /// Helpers that rename the device part of trigger sources ("Dev1/0") when a device is renamed.
    /// </summary>
    internal static class TriggerConfigurationUtilities
    {
        /// <summary>
        /// Renames the device in every supported source and in the current value of the attribute.
        /// Returns false, leaving the attribute untouched, when no source names the old device.
        /// </summary>
        public static bool TryUpdateTriggerSourceAttributeForRenamedDevice(IEnumAttribute<string> triggerSourceAttribute, string oldDeviceName, string newDeviceName)
        {
            var oldTriggerSources = triggerSourceAttribute.SupportedEnumValueInformationPairs;
            var newCurrentSource = UpdateTriggerSourceForNewName(triggerSourceAttribute.CurrentValue, oldDeviceName, newDeviceName);
            if (newCurrentSource == triggerSourceAttribute.CurrentValue
                && oldTriggerSources.Keys.All(source => UpdateTriggerSourceForNewName(source, oldDeviceName, newDeviceName) == source))
            {
                return false;
            }

            var newTriggerSources = new Dictionary<string, IEnumValueInformation>();
            foreach (KeyValuePair<string, IEnumValueInformation> pair in oldTriggerSources)
            {
                newTriggerSources.Add(
                    UpdateTriggerSourceForNewName(pair.Key, oldDeviceName, newDeviceName),
                    new EnumValueInformation
                    {
                        Enabled = pair.Value.Enabled,
                        ValueAsString = UpdateTriggerSourceForNewName(pair.Value.ValueAsString, oldDeviceName, newDeviceName)
                    });
            }

            triggerSourceAttribute.UpdateSupportedEnumValueInformationPairsAndValue(newTriggerSources, newCurrentSource);
            return true;
        }

        /// <summary>
        /// Only the device segment (the first, after a leading '/' for terminals) is compared to the old device name: with
        /// old "Dev1" and new "Scope2", "Dev1/0" becomes "Scope2/0" and "/Dev1/PFI0" "/Scope2/PFI0". Sources without a slash are returned unchanged.
        /// </summary>
        public static string UpdateTriggerSourceForNewName(string source, string oldDeviceName, string newDeviceName)
        {
            if (source == null || !source.Contains('/'))
            {
                return source;
            }

            string[] segments = source.Split('/');
            int device = segments[0].Length == 0 ? 1 : 0;
            if (segments[device] != oldDeviceName)
            {
                return source;
            }

            segments[device] = newDeviceName;
            return string.Join("/", segments);
        }
    }
}
