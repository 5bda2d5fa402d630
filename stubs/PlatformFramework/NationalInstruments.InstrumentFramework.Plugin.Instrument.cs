// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Plugin namespace: what an instrument is created from.
using System.Collections.Generic;
using NationalInstruments.Composition;
using NationalInstruments.Controls;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Debug;

namespace NationalInstruments.InstrumentFramework.Plugin
{
    /// <summary>Everything the host hands to a new instrument: devices, driver, notifications and services.</summary>
    public class InstrumentConstructorParameters
    {
        public InstrumentConstructorParameters(
            IDeviceManager deviceManager,
            IDriverFactory driverFactory,
            IInstrumentNotificationCollection notificationCollection = null)
        {
            Verifier.VerifyArgumentIsNotNull(deviceManager, nameof(deviceManager));
            Verifier.VerifyArgumentIsNotNull(driverFactory, nameof(driverFactory));
            DeviceManager = deviceManager;
            DriverFactory = driverFactory;
            NotificationCollection = notificationCollection ?? new InstrumentNotificationCollection();
        }

        public IDeviceManager DeviceManager { get; }

        /// <summary>Creates the driver of the instrument's devices (which implements the plug-in's driver operations interface).</summary>
        public IDriverFactory DriverFactory { get; }

        public IInstrumentNotificationCollection NotificationCollection { get; }

        /// <summary>The devices the instrument was saved with (its preferred devices); empty for a new instrument.</summary>
        public DeviceListInformation DeviceListInformation { get; set; }

        public IDriverAttributeFactory DriverAttributeFactory { get; set; }

        public IWorkSequencer WorkSequencer { get; set; }

        public ICompositionHost CompositionHost { get; set; }

        /// <summary>Services the instrument answers in QueryService (e.g. the pin map service).</summary>
        public IList<object> Services { get; } = new List<object>();
    }
}
