/*
 * Code-behind for a scope view that passes mouse pan, zoom, click and resize events from a main
 * time-domain graph, a thumbnail graph and a frequency-domain graph to the matching view models.
 * The constructor calls InitializeComponent first, because the pannable-item lists it then builds
 * use renderer elements that InitializeComponent sets up. Those lists go to the time-domain view
 * model, which uses them to resolve drags on cursors and the trigger marker. Each graph shows its
 * own context menu while the mouse is inside its plot area and the instrument-level menu outside
 * it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.InstrumentFramework.Controls.Handles;
using NationalInstruments.InstrumentFramework.Controls.Menu;
using NationalInstruments.InstrumentFramework.Converters;
using Orientation = System.Windows.Controls.Orientation;

// ReSharper disable CheckNamespace

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
	partial class VisualizationView : IInstrumentView
	{
		private readonly TimeDomainViewModel _timeDomainViewModel;
		private readonly FrequencyDomainViewModel _frequencyDomainViewModel;
		/// <summary>
		/// Instrument-level context menu, installed on a graph whenever the mouse leaves its plot
		/// area.
		/// </summary>
		private readonly ContextMenuService _instrumentContextMenuService;

		public VisualizationView(IInstrumentViewModel instrumentViewModel, VisualizationViewModel visualizationViewModel)
		{
			InitializeComponent();
			DataContext = visualizationViewModel;

			_timeDomainViewModel = visualizationViewModel.TimeDomainViewModel;
			// These calls read renderer elements and cursor handles, so they must come after
			// InitializeComponent and after the time-domain view model has been assigned.
			_timeDomainViewModel.MainGraphPannableItems = GetMainGraphPannableItems();
			_timeDomainViewModel.ThumbnailPannableItems = GetThumbnailPannableItems();

			_frequencyDomainViewModel = visualizationViewModel.FrequencyDomainViewModel;
			InstrumentViewModel = instrumentViewModel;
			// Menu items are fetched from the provider each time a menu opens. The passed view
			// model must be an InstrumentViewModel, otherwise the cast fails at that point.
			_instrumentContextMenuService = new ContextMenuService(contextMenuRoutedEvenArgs => ((InstrumentViewModel)InstrumentViewModel).ContextMenuProvider.GetContextMenuItems());
		}

		public IInstrumentViewModel InstrumentViewModel { get; }

		private void GenericGraph_OnPanningComplete(object sender, RoutedEventArgs e)
		{
			// Tells the view model that a drag on the main graph has ended, separate from the
			// per-move pan calls.
			_timeDomainViewModel.EndPan();
		}

		private void ThumbnailGraph_OnMouseDownPan(object sender, RoutedEventArgs e)
		{
			var panRoutedEventArgs = e as PanRoutedEventArgs;

			// Events that do not carry pan data are ignored.
			if (panRoutedEventArgs == null) return;

			var fractionChanged = GraphPanZoomInteractionsUtility.GetFractionChanged(panRoutedEventArgs.MousePosition, panRoutedEventArgs.PlotAreaDimension);

			// A drag that starts on a pannable item moves that item. Otherwise the drag moves the
			// thumbnail view.
			if (panRoutedEventArgs.ClosestPannableItem != null)
			{
				_timeDomainViewModel.PanItem(false, panRoutedEventArgs.ClosestPannableItem, fractionChanged);
			}
			else
			{
				var panDirection = panRoutedEventArgs.PanDirection;

				// Only horizontal drags move the thumbnail view. Vertical drags on empty thumbnail
				// space do nothing.
				switch (panDirection)
				{
					case PanDirection.Horizontal:
						_timeDomainViewModel.PanThumbnailGraphOnMouseMove(fractionChanged);
						break;
				}
			}
		}

		private void ThumbnailGraph_OnMouseSingleClickPanZoom(object sender, RoutedEventArgs e)
		{
			if (e is MouseClickPanZoomRoutedEventArgs mouseClickPanZoomRoutedEventArgs)
			{
				var fractionChanged = GraphPanZoomInteractionsUtility.GetFractionChanged(mouseClickPanZoomRoutedEventArgs.MousePosition, mouseClickPanZoomRoutedEventArgs.PlotAreaWidth);
				// True when the click landed on a cursor or trigger marker, so the view model can
				// treat it differently from a click on empty space.
				var wasInItem = mouseClickPanZoomRoutedEventArgs.CapturedPannableItems.Any();
				_timeDomainViewModel.ThumbnailGraphOnMouseSingleClick(mouseClickPanZoomRoutedEventArgs.MouseButton, fractionChanged, wasInItem);
			}
		}

		private void ThumbnailGraph_OnMouseDoubleClickPanZoom(object sender, RoutedEventArgs e)
		{
			if (e is MouseClickPanZoomRoutedEventArgs mouseClickPanZoomRoutedEventArgs)
			{
				_timeDomainViewModel.ThumbnailGraphOnMouseDoubleClick(mouseClickPanZoomRoutedEventArgs.MouseButton);
			}
		}

		private void ThumbnailGraph_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			var thumbnailGraph = (Graph)sender;
			// The plot width is truncated to whole pixels, for example 412.7 becomes 412.
			var widthInPixels = (int)thumbnailGraph.GetPlotAreaSize().Width;
			_timeDomainViewModel.UpdateThumbnailWidthInPixels(widthInPixels);
		}

		private void MainGraph_OnMouseWheelZoom(object sender, RoutedEventArgs e)
		{
			GraphPanZoomInteractionsUtility.ProcessZoomRoutedEventArgs(e, _timeDomainViewModel.Zoom);
		}

		private void MainGraph_OnMouseDownPan(object sender, RoutedEventArgs e)
		{
			// The utility picks the horizontal, vertical or item handler for the drag.
			GraphPanZoomInteractionsUtility.ProcessPanRoutedEventArgs(e, _timeDomainViewModel.PanMainGraphHorizontally, _timeDomainViewModel.PanMainGraphVertically, _timeDomainViewModel.PanMainGraphItem);
		}

		private void MainGraph_OnMouseDoubleClickPanZoom(object sender, RoutedEventArgs e)
		{
			GraphPanZoomInteractionsUtility.ProcessMouseClickRoutedEventArgsForZoom(e, _timeDomainViewModel.Zoom);
		}

		private void MainGraph_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			var mainGraph = (Graph)sender;

			// The view model reports through redrawDivisions whether the horizontal division count
			// no longer matches the graph.
			_timeDomainViewModel.OnGraphSizeChanged(mainGraph.GetPlotAreaSize(), out var redrawDivisions);

			// Attempting to update the graticule in the Loaded event doesn't cause an update
			// because the size hasn't changed, and the Graph doesn't check to see if this is necessary.
			// Also, updating the graticule properties in the SizeChanged event wasn't a problem because
			// they had been set to be the same already. However, when opening an upgraded session with
			// a modified number of horizontal divisions, this wasn't the case, as the default number of
			// divisions had been hardcoded in the Axis Properties.
			if (redrawDivisions || !mainGraph.IsLoaded)
			{
				// The graph must have a horizontal AxisDouble. First throws if there is no
				// horizontal axis, and the cast fails if that axis is another type.
				var horizontalRangeScale =
					(AxisDouble) mainGraph.Axes.First(axis => axis.Orientation == Orientation.Horizontal);
				var numberOfGraticuleDivisions = _timeDomainViewModel.HorizontalDivisionsAttribute.CurrentValue.Value;
				// The major divisions are set from the current attribute value, for example 10
				// divisions gives 10 equal graticule columns across the range.
				horizontalRangeScale.MajorDivisions.Mode = new GraticuleRangeDivisionsMode(numberOfGraticuleDivisions);
			}

			// Marking the event handled stops it from bubbling to parent elements after the
			// graticule update.
			e.Handled = true;
		}

		private void FrequencyDomainGraph_OnMouseWheelZoom(object sender, RoutedEventArgs e)
		{
			GraphPanZoomInteractionsUtility.ProcessZoomRoutedEventArgs(e, _frequencyDomainViewModel.Zoom);
		}

		private void FrequencyDomainGraph_OnMouseDownPan(object sender, RoutedEventArgs e)
		{
			// Passing null as the item handler means drags on the frequency-domain graph never
			// move individual items.
			GraphPanZoomInteractionsUtility.ProcessPanRoutedEventArgs(e, _frequencyDomainViewModel.PanHorizontal, _frequencyDomainViewModel.PanVertical, null);
		}

		private void FrequencyDomainGraph_OnMouseDoubleClickPanZoom(object sender, RoutedEventArgs e)
		{
			GraphPanZoomInteractionsUtility.ProcessMouseClickRoutedEventArgsForZoom(e, _frequencyDomainViewModel.Zoom);
		}

		private void FrequencyDomainGraph_OnPanningComplete(object sender, RoutedEventArgs e)
		{
			// Tells the frequency-domain view model that the drag has ended.
			_frequencyDomainViewModel.EndPan();
		}

		private IList<PannableItemImmutableInformation> GetThumbnailPannableItems()
		{
			// The thumbnail has only horizontal items: the two time cursors and the trigger
			// position. Both cursors use PannableItemType.Cursor1 and are told apart by index 1 or
			// 2.
			return new List<PannableItemImmutableInformation>
			{
				new PannableItemImmutableInformation(PannableItemType.Cursor1, 1, Orientation.Horizontal, ThumbnailGraphCursorOneTimeCursorRenderer, null, _timeDomainViewModel.CursorCollectionViewModel.CursorOne.HorizontalHandle),
				new PannableItemImmutableInformation(PannableItemType.Cursor1, 2, Orientation.Horizontal, ThumbnailGraphCursorTwoTimeCursorRenderer, null, _timeDomainViewModel.CursorCollectionViewModel.CursorTwo.HorizontalHandle),
				new PannableItemImmutableInformation(PannableItemType.Trigger, 1, Orientation.Horizontal, ThumbnailGraphTriggerPositionRenderer, null, _timeDomainViewModel.Triggers.TriggerPositionHandle),
			};
		}

		private IList<PannableItemImmutableInformation> GetMainGraphPannableItems()
		{
			// The horizontal items are created first because each vertical item takes the
			// horizontal item of the same cursor as an argument, tying the two handles of one
			// cursor together.
			var cursor1Horizontal = new PannableItemImmutableInformation(PannableItemType.Cursor1, 1, Orientation.Horizontal, MainGraphCursorOneTimeCursorRenderer, null, _timeDomainViewModel.CursorCollectionViewModel.CursorOne.HorizontalHandle);
			var cursor2Horizontal = new PannableItemImmutableInformation(PannableItemType.Cursor1, 2, Orientation.Horizontal, MainGraphCursorTwoTimeCursorRenderer, null, _timeDomainViewModel.CursorCollectionViewModel.CursorTwo.HorizontalHandle);
			var cursor1Vertical = new PannableItemImmutableInformation(PannableItemType.Cursor1, 1, Orientation.Vertical, MainGraphCursorOneVoltageCursorRenderer, cursor1Horizontal, _timeDomainViewModel.CursorCollectionViewModel.CursorOne.VerticalHandle);
			var cursor2Vertical = new PannableItemImmutableInformation(PannableItemType.Cursor1, 2, Orientation.Vertical, MainGraphCursorTwoVoltageCursorRenderer, cursor2Horizontal, _timeDomainViewModel.CursorCollectionViewModel.CursorTwo.VerticalHandle);
			var mainGraphPannableItems = new List<PannableItemImmutableInformation>
			{
				cursor1Horizontal,
				cursor2Horizontal,
				cursor1Vertical,
				cursor2Vertical
			};
			return mainGraphPannableItems;
		}

		private void MainGraph_PlotAreaMouseLeave(object sender, MouseEventArgs e)
		{
			// Leaving the plot area puts back the instrument menu, so a right-click outside the
			// plot shows instrument items instead of graph items.
			MainGraph.SetValue(ContextMenuServiceExtensions.ContextMenuServiceProperty, _instrumentContextMenuService);
		}

		private void MainGraph_PlotAreaMouseEnter(object sender, MouseEventArgs e)
		{
			// Entering the plot area installs the graph's own menu service.
			MainGraph.SetValue(ContextMenuServiceExtensions.ContextMenuServiceProperty, _timeDomainViewModel.GraphContextMenuService);
		}

		private void FrequencyDomainGraph_PlotAreaMouseLeave(object sender, MouseEventArgs e)
		{
			// Same swap as on the main graph: the instrument menu applies outside the
			// frequency-domain plot area.
			FrequencyDomainGraph.SetValue(ContextMenuServiceExtensions.ContextMenuServiceProperty, _instrumentContextMenuService);
		}

		private void FrequencyDomainGraph_PlotAreaMouseEnter(object sender, MouseEventArgs e)
		{
			// The frequency-domain view model supplies the menu used inside its plot area.
			FrequencyDomainGraph.SetValue(ContextMenuServiceExtensions.ContextMenuServiceProperty, _frequencyDomainViewModel.GraphContextMenuService);
		}
	}
}
