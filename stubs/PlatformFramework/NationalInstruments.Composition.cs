// Stand-in for the host framework's NationalInstruments.Composition namespace: the composition (MEF) host.
using System.Collections.Generic;

namespace NationalInstruments.Composition
{
    /// <summary>The host's composition container: gives the exported values of a contract type.</summary>
    public interface ICompositionHost
    {
        IEnumerable<T> GetExportedValues<T>();
    }
}
