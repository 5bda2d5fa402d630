// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Plugins namespace: channel expansion support of an instrument factory.
namespace NationalInstruments.InstrumentFramework.Plugins
{
    public enum ExpansionSupportType
    {
        None,
        Auto
    }
}
