using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// A null implementation of IScopeOverrideFeatureSet that provides no overrides to default gating or
    /// acquisition modes.
    /// </summary>
    internal sealed class NullOverrideFeatureSet : IScopeOverrideFeatureSet
    {
        /// <summary>
        /// Gating mode is never overridden.
        /// </summary>
        public Gating? GatingModeToFilter => null;

        /// <summary>
        /// No acquisition modes are overridden.
        /// </summary>
        public IEnumerable<AcquisitionMode> AcquisitionModesToFilter => Enumerable.Empty<AcquisitionMode>();
    }
}
