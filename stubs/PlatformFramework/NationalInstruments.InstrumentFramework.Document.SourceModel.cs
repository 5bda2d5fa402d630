// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Document.SourceModel namespace: document type bases and their MEF exports.
using System;
using System.ComponentModel.Composition;
using NationalInstruments.Core;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Document.SourceModel
{
    /// <summary>A kind of document the host can open; document types are exported with ExportDocumentType(AndFileType).</summary>
    public abstract class DocumentType
    {
        public abstract bool IsFileBacked { get; }
    }

    /// <summary>A task document that lives only in a project (no file of its own): used for settings import.</summary>
    public abstract class BaseNonFileBackedTaskDocumentType : DocumentType
    {
        public override bool IsFileBacked => false;
    }

    /// <summary>A task document saved in its own file, shown with a default soft front panel.</summary>
    public abstract class BaseUnifiedTaskDocumentType : DocumentType
    {
        public override bool IsFileBacked => true;

        /// <summary>Model identifier of the soft front panel the document opens with.</summary>
        public string SoftFrontPanel => DefaultSoftFrontPanel;

        protected abstract string DefaultSoftFrontPanel { get; }
    }

    /// <summary>Exports a document type (contract DocumentType) with its description as metadata.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ExportDocumentTypeAttribute : ExportAttribute
    {
        public ExportDocumentTypeAttribute(
            Type resourceType,
            string modelDefinitionType,
            string nameResourceKey,
            string smallImageUri,
            string largeImageUri,
            string description,
            bool isHidden,
            UserAddableState userAddableState,
            bool supportsSettingsImport,
            double relativeImportance,
            bool showInLibrary,
            string paletteSmallImageUri,
            string paletteLargeImageUri,
            bool isDefault,
            CodeReadiness codeReadiness,
            string featureToggle,
            bool requiresFeatureToggle,
            CodeReadiness minimumCodeReadiness)
            : base(typeof(DocumentType))
        {
            ResourceType = resourceType;
            ModelDefinitionType = modelDefinitionType;
            NameResourceKey = nameResourceKey;
            SmallImageUri = smallImageUri;
            LargeImageUri = largeImageUri;
            Description = description;
            IsHidden = isHidden;
            UserAddableState = userAddableState;
            SupportsSettingsImport = supportsSettingsImport;
            RelativeImportance = relativeImportance;
            ShowInLibrary = showInLibrary;
            PaletteSmallImageUri = paletteSmallImageUri;
            PaletteLargeImageUri = paletteLargeImageUri;
            IsDefault = isDefault;
            CodeReadiness = codeReadiness;
            FeatureToggle = featureToggle;
            RequiresFeatureToggle = requiresFeatureToggle;
            MinimumCodeReadiness = minimumCodeReadiness;
        }

        public Type ResourceType { get; }

        public string ModelDefinitionType { get; }

        public string NameResourceKey { get; }

        public string SmallImageUri { get; }

        public string LargeImageUri { get; }

        public string Description { get; }

        public bool IsHidden { get; }

        public UserAddableState UserAddableState { get; }

        public bool SupportsSettingsImport { get; }

        public double RelativeImportance { get; }

        public bool ShowInLibrary { get; }

        public string PaletteSmallImageUri { get; }

        public string PaletteLargeImageUri { get; }

        public bool IsDefault { get; }

        public CodeReadiness CodeReadiness { get; }

        public string FeatureToggle { get; }

        public bool RequiresFeatureToggle { get; }

        public CodeReadiness MinimumCodeReadiness { get; }
    }

    /// <summary>Exports a file-backed document type (contract DocumentType) together with its file type, as metadata.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ExportDocumentAndFileTypeAttribute : ExportAttribute
    {
        public ExportDocumentAndFileTypeAttribute(
            string modelDefinitionType,
            Type nameResourceType,
            string nameResourceKey,
            Type defaultFileNameResourceType,
            string defaultFileNameResourceKey,
            Type fileTypeNameResourceType,
            string fileTypeNameResourceKey,
            string fileTypeIdentifier,
            string fileExtension,
            string parentFileType,
            bool isHidden,
            string displayNameFormat,
            double relativeImportance,
            string description,
            bool canCreate,
            bool canOpen,
            string openCommandFormat,
            string smallImageUri,
            string largeImageUri,
            string helpKeyword,
            bool showInNewDialog,
            UserAddableState userAddableState,
            bool supportsSettingsImport,
            bool isUnified,
            string fileSmallImageUri,
            string fileLargeImageUri,
            bool isDefault,
            bool isReadOnly,
            CodeReadiness codeReadiness,
            string featureToggle,
            CodeReadiness minimumCodeReadiness,
            bool supportsMultipleInstances,
            bool requiresFeatureToggle)
            : base(typeof(DocumentType))
        {
            ModelDefinitionType = modelDefinitionType;
            NameResourceType = nameResourceType;
            NameResourceKey = nameResourceKey;
            DefaultFileNameResourceType = defaultFileNameResourceType;
            DefaultFileNameResourceKey = defaultFileNameResourceKey;
            FileTypeNameResourceType = fileTypeNameResourceType;
            FileTypeNameResourceKey = fileTypeNameResourceKey;
            FileTypeIdentifier = fileTypeIdentifier;
            FileExtension = fileExtension;
            ParentFileType = parentFileType;
            IsHidden = isHidden;
            DisplayNameFormat = displayNameFormat;
            RelativeImportance = relativeImportance;
            Description = description;
            CanCreate = canCreate;
            CanOpen = canOpen;
            OpenCommandFormat = openCommandFormat;
            SmallImageUri = smallImageUri;
            LargeImageUri = largeImageUri;
            HelpKeyword = helpKeyword;
            ShowInNewDialog = showInNewDialog;
            UserAddableState = userAddableState;
            SupportsSettingsImport = supportsSettingsImport;
            IsUnified = isUnified;
            FileSmallImageUri = fileSmallImageUri;
            FileLargeImageUri = fileLargeImageUri;
            IsDefault = isDefault;
            IsReadOnly = isReadOnly;
            CodeReadiness = codeReadiness;
            FeatureToggle = featureToggle;
            MinimumCodeReadiness = minimumCodeReadiness;
            SupportsMultipleInstances = supportsMultipleInstances;
            RequiresFeatureToggle = requiresFeatureToggle;
        }

        public string ModelDefinitionType { get; }

        public Type NameResourceType { get; }

        public string NameResourceKey { get; }

        public Type DefaultFileNameResourceType { get; }

        public string DefaultFileNameResourceKey { get; }

        public Type FileTypeNameResourceType { get; }

        public string FileTypeNameResourceKey { get; }

        public string FileTypeIdentifier { get; }

        public string FileExtension { get; }

        public string ParentFileType { get; }

        public bool IsHidden { get; }

        public string DisplayNameFormat { get; }

        public double RelativeImportance { get; }

        public string Description { get; }

        public bool CanCreate { get; }

        public bool CanOpen { get; }

        public string OpenCommandFormat { get; }

        public string SmallImageUri { get; }

        public string LargeImageUri { get; }

        public string HelpKeyword { get; }

        public bool ShowInNewDialog { get; }

        public UserAddableState UserAddableState { get; }

        public bool SupportsSettingsImport { get; }

        public bool IsUnified { get; }

        public string FileSmallImageUri { get; }

        public string FileLargeImageUri { get; }

        public bool IsDefault { get; }

        public bool IsReadOnly { get; }

        public CodeReadiness CodeReadiness { get; }

        public string FeatureToggle { get; }

        public CodeReadiness MinimumCodeReadiness { get; }

        public bool SupportsMultipleInstances { get; }

        public bool RequiresFeatureToggle { get; }
    }

    /// <summary>Export metadata: the model definition type (document model) an envoy service factory serves.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class BindsToModelDefinitionTypeAttribute : Attribute
    {
        public BindsToModelDefinitionTypeAttribute(string modelDefinitionType)
        {
            ModelDefinitionType = modelDefinitionType;
        }

        public string ModelDefinitionType { get; }
    }
}
