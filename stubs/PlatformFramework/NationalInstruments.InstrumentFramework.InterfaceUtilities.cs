// Stand-in for the host framework's NationalInstruments.InstrumentFramework.InterfaceUtilities namespace: pin map connections.
namespace NationalInstruments.InstrumentFramework.InterfaceUtilities
{
    /// <summary>An instrument named in a pin map (device name and instrument type).</summary>
    public sealed class PinMapInstrument
    {
        public PinMapInstrument(string name, string instrumentType)
        {
            Name = name;
            InstrumentType = instrumentType;
        }

        public string Name { get; }

        public string InstrumentType { get; }
    }

    /// <summary>One pin map connection: a pin on a site wired to a channel of an instrument.</summary>
    public interface IConnection
    {
        string Pin { get; }

        int Site { get; }

        string Channel { get; }

        PinMapInstrument Instrument { get; }
    }

    public sealed class Connection : IConnection
    {
        public Connection(string pin, int site, PinMapInstrument instrument, string channel)
        {
            Pin = pin;
            Site = site;
            Instrument = instrument;
            Channel = channel;
        }

        public string Pin { get; }

        public int Site { get; }

        public string Channel { get; }

        public PinMapInstrument Instrument { get; }

        public override string ToString() => Pin + "/site" + Site + " -> " + Instrument?.Name + "/" + Channel;
    }
}
