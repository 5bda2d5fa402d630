// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Controls namespace (view-model part):
// the plot view model contract, the plot visibility helper and the description of an item panned on a graph.
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.Controls.Rendering;

namespace NationalInstruments.InstrumentFramework.Controls
{
    /// <summary>A plot on a graph.</summary>
    public interface IPlotViewModel
    {
        PlotRenderer PlotRenderer { get; set; }

        Visibility Visibility { get; set; }

        int ZIndex { get; set; }
    }

    public static class PlotVisibilityTool
    {
        /// <summary>Visible for true, collapsed for false or unknown.</summary>
        public static Visibility VisibilityForBooleanValue(bool? value)
        {
            return value == true ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>
    /// An item that can be dragged on a graph (a cursor or the trigger position): what it is, its index, the axis it
    /// moves along, the renderer that draws it (a GraphPositionRenderer of the controls assembly), the item it
    /// belongs with (the horizontal part of a cursor for its vertical part) and the position it moves.
    /// </summary>
    public sealed class PannableItemImmutableInformation
    {
        public PannableItemImmutableInformation(
            PannableItemType pannableItemType,
            int index,
            Orientation orientation,
            object renderer,
            PannableItemImmutableInformation relatedItem,
            GraphPositionViewModel graphPositionViewModel)
        {
            PannableItemType = pannableItemType;
            Index = index;
            Orientation = orientation;
            Renderer = renderer;
            RelatedItem = relatedItem;
            GraphPositionViewModel = graphPositionViewModel;
        }

        public PannableItemType PannableItemType { get; }

        public int Index { get; }

        public Orientation Orientation { get; }

        public object Renderer { get; }

        public PannableItemImmutableInformation RelatedItem { get; }

        public GraphPositionViewModel GraphPositionViewModel { get; }
    }
}
