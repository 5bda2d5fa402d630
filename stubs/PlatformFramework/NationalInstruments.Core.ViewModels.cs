// Stand-in for the host framework's NationalInstruments.Core namespace (view-model part): the description of a tier-two
// window and the view model of one measurement's statistics row.
using System.Collections.Generic;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Graphs;
using NationalInstruments.InstrumentFramework;

namespace NationalInstruments.Core
{
    /// <summary>A tier-two window: its list of items, how it is shown, its title and width.</summary>
    public class InstrumentPanelsTierTwoHostInformation
    {
        public const double DefaultWidth = 400d;

        public InstrumentPanelsTierTwoHostInformation(
            IList<IInstrumentPanelsTierTwoListItem> items,
            InstrumentPanelsTierTwoMode mode,
            string title,
            object header = null,
            double width = DefaultWidth)
        {
            Items = items ?? new List<IInstrumentPanelsTierTwoListItem>();
            Mode = mode;
            Title = title ?? string.Empty;
            Header = header;
            Width = width;
        }

        public IList<IInstrumentPanelsTierTwoListItem> Items { get; }

        public InstrumentPanelsTierTwoMode Mode { get; }

        public string Title { get; }

        public object Header { get; }

        public double Width { get; }
    }

    /// <summary>Statistics of one measurement of a channel, a row of the results table.</summary>
    public class StatisticsViewModel : BaseViewModel
    {
        public StatisticsViewModel(IInstrumentViewModel instrumentViewModel, IChannel channel, IMeasurementStatistics statistics, string measurementName)
        {
            Verifier.VerifyArgumentIsNotNull(statistics, nameof(statistics));
            InstrumentViewModel = instrumentViewModel;
            Channel = channel;
            Statistics = statistics;
            MeasurementName = measurementName;
        }

        public IInstrumentViewModel InstrumentViewModel { get; }

        public IChannel Channel { get; }

        public IMeasurementStatistics Statistics { get; }

        public string MeasurementName { get; }

        /// <summary>Whether the row is shown (the statistics' own enable attribute).</summary>
        public IBooleanAttribute Enabled => Statistics.Enabled;

        /// <summary>No attribute action list is registered by this view model; nothing to remove.</summary>
        public void UnregisterAttributeActionLists()
        {
        }
    }

    /// <summary>What the results table reads of a measurement's statistics.</summary>
    public interface IMeasurementStatistics
    {
        IBooleanAttribute Enabled { get; }
    }
}
