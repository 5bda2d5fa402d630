// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Attributes namespace.
namespace NationalInstruments.InstrumentFramework.Attributes
{
    /// <summary>Provides attributes of other instruments to the host; the plug-in provides none.</summary>
    public interface IAttributeSourceManager
    {
    }
}
