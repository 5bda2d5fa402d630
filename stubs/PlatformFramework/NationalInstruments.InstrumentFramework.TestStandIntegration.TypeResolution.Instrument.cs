// Stand-in for the host framework's NationalInstruments.InstrumentFramework.TestStandIntegration.TypeResolution namespace: view types.
using System;

namespace NationalInstruments.InstrumentFramework.TestStandIntegration.TypeResolution
{
    /// <summary>Views in which an instrument can be shown.</summary>
    [Flags]
    public enum ViewType
    {
        None = 0,
        Designer = 1,
        Runtime = 2,
    }
}
