// Stand-in for the host framework's NationalInstruments.SourceModel.Envoys namespace: envoy service factories (services bound to document models) and their MEF export.
using System;
using System.ComponentModel.Composition;

namespace NationalInstruments.SourceModel.Envoys
{
    /// <summary>Model identifiers of the instrument ports (the older task document model).</summary>
    public static class InstrumentPorts
    {
        public const string ModelIdentifier = "NationalInstruments.InstrumentFramework.InstrumentPorts";
    }

    /// <summary>Service that initializes a document's model when it is created or opened.</summary>
    public interface IInitializeEnvoy
    {
        string ModelDefinitionType { get; }

        bool IsInitialized { get; }

        void Initialize();
    }

    /// <summary>Creates a service for a document model; exported with ExportEnvoyServiceFactory.</summary>
    public abstract class EnvoyServiceFactory
    {
        public abstract object CreateService(string modelDefinitionType);
    }

    /// <summary>Exports an envoy service factory (contract EnvoyServiceFactory); the service type is metadata.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ExportEnvoyServiceFactoryAttribute : ExportAttribute
    {
        public ExportEnvoyServiceFactoryAttribute(Type serviceType)
            : base(typeof(EnvoyServiceFactory))
        {
            ServiceType = serviceType;
        }

        public Type ServiceType { get; }
    }

    internal sealed class InitializeEnvoy : IInitializeEnvoy
    {
        public InitializeEnvoy(string modelDefinitionType)
        {
            ModelDefinitionType = modelDefinitionType;
        }

        public string ModelDefinitionType { get; }

        public bool IsInitialized { get; private set; }

        public void Initialize()
        {
            IsInitialized = true;
        }
    }

    /// <summary>Initialize envoy factory of the older (non-file-backed) task document.</summary>
    public abstract class BaseTaskInitializeEnvoyFactory : EnvoyServiceFactory
    {
        public override object CreateService(string modelDefinitionType) => new InitializeEnvoy(modelDefinitionType);
    }

    /// <summary>Initialize envoy factory of the unified (file-backed) task document.</summary>
    public abstract class BaseUnifiedTaskInitializeEnvoyFactory : EnvoyServiceFactory
    {
        public override object CreateService(string modelDefinitionType) => new InitializeEnvoy(modelDefinitionType);
    }
}
