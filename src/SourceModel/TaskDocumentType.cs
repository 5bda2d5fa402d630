using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.InstrumentFramework.Scope.SourceModel
{
    /// <summary>
    /// Defines an old-style Scope task document. Should only be used for settings import.
    /// </summary>
    [ExportDocumentType(typeof(Resources.Strings), InstrumentPorts.ModelIdentifier, null,
        "pack://application:,,,/NationalInstruments.InstrumentFramework.Scope.Plugin;component/resources/images/scope_16x16.png",
        "pack://application:,,,/NationalInstruments.InstrumentFramework.Scope.Plugin;component/resources/images/scope_32x32.png",
        "", false, default(UserAddableState), true, 0.141, true,
        "pack://application:,,,/NationalInstruments.InstrumentFramework.Scope.Plugin;component/resources/images/scope_16x16.png",
        "pack://application:,,,/NationalInstruments.InstrumentFramework.Scope.Plugin;component/resources/images/scope_32x32.png",
        false, default(CodeReadiness), null, false, default(CodeReadiness))]
    public sealed class TaskDocumentType : BaseNonFileBackedTaskDocumentType
    {
    }
}
