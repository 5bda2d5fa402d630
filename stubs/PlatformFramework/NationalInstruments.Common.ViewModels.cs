// Stand-in for the host framework's NationalInstruments.Common namespace (view-model part): what the graph's
// persistence and plot-visibility lists ask of a channel's view model.
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Controls;

namespace NationalInstruments.Common
{
    /// <summary>A plot whose persistence the graph's persistence view model sets.</summary>
    public interface IPersistenceItemViewModel
    {
        void UpdatePersistence(PersistenceMode persistenceMode, bool isPaused);
    }

    /// <summary>An entry of a graph's plot visibility list.</summary>
    public interface IPlotVisibilityItemViewModel
    {
        IStringViewModelAttribute AliasViewModelAttribute { get; }

        IBooleanViewModelAttribute EnabledViewModelAttribute { get; }

        IStringViewModelAttribute PlotColorViewModelAttribute { get; }

        IPlotViewModel PlotViewModel { get; }

        bool IsPlotItemVisible { get; }

        string PlotVisibilityGroupLabel { get; }

        bool EnabledInPlotVisibilityList { get; }
    }
}
