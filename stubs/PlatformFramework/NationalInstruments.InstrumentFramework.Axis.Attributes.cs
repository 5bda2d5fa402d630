// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Axis namespace: axis scale kinds.
namespace NationalInstruments.InstrumentFramework.Axis
{
    public enum RangeScaleKind
    {
        Linear,
        LogarithmBase10
    }
}
