using NationalInstruments.InstrumentFramework.Scope.Triggers;
using NationalInstruments.InstrumentFramework.Debug;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// This class implements the calculated values found within the <see cref="IDeviceCapabilities"/> interface according to the composition design pattern.
    /// In this case, all calculated values are obtained from the currently active delegate device.
    /// </summary>
    internal sealed class CompositeDeviceCapabilities : BaseCompositeDeviceCapabilities<IDeviceCapabilities>, IDeviceCapabilities, IRemoteDebugAttributeAccessor
    {
        /// <summary>
        /// Holds the capabilities of the first device in the session; every capability property
        /// delegates to it, so other devices in the session never affect the values reported here.
        /// </summary>
        private readonly IDeviceCapabilities _activeDeviceCapabilities;

        /// <summary>
        /// Constructor for the class.
        /// </summary>
        /// <param name="deviceManager">The manager responsible for providing delegate device capabilities.</param>
        /// <param name="devices">Device contained in the current session.</param>
        public CompositeDeviceCapabilities(IDeviceManager deviceManager, IEnumerable<IDeviceInformation> devices) : base(deviceManager)
        {
            // Only the first device of the session is used
            _activeDeviceCapabilities = (IDeviceCapabilities)(devices.First().DeviceCapabilities);
        }

        /// <inheritdoc />
        public string ModelName
        {
            get
            {
                // The cast selects the framework-level interface's ProductName, so the scope model
                // name is the product name reported by the active device.
                return ((NationalInstruments.InstrumentFramework.IDeviceCapabilities)_activeDeviceCapabilities).ProductName;
            }
        }

        /// <inheritdoc />
        public IVerticalCapabilities DefaultVerticalCapabilities
        {
            get
            {
                return _activeDeviceCapabilities.DefaultVerticalCapabilities;
            }
        }

        /// <inheritdoc />
        public ITimingCapabilities TimingCapabilities
        {
            get
            {
                return _activeDeviceCapabilities.TimingCapabilities;
            }
        }

        /// <inheritdoc />
        public ITriggerCapabilities TriggerCapabilities
        {
            get
            {
                return _activeDeviceCapabilities.TriggerCapabilities;
            }
        }

        /// <inheritdoc />
        public IEnumerable<Event> Events
        {
            get
            {
                return _activeDeviceCapabilities.Events;
            }
        }

        /// <inheritdoc />
        public IEnumerable<string> EventDestinationTerminals
        {
            get
            {
                return _activeDeviceCapabilities.EventDestinationTerminals;
            }
        }

        /// <inheritdoc />
        public bool IsDebugSessionSupported()
        {
            // Debug sessions are never supported by this composite, and the other debug members
            // below report a matching disabled state.
            return false;
        }
        
        /// <inheritdoc />
        public bool IsDebugSessionEnabled()
        {
            return false;
        }

        /// <inheritdoc />
        public bool IsDebugSessionServerOutOfProcess()
        {
            return false;
        }

        /// <inheritdoc />
        public Task SetDebugSessionEnabledAsync(bool newValue)
        {
            // Returns an already completed task, so awaiting callers continue at once and the
            // requested value is discarded.
            return Task.FromResult<object>(null);
        }
        
        /// <inheritdoc />
        public Task SetDebugSessionServerOutOfProcessAsync(bool newValue)
        {
            // Completes at once without storing the value, so IsDebugSessionServerOutOfProcess
            // keeps returning false.
            return Task.FromResult<object>(null);
        }
    }
}
