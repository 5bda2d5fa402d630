// Stand-in for the host framework's NationalInstruments.InstrumentFramework namespace: device manager and device information, pin map service, terminals, resource URIs.
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.InstrumentFramework.Debug;
using NationalInstruments.InstrumentFramework.InterfaceUtilities;
using NationalInstruments.InstrumentFramework.TestStandIntegration.TypeResolution;

namespace NationalInstruments.InstrumentFramework
{
    /// <summary>What the host knows of one device.</summary>
    public interface IDeviceInformation
    {
        string Name { get; }

        string ModelName { get; }

        ulong ProductIdentifier { get; }

        BusType BusType { get; }

        DevicePresence DevicePresence { get; }

        bool IsSimulated { get; }

        IDeviceCapabilities DeviceCapabilities { get; }
    }

    /// <summary>Lists the devices of the system and the ones the user prefers for an instrument.</summary>
    public interface IDeviceManager
    {
        IEnumerable<DeviceIdentificationInformation> DeviceIdentificationInformations { get; }

        IEnumerable<IDeviceInformation> PreferredDevices { get; }

        IDeviceInformation GetDeviceInformation(DeviceIdentificationInformation deviceIdentificationInformation);

        IDeviceInformation GetDeviceInformation(string deviceName);
    }

    /// <summary>Plain device description a device stand-in can hand to the device manager.</summary>
    public class DeviceInformation : IDeviceInformation
    {
        public DeviceInformation(string name, string modelName, ulong productIdentifier, IDeviceCapabilities deviceCapabilities)
        {
            Name = name;
            ModelName = modelName;
            ProductIdentifier = productIdentifier;
            DeviceCapabilities = deviceCapabilities;
        }

        public string Name { get; set; }

        public string ModelName { get; set; }

        public ulong ProductIdentifier { get; set; }

        public BusType BusType { get; set; } = BusType.PxiExpress;

        public DevicePresence DevicePresence { get; set; } = DevicePresence.InSystem;

        public bool IsSimulated { get; set; }

        public IDeviceCapabilities DeviceCapabilities { get; set; }

        public override string ToString() => Name;
    }

    /// <summary>The host's device list: devices are added and removed; preferred devices are chosen by name.</summary>
    public class DeviceManager : IDeviceManager
    {
        private readonly List<IDeviceInformation> _devices = new List<IDeviceInformation>();
        private readonly List<string> _preferredDeviceNames = new List<string>();

        public DeviceManager()
        {
        }

        public DeviceManager(IEnumerable<IDeviceInformation> devices)
        {
            _devices.AddRange(devices);
        }

        public IReadOnlyList<IDeviceInformation> Devices => _devices.ToList();

        public IEnumerable<DeviceIdentificationInformation> DeviceIdentificationInformations =>
            _devices.Select(device => new DeviceIdentificationInformation(device.Name, device.ProductIdentifier)).ToList();

        public IEnumerable<IDeviceInformation> PreferredDevices =>
            _preferredDeviceNames.Select(GetDeviceInformation).Where(device => device != null).ToList();

        /// <summary>Chooses the devices an instrument is created for; unknown names are ignored.</summary>
        public void SetPreferredDevices(IEnumerable<string> deviceNames)
        {
            _preferredDeviceNames.Clear();
            _preferredDeviceNames.AddRange(deviceNames ?? Enumerable.Empty<string>());
        }

        public IDeviceInformation GetDeviceInformation(DeviceIdentificationInformation deviceIdentificationInformation)
        {
            return deviceIdentificationInformation == null ? null : GetDeviceInformation(deviceIdentificationInformation.Name);
        }

        public IDeviceInformation GetDeviceInformation(string deviceName)
        {
            return _devices.FirstOrDefault(device => string.Equals(device.Name, deviceName, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>Digital (trigger) sources; a channel mapped to no site counts as mapped to all sites.</summary>
    public interface IDigitalSource
    {
        const int AllMappedSitesPseudoSite = -1;
    }

    /// <summary>Lists the terminals a driver session can route to.</summary>
    public interface ITerminalsInformation
    {
        IEnumerable<string> GetAvailableTerminals();
    }

    /// <summary>Fixed list of terminals.</summary>
    public sealed class TerminalsInformation : ITerminalsInformation
    {
        private readonly IReadOnlyList<string> _terminals;

        public TerminalsInformation(IEnumerable<string> terminals)
        {
            _terminals = (terminals ?? Enumerable.Empty<string>()).ToList();
        }

        public IEnumerable<string> GetAvailableTerminals() => _terminals;
    }

    /// <summary>The pin map of the system: which instrument channel each pin and site connects to.</summary>
    public interface IPinMapService
    {
        bool FileIsValid { get; }

        IReadOnlyList<IConnection> Connections { get; }

        IReadOnlyList<int> Sites { get; }

        event EventHandler PinMapChanged;
    }

    public static class ResourceHelpers
    {
        /// <summary>Application-relative pack URI of a resource in the assembly of the given type.</summary>
        public static Uri MakeResourceUri(Type type, string name)
        {
            Verifier.VerifyArgumentIsNotNull(type, nameof(type));
            Verifier.VerifyArgumentIsNotNullOrEmpty(name, nameof(name));
            var assemblyName = type.Assembly.GetName().Name;
            return new Uri("/" + assemblyName + ";component/" + name.TrimStart('/'), UriKind.Relative);
        }
    }
}
