// Stand-in for host framework namespaces that the plug-in imports but whose types it does not use:
// each namespace must exist for the plug-in's using directives to compile, so each holds one marker type.
namespace NationalInstruments.InstrumentFramework.Attributes.Debug { internal static class NamespaceMarker { } }
namespace NationalInstruments.InstrumentFramework.Core.Widgets { internal static class NamespaceMarker { } }
namespace NationalInstruments.InstrumentFramework.Dataflow.ComponentModel.Helpers.Internal { internal static class NamespaceMarker { } }
namespace NationalInstruments.InstrumentFramework.Dataflow.ComponentModel.Instruments { internal static class NamespaceMarker { } }
namespace NationalInstruments.InstrumentFramework.DesignMetadata { internal static class NamespaceMarker { } }
namespace NationalInstruments.InstrumentFramework.Devices_Internal { internal static class NamespaceMarker { } }
namespace NationalInstruments.InstrumentFramework.Document.ViewModels { internal static class NamespaceMarker { } }
namespace NationalInstruments.InstrumentFramework.Internal { internal static class NamespaceMarker { } }
namespace NationalInstruments.InstrumentFramework.TimeDomain { internal static class NamespaceMarker { } }
namespace NationalInstruments.PinMap { internal static class NamespaceMarker { } }
namespace NationalInstruments.Semiconductor.Specifications.Util { internal static class NamespaceMarker { } }
namespace NationalInstruments.SoftwareFrontPanel.SemiconductorModule { internal static class NamespaceMarker { } }
namespace NationalInstruments.SoftwareFrontPanel.VirtualInstrumentModel { internal static class NamespaceMarker { } }
namespace NationalInstruments.SystemDesigner.UnitsConversion { internal static class NamespaceMarker { } }
