using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework.Scope
{
    /// <summary>An IScopeOverrideFeatureSet interface which defines the feature set for the the data driven based drivers.</summary>
    public interface IScopeOverrideFeatureSet
    {
        /// <summary>Gets an enum representing the measurement gating mode to filter.</summary>
        Gating? GatingModeToFilter { get; }

        /// <summary>Gets an IEnumerable&lt;AcquisitionMode&gt; to be filtered from the Acquisition modes mentioned in the device xaml file.</summary>
        IEnumerable<AcquisitionMode> AcquisitionModesToFilter { get; }
    }
}
