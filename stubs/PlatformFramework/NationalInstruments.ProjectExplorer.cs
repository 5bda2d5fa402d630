// Stand-in for the host framework's NationalInstruments.ProjectExplorer namespace: project item information of documents.
using System;
using System.ComponentModel.Composition;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.ProjectExplorer
{
    /// <summary>How a document shows as an item of the project tree.</summary>
    public interface IProjectItemInfo
    {
        string ModelDefinitionType { get; }
    }

    /// <summary>Marks a project item service that adds entries to the project tree's context menu.</summary>
    public interface IProjectItemProvideContextMenuItems
    {
    }

    /// <summary>Export metadata: an interface the exported service also provides.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ProvidedInterfaceAttribute : Attribute
    {
        public ProvidedInterfaceAttribute(Type providedInterface)
        {
            ProvidedInterface = providedInterface;
        }

        public Type ProvidedInterface { get; }
    }

    /// <summary>Project item information of a unified task document.</summary>
    public abstract class BaseUnifiedTaskProjectItemInfoFactory : EnvoyServiceFactory
    {
        public override object CreateService(string modelDefinitionType) => new UnifiedTaskProjectItemInfo(modelDefinitionType);

        private sealed class UnifiedTaskProjectItemInfo : IProjectItemInfo, IProjectItemProvideContextMenuItems
        {
            public UnifiedTaskProjectItemInfo(string modelDefinitionType)
            {
                ModelDefinitionType = modelDefinitionType;
            }

            public string ModelDefinitionType { get; }
        }
    }
}
