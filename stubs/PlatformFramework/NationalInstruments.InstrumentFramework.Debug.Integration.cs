// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Debug namespace: device identity and presence, driver factory, debug state, hardware event routing.
using System;
using System.Threading.Tasks;
using NationalInstruments.Controls;
using NationalInstruments.InstrumentFramework.Converters;

namespace NationalInstruments.InstrumentFramework.Debug
{
    public enum DevicePresence
    {
        InSystem = 0,
        Missing = 1,
    }

    /// <summary>Name and product identifier of a device.</summary>
    public sealed class DeviceIdentificationInformation : IEquatable<DeviceIdentificationInformation>
    {
        public DeviceIdentificationInformation(string name, ulong productIdentifier)
        {
            Name = name;
            ProductIdentifier = productIdentifier;
        }

        public string Name { get; }

        public ulong ProductIdentifier { get; }

        public bool Equals(DeviceIdentificationInformation other)
        {
            return other != null
                && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase)
                && ProductIdentifier == other.ProductIdentifier;
        }

        public override bool Equals(object obj) => Equals(obj as DeviceIdentificationInformation);

        public override int GetHashCode() => HashCode.Combine(Name?.ToUpperInvariant(), ProductIdentifier);

        public override string ToString() => Name + " (0x" + ProductIdentifier.ToString("X") + ")";
    }

    /// <summary>
    /// A device's driver: creates the driver operations of a session and gives the driver utility
    /// (terminals, and session operations when the utility implements them).
    /// </summary>
    public interface IDriverFactory
    {
        DriverUtility DriverUtility { get; }

        NationalInstruments.InstrumentFramework.IDriverOperations CreateDriverOperations();
    }

    public enum InstrumentDebugState
    {
        /// <summary>No debug session: the instrument runs on its own.</summary>
        Stopped = 0,
        Standalone = Stopped,
        /// <summary>A debug session has handed control to the instrument.</summary>
        Remote = 1,
        DebugControl = Remote,
    }

    /// <summary>Debug state of an instrument, from its monitor mode and the debug session's status.</summary>
    public class DebugConfiguration
    {
        public InstrumentDebugState DebugState { get; private set; } = InstrumentDebugState.Standalone;

        public event EventHandler DebugStateChanged;

        public void UpdateInstrumentDebugState(MonitorMode monitorMode, DebugStatus debugStatus)
        {
            InstrumentDebugState newState;
            if (debugStatus == DebugStatus.Offline)
            {
                newState = InstrumentDebugState.Stopped;
            }
            else if (monitorMode == MonitorMode.Off)
            {
                newState = InstrumentDebugState.Standalone;
            }
            else
            {
                newState = InstrumentDebugState.Remote;
            }

            if (newState != DebugState)
            {
                DebugState = newState;
                DebugStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>Remote debug session settings of a device.</summary>
    public interface IRemoteDebugAttributeAccessor
    {
        bool IsDebugSessionSupported();

        bool IsDebugSessionEnabled();

        bool IsDebugSessionServerOutOfProcess();

        Task SetDebugSessionEnabledAsync(bool newValue);

        Task SetDebugSessionServerOutOfProcessAsync(bool newValue);
    }

    /// <summary>Routes synchronization (hardware) events of a driver session to destination terminals.</summary>
    public interface ISynchronizationOperations<TEvent>
    {
        /// <summary>Routes the event to the terminal; "None" or an empty terminal removes the route.</summary>
        void ConfigureEventDestinationTerminal(TEvent synchronizationEvent, string destinationTerminal);

        /// <summary>The terminal the event is routed to ("None" when not routed).</summary>
        string QueryEventDestinationTerminal(TEvent synchronizationEvent);
    }
}
