// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Debug namespace: debug-capable driver
// operations and the composite device capabilities base.
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.InstrumentFramework.Debug
{
    /// <summary>Driver operations of a driver that supports debug (monitor) sessions.</summary>
    public interface IDriverOperations
    {
    }

    /// <summary>
    /// Capabilities of the instrument's devices taken together: product name of the first device, sources of all.
    /// The devices are the device manager's preferred devices, else the first device present in the system.
    /// </summary>
    public abstract class BaseCompositeDeviceCapabilities<T> : NationalInstruments.InstrumentFramework.IDeviceCapabilities
        where T : class, NationalInstruments.InstrumentFramework.IDeviceCapabilities
    {
        protected BaseCompositeDeviceCapabilities(IDeviceManager deviceManager)
        {
            Verifier.VerifyArgumentIsNotNull(deviceManager, nameof(deviceManager));
            DeviceManager = deviceManager;
        }

        public string ProductName => Devices.Select(device => device.DeviceCapabilities?.ProductName).FirstOrDefault(name => name != null) ?? string.Empty;

        public IEnumerable<string> Sources => Devices
            .SelectMany(device => device.DeviceCapabilities?.Sources ?? Enumerable.Empty<string>())
            .Distinct()
            .ToList();

        protected IDeviceManager DeviceManager { get; }

        protected IEnumerable<IDeviceInformation> Devices
        {
            get
            {
                var preferred = DeviceManager.PreferredDevices?.ToList() ?? new List<IDeviceInformation>();
                if (preferred.Any())
                {
                    return preferred;
                }

                var all = DeviceManager.DeviceIdentificationInformations.Select(DeviceManager.GetDeviceInformation).Where(device => device != null).ToList();
                var present = all.FirstOrDefault(device => device.DevicePresence == DevicePresence.InSystem) ?? all.FirstOrDefault();
                return present == null ? Enumerable.Empty<IDeviceInformation>() : new[] { present };
            }
        }
    }
}
