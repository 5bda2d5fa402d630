// Stand-in for the host framework's NationalInstruments.Core namespace: usage logging, hash helpers, code readiness, extension marker.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.Core
{
    /// <summary>How far a feature is released; document type exports carry it.</summary>
    public enum CodeReadiness
    {
        Release = 0,
        Preview = 1,
        Development = 2,
    }

    /// <summary>Marks a plug-in class as an extension of the given type.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class ExtensionAttribute : Attribute
    {
        public Type Type { get; set; }
    }

    public static class HashCodeHelper
    {
        public static int CombineHashCodes(int first, int second)
        {
            unchecked
            {
                return ((first << 5) + first) ^ second;
            }
        }
    }

    /// <summary>One usage record: counters have no metadata, usage logs carry key, metadata and id.</summary>
    public sealed class UsageLogEntry
    {
        public UsageLogEntry(string key, IDictionary<string, object> metadata, string uid)
        {
            Key = key;
            Metadata = metadata == null ? new Dictionary<string, object>() : new Dictionary<string, object>(metadata);
            Uid = uid;
        }

        public string Key { get; }

        public IReadOnlyDictionary<string, object> Metadata { get; }

        public string Uid { get; }

        public override string ToString()
        {
            var metadata = string.Join(", ", Metadata.Select(pair => pair.Key + "=" + pair.Value));
            return metadata.Length == 0 ? Key : Key + " {" + metadata + "}";
        }
    }

    /// <summary>The host's usage log (product-improvement telemetry): keeps counters and usage records the host can read.</summary>
    public sealed class CoreEventSource
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, int> _usageCounts = new Dictionary<string, int>();
        private readonly List<UsageLogEntry> _entries = new List<UsageLogEntry>();

        public static CoreEventSource Log { get; } = new CoreEventSource();

        public void RecordUsageCount(string key)
        {
            lock (_lock)
            {
                _usageCounts.TryGetValue(key, out var count);
                _usageCounts[key] = count + 1;
                _entries.Add(new UsageLogEntry(key, null, null));
            }
        }

        public void LogUsage(string key, IDictionary<string, object> metadata, string uid)
        {
            lock (_lock)
            {
                _entries.Add(new UsageLogEntry(key, metadata, uid));
            }
        }

        public IReadOnlyList<UsageLogEntry> Entries
        {
            get
            {
                lock (_lock)
                {
                    return _entries.ToList();
                }
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                _usageCounts.Clear();
                _entries.Clear();
            }
        }
    }
}
