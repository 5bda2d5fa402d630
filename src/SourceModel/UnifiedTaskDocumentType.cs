/*
 * Registers the unified Scope task document and its ".sfp" file type with the host through a
 * single export attribute. The attribute is fed by the private constants below.
 * DefaultSoftFrontPanel returns InstrumentPorts.ModelIdentifier, the same identifier that the
 * old-style TaskDocumentType and the soft front panel use.
 */
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Document.Resources;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.Shell;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.InstrumentFramework.Scope.SourceModel
{
    /// <summary>
    /// Defines a unified Scope task document.
    /// </summary>
    [ExportDocumentAndFileType(ModelIdentifier, typeof(Resources.Strings), NameResourceKey, typeof(Resources.Strings), FileNameResourceKey,
        typeof(Document.Resources.Strings), nameof(Document.Resources.Strings.FileExtensionName), NameResourceKey, ".sfp",
        null, false, "{1}", 0.141, "", true, true, "openDocument {0}",
        SmallImageUri, LargeImageUri, "", true, default(UserAddableState), true, true,
        SmallImageUri, LargeImageUri, false, false, default(CodeReadiness), null, default(CodeReadiness), true, false)]
    public sealed class UnifiedTaskDocumentType : BaseUnifiedTaskDocumentType
    {
        /// <summary>
        /// Type identifier for a Scope unified task document.
        /// </summary>
        public const string ModelIdentifier = "NationalInstruments.InstrumentFramework.Scope.SourceModel.UnifiedTaskDocumentType";
        /// <summary>
        /// Key into Resources.Strings for the display name; the attribute also passes it as the
        /// name key for the file-extension entry.
        /// </summary>
        private const string NameResourceKey = "Oscilloscope";
        /// <summary>
        /// Key into Resources.Strings passed alongside the file-name resource type in the
        /// attribute.
        /// </summary>
        private const string FileNameResourceKey = "ScopeDefaultFileName";
        /// <summary>
        /// Each image URI appears twice in the attribute, so changing the constant updates both
        /// uses.
        /// </summary>
        private const string SmallImageUri = "pack://application:,,,/NationalInstruments.InstrumentFramework.Scope.Plugin;component/resources/images/scope_16x16.png";
        private const string LargeImageUri = "pack://application:,,,/NationalInstruments.InstrumentFramework.Scope.Plugin;component/resources/images/scope_32x32.png";

        /// <summary>
        /// The default SoftFrontPanel for Scope instrument.
        /// </summary>
        protected override string DefaultSoftFrontPanel { get; } = InstrumentPorts.ModelIdentifier;
    }
}
