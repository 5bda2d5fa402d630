// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Plugins namespace: the instrument factory contract.
using NationalInstruments.InstrumentFramework.Plugin;

namespace NationalInstruments.InstrumentFramework.Plugins
{
    /// <summary>Exported by a plug-in (ExportInstrumentFactory) to create its instrument.</summary>
    public interface IInstrumentFactory
    {
        IInstrument CreateInstrument(InstrumentConstructorParameters parameters);
    }
}
