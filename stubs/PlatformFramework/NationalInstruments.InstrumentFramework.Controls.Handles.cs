// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Controls.Handles namespace (graph part):
// the graph control with its axes, children and pan / zoom routed events, and the events' arguments.
// The Handle element itself is in the stand-in controls assembly (stubs/Controls).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NationalInstruments.Controls;

namespace NationalInstruments.InstrumentFramework.Controls.Handles
{
    public enum PanDirection
    {
        Horizontal,
        Vertical,
    }

    /// <summary>A pan by mouse drag: the item nearest the mouse (if any), the direction, and the mouse position along
    /// that direction with the plot area's size in the same direction.</summary>
    public class PanRoutedEventArgs : RoutedEventArgs
    {
        public PanRoutedEventArgs(RoutedEvent routedEvent, object source, PanDirection panDirection, double mousePosition, double plotAreaDimension, PannableItemImmutableInformation closestPannableItem)
            : base(routedEvent, source)
        {
            PanDirection = panDirection;
            MousePosition = mousePosition;
            PlotAreaDimension = plotAreaDimension;
            ClosestPannableItem = closestPannableItem;
        }

        public PanDirection PanDirection { get; }

        public double MousePosition { get; }

        public double PlotAreaDimension { get; }

        public PannableItemImmutableInformation ClosestPannableItem { get; }
    }

    /// <summary>A click (single or double) on the plot area: the button, the horizontal mouse position, the plot area
    /// width and the pannable items under the mouse.</summary>
    public class MouseClickPanZoomRoutedEventArgs : RoutedEventArgs
    {
        public MouseClickPanZoomRoutedEventArgs(RoutedEvent routedEvent, object source, MouseButton mouseButton, double mousePosition, double plotAreaWidth, IEnumerable<PannableItemImmutableInformation> capturedPannableItems)
            : base(routedEvent, source)
        {
            MouseButton = mouseButton;
            MousePosition = mousePosition;
            PlotAreaWidth = plotAreaWidth;
            CapturedPannableItems = (capturedPannableItems ?? Enumerable.Empty<PannableItemImmutableInformation>()).ToList();
        }

        public MouseButton MouseButton { get; }

        public double MousePosition { get; }

        public double PlotAreaWidth { get; }

        public IReadOnlyList<PannableItemImmutableInformation> CapturedPannableItems { get; }
    }

    /// <summary>A graph: axes, children drawn on the plot area (plots, cursor and position renderers), and the routed
    /// events of mouse pan and zoom on the plot area. The stand-in draws nothing; its whole area is the plot area. It
    /// raises the plot-area enter / leave, wheel zoom and click events from the mouse; dragging (pan) is not tracked.</summary>
    public class Graph : Control
    {
        public static readonly RoutedEvent MouseDownPanEvent = EventManager.RegisterRoutedEvent(
            nameof(MouseDownPan), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Graph));

        public static readonly RoutedEvent PanningCompleteEvent = EventManager.RegisterRoutedEvent(
            nameof(PanningComplete), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Graph));

        public static readonly RoutedEvent MouseWheelZoomEvent = EventManager.RegisterRoutedEvent(
            nameof(MouseWheelZoom), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Graph));

        public static readonly RoutedEvent MouseSingleClickPanZoomEvent = EventManager.RegisterRoutedEvent(
            nameof(MouseSingleClickPanZoom), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Graph));

        public static readonly RoutedEvent MouseDoubleClickPanZoomEvent = EventManager.RegisterRoutedEvent(
            nameof(MouseDoubleClickPanZoom), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Graph));

        public static readonly RoutedEvent PlotAreaMouseEnterEvent = EventManager.RegisterRoutedEvent(
            nameof(PlotAreaMouseEnter), RoutingStrategy.Direct, typeof(MouseEventHandler), typeof(Graph));

        public static readonly RoutedEvent PlotAreaMouseLeaveEvent = EventManager.RegisterRoutedEvent(
            nameof(PlotAreaMouseLeave), RoutingStrategy.Direct, typeof(MouseEventHandler), typeof(Graph));

        public Graph()
        {
            MouseEnter += (sender, e) => RaiseEvent(new MouseEventArgs(e.MouseDevice, e.Timestamp) { RoutedEvent = PlotAreaMouseEnterEvent });
            MouseLeave += (sender, e) => RaiseEvent(new MouseEventArgs(e.MouseDevice, e.Timestamp) { RoutedEvent = PlotAreaMouseLeaveEvent });
            MouseWheel += (sender, e) => RaiseEvent(new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) { RoutedEvent = MouseWheelZoomEvent });
            MouseDown += (sender, e) =>
            {
                // The stand-in knows no pannable items under the mouse, so none are reported as captured.
                var routedEvent = e.ClickCount >= 2 ? MouseDoubleClickPanZoomEvent : MouseSingleClickPanZoomEvent;
                RaiseEvent(new MouseClickPanZoomRoutedEventArgs(routedEvent, this, e.ChangedButton, e.GetPosition(this).X, GetPlotAreaSize().Width, null));
            };
        }

        public event RoutedEventHandler MouseDownPan
        {
            add { AddHandler(MouseDownPanEvent, value); }
            remove { RemoveHandler(MouseDownPanEvent, value); }
        }

        public event RoutedEventHandler PanningComplete
        {
            add { AddHandler(PanningCompleteEvent, value); }
            remove { RemoveHandler(PanningCompleteEvent, value); }
        }

        public event RoutedEventHandler MouseWheelZoom
        {
            add { AddHandler(MouseWheelZoomEvent, value); }
            remove { RemoveHandler(MouseWheelZoomEvent, value); }
        }

        public event RoutedEventHandler MouseSingleClickPanZoom
        {
            add { AddHandler(MouseSingleClickPanZoomEvent, value); }
            remove { RemoveHandler(MouseSingleClickPanZoomEvent, value); }
        }

        public event RoutedEventHandler MouseDoubleClickPanZoom
        {
            add { AddHandler(MouseDoubleClickPanZoomEvent, value); }
            remove { RemoveHandler(MouseDoubleClickPanZoomEvent, value); }
        }

        public event MouseEventHandler PlotAreaMouseEnter
        {
            add { AddHandler(PlotAreaMouseEnterEvent, value); }
            remove { RemoveHandler(PlotAreaMouseEnterEvent, value); }
        }

        public event MouseEventHandler PlotAreaMouseLeave
        {
            add { AddHandler(PlotAreaMouseLeaveEvent, value); }
            remove { RemoveHandler(PlotAreaMouseLeaveEvent, value); }
        }

        public ObservableCollection<AxisDouble> Axes { get; } = new ObservableCollection<AxisDouble>();

        public ObservableCollection<object> Children { get; } = new ObservableCollection<object>();

        /// <summary>The size of the area the plots are drawn in.</summary>
        public Size GetPlotAreaSize()
        {
            return new Size(ActualWidth, ActualHeight);
        }
    }
}
