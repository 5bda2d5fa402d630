// Stand-in for the host framework's NationalInstruments.Collections namespace: the instrument operations contract.
using System.Collections.Generic;
using NationalInstruments.Controls;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Converters;

namespace NationalInstruments.Collections
{
    /// <summary>What the host's instrument calls on the instrument operations.</summary>
    public interface IInstrumentOperations<TMemento, TDriverOperations>
    {
        TDriverOperations DriverOperations { get; }

        void Start(TMemento instrumentMemento);

        void Stop(TMemento instrumentMemento);

        void Close(TMemento instrumentMemento);

        void QueryConfiguration(TMemento instrumentMemento);

        void UpdateImmediateAttributes(TMemento instrumentMemento, IEnumerable<IAttribute> changedImmediateDriverAttributes);

        bool ShouldClearConfiguration(IUpdateInformation updateInformation);

        /// <summary>Writes the configuration to the driver (PreUpdateInstrumentConfiguration, then UpdateInstrumentConfiguration).</summary>
        void UpdateConfiguration(TMemento instrumentMemento, IUpdateInformation updateInformation, SessionType sessionType);

        /// <summary>Follows a monitor mode or debug status change (ChangeInstrumentMonitorMode).</summary>
        void ChangeMonitorMode(TMemento instrumentMemento, IUpdateInformation updateInformation);

        void ResetStatistics(TMemento instrumentMemento);
    }
}
