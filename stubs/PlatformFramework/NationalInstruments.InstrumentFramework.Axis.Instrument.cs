// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Axis namespace: axis scale kind.
namespace NationalInstruments.InstrumentFramework.Axis
{
    /// <summary>Scale of a frequency axis.</summary>
    public enum ScaleKind
    {
        Linear,
        Logarithmic,
    }
}
