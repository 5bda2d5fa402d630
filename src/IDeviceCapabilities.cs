using NationalInstruments.InstrumentFramework.Debug;
using NationalInstruments.InstrumentFramework.Scope.Triggers;
using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework.Scope
{
    /// <summary>
    /// <para>An IDeviceCapabilities interface.</para>
    /// <para>Methods and properties defined in this interface define valid ranges of settings for a particular module.</para>
    /// </summary>
    public interface IDeviceCapabilities : NationalInstruments.InstrumentFramework.IDeviceCapabilities, IRemoteDebugAttributeAccessor
    {
        /// <summary>
        /// Gets IDefaultVerticalCapabilities interface.
        /// </summary>
        IVerticalCapabilities DefaultVerticalCapabilities { get; }

        /// <summary>
        /// Gets ITimingCapabilities interface.
        /// </summary>
        ITimingCapabilities TimingCapabilities { get; }

        /// <summary>
        /// Gets ITriggerCapabilities interface.
        /// </summary>
        ITriggerCapabilities TriggerCapabilities { get; }

        /// <summary>
        /// Events exposed by this driver
        /// </summary>
        IEnumerable<Event> Events { get; }

        /// <summary>
        /// Valid destinations for events for use in synchronization
        /// </summary>
        IEnumerable<string> EventDestinationTerminals { get; }
    }
}
