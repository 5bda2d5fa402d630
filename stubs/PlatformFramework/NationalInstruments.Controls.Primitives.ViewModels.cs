// Stand-in for the host framework's NationalInstruments.Controls.Primitives namespace (view-model part): graph
// data collections, plot and persistence view models, and the pan / zoom arithmetic of the graphs.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using NationalInstruments.Common;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.InstrumentFramework.Controls.Handles;

namespace NationalInstruments.Controls.Primitives
{
    public enum ZoomDirection
    {
        In,
        Out,
        Blowup,
    }

    /// <summary>What a pannable item on a graph is.</summary>
    public enum PannableItemType
    {
        Cursor1,
        Trigger,
    }

    /// <summary>An observable list whose content can be replaced at once (one reset notification).</summary>
    public class NotifyingCollection<T> : ObservableCollection<T>
    {
        /// <summary>Whether the last replacement asked the graph to keep drawing continuously (infinite persistence).</summary>
        public bool IsContinuous { get; private set; }

        public void ReplaceAll(IEnumerable<T> items, bool continuous)
        {
            IsContinuous = continuous;
            Items.Clear();
            foreach (T item in items ?? Enumerable.Empty<T>())
            {
                Items.Add(item);
            }

            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    /// <summary>A plot on a graph: its renderer, visibility, stacking order and vertical axis.</summary>
    public class PlotViewModel : BaseViewModel, IPlotViewModel
    {
        private PlotRenderer _plotRenderer;
        private Visibility _visibility;
        private int _zIndex;

        public PlotViewModel(PlotRenderer plotRenderer, Visibility visibility)
            : this(plotRenderer, visibility, null)
        {
        }

        public PlotViewModel(PlotRenderer plotRenderer, Visibility visibility, AxisDouble verticalAxis)
        {
            _plotRenderer = plotRenderer;
            _visibility = visibility;
            VerticalAxis = verticalAxis;
        }

        public AxisDouble VerticalAxis { get; }

        public PlotRenderer PlotRenderer
        {
            get => _plotRenderer;
            set => SetBoundProperty(ref _plotRenderer, value, nameof(PlotRenderer));
        }

        public Visibility Visibility
        {
            get => _visibility;
            set => SetBoundProperty(ref _visibility, value, nameof(Visibility));
        }

        public int ZIndex
        {
            get => _zIndex;
            set => SetBoundProperty(ref _zIndex, value, nameof(ZIndex));
        }
    }

    /// <summary>
    /// Persistence of a graph: applies the persistence mode to the graph's plots and clears the kept traces.
    /// </summary>
    public class PersistenceViewModel : BaseViewModel
    {
        private IReadOnlyList<IPersistenceItemViewModel> _items = Array.Empty<IPersistenceItemViewModel>();

        public PersistenceViewModel(RelayCommand clearPersistenceCommand)
        {
            ClearPersistenceCommand = clearPersistenceCommand;
        }

        public RelayCommand ClearPersistenceCommand { get; }

        public PersistenceMode PersistenceMode { get; private set; }

        public bool IsPaused { get; private set; }

        /// <summary>Number of times the kept traces were cleared.</summary>
        public int ClearCount { get; private set; }

        /// <summary>Applies the mode to every plot of the graph.</summary>
        public void UpdatePersistence(IEnumerable<IPersistenceItemViewModel> items, PersistenceMode persistenceMode, bool isPaused)
        {
            _items = (items ?? Enumerable.Empty<IPersistenceItemViewModel>()).ToList();
            PersistenceMode = persistenceMode;
            IsPaused = isPaused;
            foreach (IPersistenceItemViewModel item in _items)
            {
                item.UpdatePersistence(persistenceMode, isPaused);
            }

            NotifyPropertyChanged(nameof(PersistenceMode));
        }

        /// <summary>Drops the traces kept by persistence.</summary>
        public void ClearPersistence()
        {
            ClearCount++;
            NotifyPropertyChanged(nameof(ClearCount));
        }

        /// <summary>The button that runs <see cref="ClearPersistenceCommand"/> (a WPF element).</summary>
        public FrameworkElement CreateClearPersistenceButton()
        {
            return new System.Windows.Controls.Button
            {
                Content = "Clear Persistence",
                Command = ClearPersistenceCommand,
            };
        }
    }

    /// <summary>The arithmetic behind panning and zooming a graph, and the dispatch of the graph's pan / zoom events.</summary>
    public static class GraphPanZoomInteractionsUtility
    {
        private const double ZoomFactor = 2.0;

        /// <summary>Fraction of the plot area that a mouse position is at (0 at the start, 1 at the end).</summary>
        public static double GetFractionChanged(double mousePosition, double plotAreaDimension)
        {
            return plotAreaDimension > 0 ? mousePosition / plotAreaDimension : double.NaN;
        }

        /// <summary>
        /// The range zoomed about the value at <paramref name="fraction"/> of it: In and Blowup halve the span, Out
        /// doubles it; the value under the mouse stays at the same fraction.
        /// </summary>
        public static IRange GetZoomedRange(ZoomDirection zoomDirection, double fraction, IRange range)
        {
            double min = range.GetMin();
            double max = range.GetMax();
            double span = max - min;
            double anchor = min + (fraction * span);
            double factor = zoomDirection == ZoomDirection.Out ? ZoomFactor : 1.0 / ZoomFactor;
            double newSpan = span * factor;
            double newMin = anchor - (fraction * newSpan);
            return new Range<double>(newMin, newMin + newSpan);
        }

        /// <summary>
        /// The range moved against a horizontal drag of <paramref name="fraction"/> of the plot width (dragging right
        /// shows lower values), kept within [lowerLimit, upperLimit] with its span unchanged.
        /// </summary>
        public static IRange GetHorizontallyPannedRange(double fraction, IRange range, double lowerLimit, double upperLimit)
        {
            double min = range.GetMin();
            double span = range.GetMax() - min;
            double newMin = min - (fraction * span);
            newMin = Math.Max(lowerLimit, Math.Min(newMin, upperLimit - span));
            return new Range<double>(newMin, newMin + span);
        }

        /// <summary>
        /// The range moved with a vertical drag of <paramref name="fraction"/> of the plot height (dragging down shows
        /// higher values), its maximum kept at or below <paramref name="upperLimit"/>.
        /// </summary>
        public static IRange GetVerticallyPannedRange(double fraction, IRange range, double upperLimit)
        {
            double min = range.GetMin();
            double span = range.GetMax() - min;
            double newMax = Math.Min(range.GetMax() + (fraction * span), upperLimit);
            return new Range<double>(newMax - span, newMax);
        }

        /// <summary>Moves a graph position to <paramref name="position"/> (divisions), starting the change first when asked.</summary>
        public static void PanItem(GraphPositionViewModel graphPositionViewModel, bool isPositionChangeStarted, double position)
        {
            Verifier.VerifyArgumentIsNotNull(graphPositionViewModel, nameof(graphPositionViewModel));
            if (isPositionChangeStarted)
            {
                graphPositionViewModel.PositionChangeStartedCommand.Execute(null);
            }

            graphPositionViewModel.Position = position;
            graphPositionViewModel.PositionChangedCommand.Execute(null);
        }

        /// <summary>Dispatches a wheel zoom: up zooms in, down zooms out, about the middle of the graph.</summary>
        public static void ProcessZoomRoutedEventArgs(RoutedEventArgs e, Action<ZoomDirection, double> zoom)
        {
            if (e is MouseWheelEventArgs wheel && zoom != null && wheel.Delta != 0)
            {
                zoom(wheel.Delta > 0 ? ZoomDirection.In : ZoomDirection.Out, 0.5);
            }
        }

        /// <summary>Dispatches a double click: zooms in (blow up) about the clicked point.</summary>
        public static void ProcessMouseClickRoutedEventArgsForZoom(RoutedEventArgs e, Action<ZoomDirection, double> zoom)
        {
            if (e is MouseClickPanZoomRoutedEventArgs click && zoom != null && click.MouseButton == MouseButton.Left)
            {
                zoom(ZoomDirection.Blowup, GetFractionChanged(click.MousePosition, click.PlotAreaWidth));
            }
        }

        /// <summary>Dispatches a drag: to the item under the mouse when there is one, else to the horizontal or vertical pan.</summary>
        public static void ProcessPanRoutedEventArgs(
            RoutedEventArgs e,
            Action<double> panHorizontally,
            Action<double> panVertically,
            Action<PannableItemImmutableInformation, double> panItem)
        {
            if (!(e is PanRoutedEventArgs pan))
            {
                return;
            }

            double fraction = GetFractionChanged(pan.MousePosition, pan.PlotAreaDimension);
            if (pan.ClosestPannableItem != null && panItem != null)
            {
                panItem(pan.ClosestPannableItem, fraction);
            }
            else if (pan.PanDirection == PanDirection.Horizontal)
            {
                panHorizontally?.Invoke(fraction);
            }
            else
            {
                panVertically?.Invoke(fraction);
            }
        }
    }
}
