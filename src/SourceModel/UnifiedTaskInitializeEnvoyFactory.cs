using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.InstrumentFramework.Scope.SourceModel
{
    /// <summary>
    /// Defines an envoy to initialize a scope unified task document.
    /// </summary>
    [ExportEnvoyServiceFactory(typeof(IInitializeEnvoy))]
    [BindsToModelDefinitionType(UnifiedTaskDocumentType.ModelIdentifier)]
    public sealed class UnifiedTaskInitializeEnvoyFactory : BaseUnifiedTaskInitializeEnvoyFactory
    {
    }
}
