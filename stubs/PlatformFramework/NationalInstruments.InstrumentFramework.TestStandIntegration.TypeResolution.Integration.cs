// Stand-in for the host framework's NationalInstruments.InstrumentFramework.TestStandIntegration.TypeResolution namespace: device bus types.
namespace NationalInstruments.InstrumentFramework.TestStandIntegration.TypeResolution
{
    /// <summary>The bus a device is connected through.</summary>
    public enum BusType
    {
        Unknown = 0,
        PxiExpress = 1,
        Pci = 2,
        Usb = 3,
        Ethernet = 4,
        Camera = 5,
        Simulated = 6,
    }
}
