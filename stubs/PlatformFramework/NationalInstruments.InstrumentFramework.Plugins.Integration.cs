// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Plugins namespace: the instrument factory MEF export and panel presentation.
using System;
using System.ComponentModel.Composition;

namespace NationalInstruments.InstrumentFramework.Plugins
{
    /// <summary>Where the host shows an instrument's settings panel.</summary>
    public enum PanelPresentation
    {
        RightPanel = 0,
        BottomPanel = 1,
        None = 2,
    }

    /// <summary>Exports an instrument factory (contract IInstrumentFactory) with its description as metadata.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ExportInstrumentFactoryAttribute : ExportAttribute
    {
        public ExportInstrumentFactoryAttribute(
            string unlocalizedInstrumentName,
            Type resourceType,
            string nameResourceKey,
            string descriptionResourceKey,
            string instrumentCategory,
            Type imageResourceType,
            string smallImagePath,
            string nineGridImagePath,
            bool supportsMultipleDevices,
            bool isHidden,
            double relativeImportance,
            PanelPresentation panelPresentation,
            ExpansionSupportType expansionSupport,
            bool supportsDataCapture,
            bool supportsTestStandExport)
            : base(typeof(IInstrumentFactory))
        {
            UnlocalizedInstrumentName = unlocalizedInstrumentName;
            ResourceType = resourceType;
            NameResourceKey = nameResourceKey;
            DescriptionResourceKey = descriptionResourceKey;
            InstrumentCategory = instrumentCategory;
            ImageResourceType = imageResourceType;
            SmallImagePath = smallImagePath;
            NineGridImagePath = nineGridImagePath;
            SupportsMultipleDevices = supportsMultipleDevices;
            IsHidden = isHidden;
            RelativeImportance = relativeImportance;
            PanelPresentation = panelPresentation;
            ExpansionSupport = expansionSupport;
            SupportsDataCapture = supportsDataCapture;
            SupportsTestStandExport = supportsTestStandExport;
        }

        public string UnlocalizedInstrumentName { get; }

        public Type ResourceType { get; }

        public string NameResourceKey { get; }

        public string DescriptionResourceKey { get; }

        public string InstrumentCategory { get; }

        public Type ImageResourceType { get; }

        public string SmallImagePath { get; }

        public string NineGridImagePath { get; }

        public bool SupportsMultipleDevices { get; }

        public bool IsHidden { get; }

        public double RelativeImportance { get; }

        public PanelPresentation PanelPresentation { get; }

        public ExpansionSupportType ExpansionSupport { get; }

        public bool SupportsDataCapture { get; }

        public bool SupportsTestStandExport { get; }
    }
}
