using NationalInstruments.InstrumentFramework.Plugin;
using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.InstrumentFramework.Scope.Internal;
using NationalInstruments.InstrumentFramework.Scope.Resources;
using System.ComponentModel.Composition;

namespace NationalInstruments.InstrumentFramework.Scope;

/// <summary>
/// Represents a factory to create <see cref="Internal.Instrument"/> instances.
/// </summary>
#pragma warning disable CA1812
[ExportInstrumentFactory(
    UnlocalizedInstrumentName,
    typeof(Strings),
    "Oscilloscope",
    "ScopeDescription",
    "AnalogInput",
    typeof(NineGridImages),
    "resources/images/scope_16x16.png",
    "resources/ninegridimages/scope_255x100.xml",
    true,
    false,
    RelativeImportance,
    PanelPresentation.RightPanel,
    ExpansionSupportType.Auto,
    true,
    true)]
#pragma warning restore CA1812
public sealed class InstrumentFactory : IInstrumentFactory
{
    /// <summary>
    /// Gets the unlocalized name of this factory instrument.
    /// </summary>
    public const string UnlocalizedInstrumentName = "NationalInstruments.InstrumentFramework.Scope";

    /// <summary>
    /// Gets a value that represents the relative importance of this factory instrument.
    /// </summary>
    public const double RelativeImportance = 0.141;

    /// <inheritdoc/>
    public IInstrument CreateInstrument(InstrumentConstructorParameters parameters)
    {
        // Each call returns a new Internal.Instrument, so every instrument the workbench asks for
        // has its own state. The parameters are passed on unchanged. The workbench finds this
        // factory through the ExportInstrumentFactory attribute above, not by constructing it
        // directly.
        return new Internal.Instrument(parameters);
    }
}
