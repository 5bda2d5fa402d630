// Stand-in for the scope driver's factory: creates the driver operations of the simulated scopes, and lets another program open a session.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Graphs.Internal;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.Semiconductor.Specifications;

namespace Scope.SimulatedDevice
{
    /// <summary>The driver factory the host hands to the plug-in (InstrumentConstructorParameters.DriverFactory).</summary>
    public sealed class SimulatedDriverFactory : DriverFactory
    {
        public SimulatedDriverFactory(IDeviceManager deviceManager)
            : base(new SimulatedDriverUtility(deviceManager))
        {
            Verifier.VerifyArgumentIsNotNull(deviceManager, nameof(deviceManager));
            DeviceManager = deviceManager;
        }

        public IDeviceManager DeviceManager { get; }

        public override IDriverOperations CreateDriverOperations() => new SimulatedDriverOperations(DeviceManager);

        /// <summary>
        /// Another program opens a session on the devices of the resource name ("Dev1" or "Dev1,Dev2") and configures it
        /// through the returned driver operations; CloseSession ends it. While it is open, the plug-in's driver on those
        /// devices shares it: it reads (monitor) and writes (control) that session's settings.
        /// </summary>
        public SimulatedDriverOperations OpenExternalSession(string resourceName)
        {
            var operations = new SimulatedDriverOperations(DeviceManager);
            operations.OpenExternal(resourceName);
            return operations;
        }
    }

    /// <summary>The driver utility: the trigger terminals of the simulated devices; it also offers the (memberless) session operations.</summary>
    public sealed class SimulatedDriverUtility : DriverUtility, ITerminalsInformation, ISessionOperations
    {
        private readonly IDeviceManager _deviceManager;

        public SimulatedDriverUtility(IDeviceManager deviceManager)
        {
            _deviceManager = deviceManager;
        }

        public override ITerminalsInformation TerminalsInformation => this;

        public IEnumerable<string> GetAvailableTerminals()
        {
            return _deviceManager.DeviceIdentificationInformations
                .Select(_deviceManager.GetDeviceInformation)
                .OfType<SimulatedScopeDevice>()
                .SelectMany(device => TriggerCapabilities.DigitalTerminals.Select(terminal => "/" + device.Name + "/" + terminal))
                .ToList();
        }
    }
}
