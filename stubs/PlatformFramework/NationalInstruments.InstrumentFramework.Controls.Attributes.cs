// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Controls namespace: view-model attribute options.
using System;

namespace NationalInstruments.InstrumentFramework.Controls
{
    [Flags]
    public enum ViewModelAttributeOptions
    {
        None = 0,
        HideLabel = 1,
        /// <summary>The view shows the value once and does not follow changes.</summary>
        NoBinding = 2
    }
}
