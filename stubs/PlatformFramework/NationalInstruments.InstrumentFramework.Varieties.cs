// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Varieties namespace: channel expansion (several devices in one session).
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.InstrumentFramework.Varieties
{
    public static class ChannelExpansionUtility
    {
        /// <summary>The device names of a session resource name ("Dev1,Dev2" or "Dev1/0:3,Dev2/0").</summary>
        public static IEnumerable<string> GetDevicesFromResourceName(string resourceName)
        {
            if (string.IsNullOrWhiteSpace(resourceName))
            {
                return Enumerable.Empty<string>();
            }

            return resourceName
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => part.Trim().TrimStart('/'))
                .Select(part => part.Contains('/') ? part.Substring(0, part.IndexOf('/')) : part)
                .Where(part => part.Length > 0)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
    }
}
