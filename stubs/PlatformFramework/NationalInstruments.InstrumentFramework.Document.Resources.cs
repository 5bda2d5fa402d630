// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Document.Resources namespace: document strings (resource keys of document exports).
namespace NationalInstruments.InstrumentFramework.Document.Resources
{
    /// <summary>Document strings; exports name the class and a property name as a resource key (e.g. FileExtensionName).</summary>
    public class Strings
    {
        public static string FileExtensionName => "Instrument Settings File";
    }
}
