// Stand-in for the host framework's NationalInstruments.InstrumentFramework.WorkSequencing namespace: the host's shared composition access.
using System.Linq;
using NationalInstruments.Composition;

namespace NationalInstruments.InstrumentFramework.WorkSequencing
{
    /// <summary>The running host: its composition container, set by the host program at start.</summary>
    public static class Host
    {
        public static ICompositionHost CompositionHost { get; set; }

        /// <summary>The first exported value of the contract type, or the default when none is exported.</summary>
        public static T GetSharedExportedValueOrDefault<T>()
        {
            var host = CompositionHost;
            return host == null ? default(T) : host.GetExportedValues<T>().FirstOrDefault();
        }
    }
}
