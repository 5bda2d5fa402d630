using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.ProjectExplorer;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.InstrumentFramework.Scope.SourceModel
{
    /// <summary>
    /// Defines the project item info factory for the unified task.
    /// </summary>
    [ExportEnvoyServiceFactory(typeof(IProjectItemInfo))]
    [BindsToModelDefinitionType(UnifiedTaskDocumentType.ModelIdentifier)]
    [ProvidedInterface(typeof(IProjectItemProvideContextMenuItems))]
    public sealed class UnifiedTaskProjectItemInfoFactory : BaseUnifiedTaskProjectItemInfoFactory
    {
    }
}
