using NationalInstruments.Controls;
using NationalInstruments.Controls.Graphs;
using NationalInstruments.Controls.Numerics;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.Controls.Shell;
using NationalInstruments.InstrumentFramework.Conditions.Internal;
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.InstrumentFramework.Controls.Menu;
using NationalInstruments.InstrumentFramework.Cursors;
using NationalInstruments.InstrumentFramework.Dataflow;
using NationalInstruments.InstrumentFramework.Dataflow.ComponentModel;
using NationalInstruments.InstrumentFramework.Dataflow.ComponentModel.Helpers.Internal;
using NationalInstruments.InstrumentFramework.Dataflow.ComponentModel.Instruments;
using NationalInstruments.InstrumentFramework.Scope.Triggers.Internal;
using NationalInstruments.Semiconductor.Specifications.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
	/// <summary>
	/// View model for a Scope time domain visualization context.
	/// </summary>
	internal sealed class TimeDomainViewModel : BaseViewModel, IChannelCollectionObserver, IFinalizeViewModelObserver
	{
		#region Fields

		private const int MaximumVerticalDivisions = 8;

		private const double MinimumHorizontalDivisions = 1.0;

		private readonly InstrumentViewModel _instrumentViewModel;
		private readonly Timing _timing;
		private readonly IStringViewModelAttribute _selectedChannelName;
		private readonly TimeRange _mainGraphTimeRange;
		private TimeDomainChannelViewModel _channelBeingPanned;
		private double _channelTargetVerticalPosition;
		private TimeDomainChannelViewModel _selectedChannelViewModel;
		private double _plotAreaWidth;
		private double _plotAreaHeight;
		private bool _clearPersistenceOnNextFetch;
		private DateTime _lastGraphUpdateTime;
		private bool _lastThumbnailClickWasOnViewport;
		private readonly IDictionary<ITimeDomainChannel, IViewModelAttributeActionList> _channelViewModelAttributeActionListLookup = new Dictionary<ITimeDomainChannel, IViewModelAttributeActionList>();
		private readonly IDictionary<ITimeDomainChannel, TimeDomainChannelViewModel> _channelViewModelForTimeDomainChannels = new Dictionary<ITimeDomainChannel, TimeDomainChannelViewModel>();
		private readonly ISet<PannableItemImmutableInformation> _pannableItemsBeingPanned = new HashSet<PannableItemImmutableInformation>();
		private IRange _mainGraphHorizontalAxisRange = new Range<double>(0, 0);
		private IRange _verticalAxisRange = new Range<double>(0, 0);
		private IRange _thumbnailGraphHorizontalAxisRange = new Range<double>(0, 0);
		private IRange _thumbnailOpaqueOverlayLeftRange = new Range<double>(0, 0);
		private IRange _thumbnailOpaqueOverlayRightRange = new Range<double>(0, 0);
		private double _thumbnailPanFractionOffset = double.PositiveInfinity;

		#endregion

		#region Constructor

		/// <summary>
		/// Constructs a new instance of the <see cref="TimeDomainViewModel"/> class.
		/// </summary>
		/// <param name="instrumentViewModel">View model for the parent instrument that this visualization is a part of.</param>
		public TimeDomainViewModel(InstrumentViewModel instrumentViewModel)
		{
			_instrumentViewModel = instrumentViewModel;
			IInstrument instrument = _instrumentViewModel.Instrument;

			InstrumentMemento instrumentMemento = _instrumentViewModel.InstrumentMemento;
			_timing = instrumentMemento.Timing;

			instrument.QueryService<IPinMapService>().First();

			CursorCollectionViewModel = new CursorCollectionViewModel(instrumentViewModel, instrumentMemento.Cursors, PlaceCursorHandler);
			Triggers = new TriggersViewModel(instrumentViewModel);
			_mainGraphTimeRange = new TimeRange(instrumentViewModel, _timing.MainGraphCenterTime, _timing.MainGraphTimeSpan, () => _timing.TriggerTiming.ViewportPanFinishedRequiresUpdateConfiguration);

			IIntegerViewModelAttributeFactory pixelsPerDivisionAttributeFactory = _timing.PixelsPerDivision;
			IAttributeUpdateStrategy instrumentAsAttributeUpdateStrategy = instrument;
			PixelsPerDivisionAttribute = pixelsPerDivisionAttributeFactory.CreateIntegerViewModelAttribute(instrumentAsAttributeUpdateStrategy);

			IIntegerViewModelAttributeFactory thumbnailWidthInPixelsAttributeFactory = _timing.ThumbnailWidthInPixels;
			ThumbnailWidthInPixelsAttribute = thumbnailWidthInPixelsAttributeFactory.CreateIntegerViewModelAttribute(instrumentAsAttributeUpdateStrategy);

			IDoubleViewModelAttributeFactory horizontalDivisionsFactory = _timing.MainGraphHorizontalDivisions;
			HorizontalDivisionsAttribute = horizontalDivisionsFactory.CreateDoubleViewModelAttribute(instrumentAsAttributeUpdateStrategy);

			_selectedChannelName = _instrumentViewModel.InstrumentMemento.SelectedChannelName.CreateStringViewModelAttribute(instrumentAsAttributeUpdateStrategy, null);

			// Clearing is only offered while a persistence mode other than Disabled is active.
			var clearPersistenceCommand = new RelayCommand(_ => ClearPersistence(), _ => instrument?.Memento is InstrumentMemento m && m.TimeDisplay.DisplayPersistenceMode.CurrentValue != PersistenceMode.Disabled);
			TimeDomainPersistenceViewModel = new PersistenceViewModel(clearPersistenceCommand);

			GraphSettingsButton = new ShellToggleButton()
			{
				Style = ScopeResources.Instance["GraphSettingsButtonStyle"] as Style
			};
			_ = GraphSettingsButton.SetHelpSourceId("Scope.GraphConfiguration");

			ZoomToFitCommand = new RelayCommand(
				_ =>
				{
					// Zoom to fit runs as a hardware update that notifies and refetches the
					// visualizers.
					instrument.UpdateHardwareWithAction(new UpdateAction(
						() =>
						{
							instrumentMemento.ZoomSettingsToFitRecord();
						},
						UpdateBehavior.NotifyVisualizers | UpdateBehavior.FetchVisualizers));
				});

			RegisterAttributeNotificationLists();

			_instrumentViewModel.AddFinalizeObserver(this);

			instrument.AddChannelCollectionObserver(this);

			GraphContextMenuService = new ContextMenuService((contextMenuRoutedEvenArgs) =>
			{
				return GetGraphContextMenu(contextMenuRoutedEvenArgs);
			});
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the channel view models.
		/// </summary>
		public IEnumerable<TimeDomainChannelViewModel> Channels
		{
			get
			{
				return _channelViewModelForTimeDomainChannels.Values;
			}
		}

		/// <summary>
		/// Gets a value indicating whether any channels are shown in visualization.
		/// </summary>
		public bool ChannelSelectionEnabled
		{
			get
			{
				return SelectableChannels.Any();
			}
		}

		/// <summary>
		/// Gets the list of channel view models ordered by plot index.
		/// </summary>
		public IList<TimeDomainChannelViewModel> ChannelViewModels
		{
			get
			{
				return _channelViewModelForTimeDomainChannels.Values.OrderBy(x => x.PlotIndex).ToList();
			}
		}

		/// <summary>
		/// Gets the cursor collection view model.
		/// </summary>
		public CursorCollectionViewModel CursorCollectionViewModel { get; }

		/// <summary>
		/// Gets the thumbnail fraction position of cursor one along the horizontal axis.
		/// </summary>
		public double CursorOneThumbnailFractionalPosition => GetCursorPositionInThumbnail(CursorCollectionViewModel.CursorOne);

		/// <summary>
		/// Gets the thumbnail fraction position of cursor two along the horizontal axis.
		/// </summary>
		public double CursorTwoThumbnailFractionalPosition => GetCursorPositionInThumbnail(CursorCollectionViewModel.CursorTwo);

		/// <summary>
		/// Gets the graph's context menu service.
		/// </summary>
		public ContextMenuService GraphContextMenuService { get; }

		/// <summary>
		/// Gets the shell toggle button.
		/// </summary>
		public ShellToggleButton GraphSettingsButton { get; }

		/// <summary>
		/// Gets the horizontal divisions view attribute.
		/// </summary>
		public IDoubleViewModelAttribute HorizontalDivisionsAttribute { get; }

		/// <summary>
		/// Gets the main graph divisions information.
		/// </summary>
		public IDivisionInformation MainGraphDivisions
		{
			get
			{
				// A missing horizontal division count falls back to 0.
				return new GraphDivisions(HorizontalDivisionsAttribute.CurrentValue ?? default(double), MaximumVerticalDivisions);
			}
		}

		/// <summary>
		/// Gets the horizontal range of the main graph.
		/// </summary>
		public IRange MainGraphHorizontalAxisRange
		{
			get
			{
				return _mainGraphHorizontalAxisRange;
			}
			set
			{
				if (!ReferenceEquals(_mainGraphHorizontalAxisRange, value))
				{
					_mainGraphHorizontalAxisRange = value;
					NotifyPropertyChanged(nameof(MainGraphHorizontalAxisRange));
				}
			}
		}

		/// <summary>
		/// Gets the pannable items on the main graph.
		/// </summary>
		public IEnumerable<PannableItemImmutableInformation> MainGraphPannableItems { get; set; }

		/// <summary>
		/// Gets the plots to show on the main graph.
		/// </summary>
		public IEnumerable<IPlotViewModel> MainGraphPlotViewModels
		{
			get
			{
				return _channelViewModelForTimeDomainChannels.Values
					.OrderBy(x => x.PlotIndex)
					.Select(o => o.PlotViewModel);
			}
		}

		/// <summary>
		/// Gets the attribute for pixel per division.
		/// </summary>
		public IIntegerViewModelAttribute PixelsPerDivisionAttribute { get; }

		/// <summary>
		/// Gets the plot area height.
		/// </summary>
		public double PlotAreaHeight
		{
			get
			{
				return _plotAreaHeight;
			}
			set
			{
				if (_plotAreaHeight != value)
				{
					_plotAreaHeight = value;
					NotifyPropertyChanged(nameof(PlotAreaHeight));
				}
			}
		}

		/// <summary>
		/// Gets the plot area width.
		/// </summary>
		public double PlotAreaWidth
		{
			get
			{
				return _plotAreaWidth;
			}
			set
			{
				if (_plotAreaWidth != value)
				{
					_plotAreaWidth = value;
					NotifyPropertyChanged(nameof(PlotAreaWidth));
				}
			}
		}

		/// <summary>
		/// Gets the selectable channels for the tab visualization. In the case of a single channel, this
		/// will show the selected channel. In the case of multiple channels, this will show a list of
		/// channels in the visualization that can be selected.
		/// </summary>
		public IEnumerable<TimeDomainChannelViewModel> SelectableChannels
		{
			get
			{
				return _channelViewModelForTimeDomainChannels.Values.Where(c => c.IsChannelShownInVisualization).OrderBy(c => c.Channel);
			}
		}

		/// <summary>
		/// Gets or sets the selected channel view model.
		/// </summary>
		public TimeDomainChannelViewModel SelectedChannelViewModel
		{
			get
			{
				return _selectedChannelViewModel;
			}
			set
			{
				if (!ReferenceEquals(_selectedChannelViewModel, value))
				{
					_selectedChannelViewModel = value;
					// Assigning null throws here, because the name and vertical axis range are
					// read from the new value.
					_selectedChannelName.CurrentValue = value.Name;

					// The graph's shared vertical axis follows the selected channel's main axis
					// range.
					VerticalAxisRange = _selectedChannelViewModel.MainGraphVerticalAxis.Range;

					NotifyPropertyChanged(nameof(SelectedChannelViewModel));
				}
			}
		}

		/// <summary>
		/// Gets the horizontal range of the thumbnail graph.
		/// </summary>
		public IRange ThumbnailGraphHorizontalAxisRange
		{
			get
			{
				return _thumbnailGraphHorizontalAxisRange;
			}
			set
			{
				if (!ReferenceEquals(_thumbnailGraphHorizontalAxisRange, value))
				{
					_thumbnailGraphHorizontalAxisRange = value;
					NotifyPropertyChanged(nameof(ThumbnailGraphHorizontalAxisRange));
				}
			}
		}

		/// <summary>
		/// Gets the pannable items on the thumbnail graph. 
		/// </summary>
		public IEnumerable<PannableItemImmutableInformation> ThumbnailPannableItems { get; set; }

		/// <summary>
		/// Gets the plots to show on the thumbnail graph.
		/// </summary>
		public IEnumerable<IPlotViewModel> ThumbnailGraphPlotViewModels
		{
			get
			{
				return _channelViewModelForTimeDomainChannels.Values
					.OrderBy(x => x.PlotIndex)
					.Select(o => o.ThumbnailPlotGraphViewModel);
			}
		}

		/// <summary>
		/// Gets whether the thumbnail graph shows only part of the fetched waveform data.
		/// </summary>
		public bool ThumbnailGraphShortened
		{
			get { return _timing.DataDisplay.CurrentValue == DataDisplayMode.OnDemand; }
		}

		/// <summary>
		/// Gets the range for the left portion of the thumbnail graph that is not covered by the
		/// main graph and should be rendered opaque.
		/// </summary>
		public IRange ThumbnailOpaqueOverlayLeftRange
		{
			get
			{
				return _thumbnailOpaqueOverlayLeftRange;
			}
			set
			{
				if (!ReferenceEquals(_thumbnailOpaqueOverlayLeftRange, value))
				{
					_thumbnailOpaqueOverlayLeftRange = value;
					NotifyPropertyChanged(nameof(ThumbnailOpaqueOverlayLeftRange));
				}
			}
		}

		/// <summary>
		/// Gets the range for the right portion of the thumbnail graph that is not covered by the
		/// main graph and should be rendered opaque.
		/// </summary>
		public IRange ThumbnailOpaqueOverlayRightRange
		{
			get
			{
				return _thumbnailOpaqueOverlayRightRange;
			}
			set
			{
				if (!ReferenceEquals(_thumbnailOpaqueOverlayRightRange, value))
				{
					_thumbnailOpaqueOverlayRightRange = value;
					NotifyPropertyChanged(nameof(ThumbnailOpaqueOverlayRightRange));
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether custom gating is enabled or not.
		/// </summary>
		public bool CustomGatingEnabled
		{
			get
			{
				return _instrumentViewModel.InstrumentMemento.MeasurementSettings.Gating.CurrentValue == Gating.Custom;
			}
		}

		/// <summary>
		/// Gets the range of the gate placement.
		/// </summary>
		public IRange CustomGatingRange
		{
			get
			{
				if (!CustomGatingEnabled)
				{
					// When gating is not custom, an empty range from 0 to 0 is returned, so
					// nothing is drawn.
					return new Range<double>(0, 0);
				}
				else
				{
					IRange range = _instrumentViewModel.InstrumentMemento.GetMeasurementTimeRange();
					return new Range<double>(range.Minimum, range.Maximum);
				}
			}
		}

		/// <summary>
		/// Gets the attribute for the thumbnail width in pixels.
		/// </summary>
		public IIntegerViewModelAttribute ThumbnailWidthInPixelsAttribute { get; }

		/// <summary>
		/// Gets the time domain persistence view model.
		/// </summary>
		public PersistenceViewModel TimeDomainPersistenceViewModel { get; }

		/// <summary>
		/// Gets the thumbnail fraction position of the trigger along the horizontal axis.
		/// </summary>
		public double TriggerPositionThumbnailFractionalPosition
		{
			get
			{
				// Calculates the position of the trigger glyph based on trigger time and the time range
				// of the thumbnail graph and should not be affected by DisplayCoercion.
				double triggerTimeInSec = _timing.TriggerTiming.TriggerTime.CurrentValue;
				// The trigger time is mapped straight onto the thumbnail range. A trigger at 0 on
				// a -5 ms to 5 ms thumbnail gives 0.5.
				return ThumbnailGraphHorizontalAxisRange.GetFractionAcrossRange(triggerTimeInSec);
			}
		}

		/// <summary>
		/// Gets the triggers visualization view model.
		/// </summary>
		public TriggersViewModel Triggers { get; }

		/// <summary>
		/// Gets the selected axis range of the graph.
		/// </summary>
		public IRange VerticalAxisRange
		{
			get
			{
				return _verticalAxisRange;
			}
			set
			{
				if (!ReferenceEquals(_verticalAxisRange, value))
				{
					_verticalAxisRange = value;
					NotifyPropertyChanged(nameof(VerticalAxisRange));
				}
			}
		}

		/// <summary>
		/// Gets the vertical axis range division mode.
		/// </summary>
		public string VerticalAxisRangeDivisionsMode
		{
			get
			{
				// 8 divisions are bounded by 9 grid lines.
				return $"Count: {MaximumVerticalDivisions + 1}";
			}
		}

		/// <summary>
		/// Gets the command for coercing the time range.
		/// </summary>
		public ICommand ZoomToFitCommand { get; }

		/// <summary>
		/// Gets the waveform data for the graph.
		/// </summary>
		public NotifyingCollection<Spectrum<double>> WaveformData { get; } = new NotifyingCollection<Spectrum<double>>();

		/// <summary>
		/// Gets the thumbnail data for the graph.
		/// </summary>
		public NotifyingCollection<Spectrum<double>> ThumbnailData { get; } = new NotifyingCollection<Spectrum<double>>();

		#endregion

		#region IChannelCollectionObserver Members

		/// <summary>
		/// Handles the event when new channels are added.
		/// </summary>
		/// <param name="channelCollection">Owner of the channels.</param>
		/// <param name="channels">Channel collection.</param>
		public void OnAddChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels)
		{
			// Create the view model for the added channel.
			UpdateViewModelChannels(channelCollection, channels);

			// Update waveform data on the graph.
			UpdateWaveformData();
		}

		/// <summary>
		/// Handles the event when existing channels are removed.
		/// </summary>
		/// <param name="channelCollection">Owner of the channels.</param>
		/// <param name="channels">Channel collection.</param>
		public void OnRemoveChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels)
		{
			// Identify the removed time domain channels and remove channel view models.
			foreach (ITimeDomainChannel timeDomainChannel in channels.OfType<ITimeDomainChannel>())
			{
				// The removed channel must have been registered by UpdateViewModelChannels. An
				// unknown channel makes the dictionary lookup throw.
				_instrumentViewModel.RemoveAttributeActionList(_channelViewModelAttributeActionListLookup[timeDomainChannel]);
				_channelViewModelAttributeActionListLookup.Remove(timeDomainChannel);

				// The channel's own action lists are unregistered before its view model is
				// dropped, so later attribute changes do not reach a removed view model.
				_channelViewModelForTimeDomainChannels[timeDomainChannel].UnregisterAttributeActionLists();

				_channelViewModelForTimeDomainChannels.Remove(timeDomainChannel);
			}

			// Reset the plot index for all channel view models.
			SortedSet<int> sortedPlotIndices = new SortedSet<int>();
			foreach (var channelViewModel in _channelViewModelForTimeDomainChannels.Values)
			{
				sortedPlotIndices.Add(channelViewModel.PlotIndex);
			}

			int plotIndexIndex = 0;
			foreach (int plotIndex in sortedPlotIndices)
			{
				// This closes the gaps left by removed channels while keeping their relative
				// order. Indices 0, 2 and 3 become 0, 1 and 2. First assumes plot indices are
				// unique among the remaining channels.
				var channel = _channelViewModelForTimeDomainChannels.Values.First(x => x.PlotIndex == plotIndex);
				channel.PlotIndex = plotIndexIndex;
				plotIndexIndex++;
			}

			// Reset the collections and record the plot view models. Update waveform data on the graph.
			ResetCollections();
			UpdateWaveformData();
		}

		/// <summary>
		/// Handles the event when existing channels are updated.
		/// </summary>
		/// <param name="channelCollection">Owner of the channels.</param>
		/// <param name="channels">Channel collection.</param>
		public void UpdateChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels)
		{
			// Select a channel to store in SelectedChannelViewModel
			ITimeDomainChannel selectedChannel = channels.OfType<ITimeDomainChannel>().First(channel => channel.Name.CurrentValue == _selectedChannelName.CurrentValue);
			// Update the channel view models and waveform data.
			UpdateViewModelChannels(channelCollection, channels);

			// Set SelectedChannelViewModel from the stored selected channel
			SetSelectedChannelViewModel(selectedChannel);
			UpdateWaveformData();
		}

		#endregion

		#region IFinalizeViewModelObserver Members

		/// <summary>
		/// Event to dispose of resources at finalization.
		/// </summary>
		public void FinalizeViewModel()
		{
			// Remove TimeDomainViewModel from observing events from channels.
			_instrumentViewModel.Instrument.RemoveChannelCollectionObserver(this);
		}

		#endregion
		#region Public Methods

		/// <summary>
		/// Clears the waveform, persistence, and measurements from the Scope screen. When clearing model,
		/// the fetched waveform and measurements are also cleared.
		/// </summary>
		/// <param name="clearModel">A value indicating whether to clear the instrument model.</param>
		public void ClearGraph(bool clearModel)
		{
			WaveformData.Clear();
			// In on-demand mode the thumbnail keeps its placeholder and is replaced on the next
			// fetch.
			if (_timing.DataDisplay.CurrentValue == DataDisplayMode.Live)
			{
				// Clear thumbnail as well, unless OnDemand thumbnail is being displayed (in which case the thumbnail will be cleared on fetch).
				ThumbnailData.Clear();
			}

			ClearPersistence();

			// Each channel is cleared in its own hardware update action, and visualizers are
			// fetched again afterwards.
			if (clearModel)
			{
				IEnumerable<ITimeDomainChannel> allChannels = _instrumentViewModel.InstrumentMemento.GetTimeDomainChannels();
				foreach (ITimeDomainChannel channel in allChannels)
				{
					_instrumentViewModel.Instrument.UpdateHardwareWithAction(new UpdateAction(() =>
					{
						channel.ClearWaveformAndMeasurements();
					},
					UpdateBehavior.FetchVisualizers | UpdateBehavior.NotifyConfigurationPanel));
				}
			}
		}

		/// <summary>
		/// Clears the persistence on the next fetch.
		/// </summary>
		public void ClearPersistenceOnNextFetch()
		{
			ClearPersistence();

			// Persistence is cleared now and again once the next fetch arrives, so traces drawn
			// with the old settings do not linger.
			_clearPersistenceOnNextFetch = true;
		}

		/// <summary>
		/// Enables the default channel.
		/// </summary>
		public void DefaultSetup()
		{
			// Show all channels
			foreach (TimeDomainChannelViewModel timeDomainChannelViewModel in ChannelViewModels)
			{
				timeDomainChannelViewModel.PlotVisible.CurrentValue = true;
			}
		}

		/// <summary>
		/// Ends panning, if any panning is happening.
		/// </summary>
		/// <remarks>
		/// WPF's built in mouse capturing triggers a MouseLeftButtonUp event when mouse moved outside
		/// the browser plugin window (with left button held down). A workaround by using
		/// System.Windows.UIElement's CaptureMouse, ReleaseMouseCapture, and IsMouseCaptured
		/// does not work since those rely on WPF's built in mouse capturing. We end up implementing
		/// this workaround and directly call EndPan to emulate a pointer release event.
		/// </remarks>
		public void EndPan()
		{
			bool isDataInteracted = false;
			if (_pannableItemsBeingPanned.Any())
			{
				foreach (var pannableItem in _pannableItemsBeingPanned)
				{
					// Each item that received a start gets its completed command here, so every
					// started position change is closed.
					pannableItem.GraphPositionViewModel.PositionChangeCompletedCommand.Execute(null);
				}

				// if we panned anything but the trigger line, we have interacted with the data
				isDataInteracted = _pannableItemsBeingPanned.Any(item => item.PannableItemType != PannableItemType.Trigger);

				_pannableItemsBeingPanned.Clear();
			}

			if (_channelBeingPanned != null)
			{
				_channelBeingPanned.VerticalPositionHandle.PositionChangeCompletedCommand.Execute(null);
				_channelBeingPanned = null;

				// Always update persistence after panning a channel
				isDataInteracted = true;
			}

			if (_mainGraphTimeRange.IsPanning)
			{
				_mainGraphTimeRange.EndPan();

				// Always update persistence after panning the main graph
				isDataInteracted = true;
			}

			// This runs even when nothing was panned, so the glyphs and overlays always match the
			// final time range.
			UpdateHorizontalPositioning();

			if (isDataInteracted)
			{
				ClearPersistenceOnNextFetch();
			}
		}

		/// <summary>
		/// Gets whether the mouse (probably) went down on the viewport in the thumbnail graph and what the offset is.
		/// </summary>
		/// <param name="targetFractionInGraph">The fraction across the thumbnail graph at which to check for the viewport.</param>
		/// <param name="targetFractionIsInViewport">If <see langword="true"/>, the target fraction is likely the viewport.</param>
		/// <param name="targetFractionalDistanceFromViewportCenter">The fractional distance from the targetFractionInGraph to the center of the viewport along the thumbnail.</param>
		public void GetThumbnailViewportInformation(double targetFractionInGraph, out bool targetFractionIsInViewport, out double targetFractionalDistanceFromViewportCenter)
		{
			// Get what the x value is where this click happened.
			double targetXValue = ThumbnailGraphHorizontalAxisRange.GetRangeValueAtFraction(targetFractionInGraph);

			// Then calculate whether it anywhere within the main graph x range.
			targetFractionIsInViewport = MainGraphHorizontalAxisRange.IsInsideRange(targetXValue);

			// Then get the x value for the middle of main graph
			double xValueOfMiddleOfMainGraph = MainGraphHorizontalAxisRange.GetMidpoint();

			// And the fraction of that is on the thumbnail, and calculate the difference. We'll use this for panning later, if we end up doing it.
			double targetXFractionOfViewportCenter = ThumbnailGraphHorizontalAxisRange.GetFractionAcrossRange(xValueOfMiddleOfMainGraph);
			// This gives the signed fraction distance from the pointer to the viewport center,
			// measured in thumbnail fractions. A click at 0.6 with the viewport centered at 0.5
			// gives 0.1. Dragging later subtracts this so the viewport does not jump to center
			// under the pointer.
			targetFractionalDistanceFromViewportCenter = targetFractionInGraph - targetXFractionOfViewportCenter;
		}

		/// <summary>
		/// Called when the time graph's size has changed.
		/// </summary>
		/// <param name="plotAreaSize">The new plot area size.</param>
		/// <param name="horizontalDivisionsChanged">Whether this resize resulted in the horizontal grid line count changing.</param>
		public void OnGraphSizeChanged(Size plotAreaSize, out bool horizontalDivisionsChanged)
		{
			PlotAreaWidth = plotAreaSize.Width;
			PlotAreaHeight = plotAreaSize.Height;

			// A zero or negative size, such as a collapsed layout, leaves the division count and
			// pixels per division unchanged. Only the stored plot size is updated.
			if (plotAreaSize.Height > 0 && plotAreaSize.Width > 0)
			{
				// Calculate horizontal divisions with 2:3 vertical to horizontal pixel ratio.
				double horizontalDivisions = Math.Max((plotAreaSize.Width / plotAreaSize.Height) * (2.0 / 3.0) * MainGraphDivisions.VerticalDivisions, MinimumHorizontalDivisions);
				// The attributes are written only on a real change, so a resize that keeps the
				// ratio reports horizontalDivisionsChanged as false.
				if (HorizontalDivisionsAttribute.CurrentValue != horizontalDivisions)
				{
					HorizontalDivisionsAttribute.CurrentValue = horizontalDivisions;
					// Rounds up so the divisions always cover the full width. In the 1200 x 400
					// case, ceil(1200 / 16) = 75 pixels per division; a width of 1000 with 16
					// divisions gives 63.
					PixelsPerDivisionAttribute.CurrentValue = (int)Math.Ceiling(plotAreaSize.Width / horizontalDivisions);
					horizontalDivisionsChanged = true;
					return;
				}
			}
			horizontalDivisionsChanged = false;
		}

		/// <summary>
		/// Pans the item, without updating instrument settings.
		/// </summary>
		/// <param name="isMainGraph">If <see langword="true"/>, the item is on the main graph, otherwise the item is on the thumbnail.</param>
		/// <param name="pannableItem">The pannable item.</param>
		/// <param name="fractionOfGraph">The fraction of the graph.</param>
		public void PanItem(bool isMainGraph, PannableItemImmutableInformation pannableItem, double fractionOfGraph)
		{
			var graphPositionViewModel = pannableItem.GraphPositionViewModel;

			// The first time we move is when the position change started
			bool isPositionChangeStarted = !_pannableItemsBeingPanned.Contains(pannableItem);
			if (isPositionChangeStarted)
			{
				_pannableItemsBeingPanned.Add(pannableItem);
			}

			// Get the new value for the pannable item based on whether it's a time or vertical axis item.
			// If main graph, we have to reverse the mouse axis for vertical axes since graph coordinates goes from positive at top to negative at bottom, and our mouse
			// logic does the opposite. For the thumbnail, vertical doesn't make sense, so don't touch that part. Same for the time axis.
			double divisions = GetDivisionsAtFraction(isMainGraph, pannableItem.Orientation == Orientation.Horizontal, fractionOfGraph);

			// Position change is raised on a drop if we are currently dragging
			// Position change initiated is raised on a drop if we are currently in hover display
			GraphPanZoomInteractionsUtility.PanItem(graphPositionViewModel, isPositionChangeStarted, divisions);
		}

		/// <summary>
		/// Pans the main graph item, without updating instrument settings.
		/// </summary>
		/// <param name="pannableItem">The pannable item.</param>
		/// <param name="fractionOfGraph">The fraction of the graph.</param>
		public void PanMainGraphItem(PannableItemImmutableInformation pannableItem, double fractionOfGraph)
		{
			PanItem(true, pannableItem, fractionOfGraph);
		}

		/// <summary>
		/// Pans the main graph horizontally, without updating instrument settings.
		/// </summary>
		/// <param name="fractionChanged">The fraction change.</param>
		public void PanMainGraphHorizontally(double fractionChanged)
		{
			double change = fractionChanged * MainGraphHorizontalAxisRange.GetSpan();

			// The fraction is scaled by the current span. A drag of 0.25 over a 10 ms span pans by
			// 2.5 ms.
			_mainGraphTimeRange.PanDifference(change);

			UpdateHorizontalPositioningAndClearPersistence();
		}

		/// <summary>
		/// Pans the main graph vertically, without updating instrument settings.
		/// </summary>
		/// <param name="fractionChanged">The fraction change.</param>
		public void PanMainGraphVertically(double fractionChanged)
		{
			try
			{
				// When the selected channel changes mid-drag, the old channel's pan is completed
				// before the new one is started. This keeps each handle's started and completed
				// commands paired.
				if (!ReferenceEquals(_channelBeingPanned, SelectedChannelViewModel))
				{
					if (_channelBeingPanned != null)
					{
						Verifier.VerifyValueIsNotNull(_channelBeingPanned.VerticalPositionHandle, nameof(_channelBeingPanned.VerticalPositionHandle) + " 1");
						Verifier.VerifyValueIsNotNull(_channelBeingPanned.VerticalPositionHandle.PositionChangeCompletedCommand, nameof(_channelBeingPanned.VerticalPositionHandle.PositionChangeCompletedCommand));
					}

					// Complete any panning on old channel.
					_channelBeingPanned?.VerticalPositionHandle.PositionChangeCompletedCommand.Execute(null);

					// Record target selected channel.
					_channelBeingPanned = SelectedChannelViewModel;

					// Record new position.
					Verifier.VerifyValueIsNotNull(_channelBeingPanned, nameof(_channelBeingPanned) + " 1");
					Verifier.VerifyValueIsNotNull(_channelBeingPanned.VerticalPositionHandle, nameof(_channelBeingPanned.VerticalPositionHandle) + " 2");
					// The target position is kept here and built up from the fraction deltas,
					// rather than read back from the handle on each move.
					_channelTargetVerticalPosition = _channelBeingPanned.VerticalPositionHandle.Position;

					Verifier.VerifyValueIsNotNull(_channelBeingPanned.VerticalPositionHandle.PositionChangeStartedCommand, nameof(_channelBeingPanned.VerticalPositionHandle.PositionChangeStartedCommand));
					_channelBeingPanned.VerticalPositionHandle.PositionChangeStartedCommand.Execute(null);
				}

				// Record vertical position difference.
				double vertDiff = MaximumVerticalDivisions * fractionChanged;
				_channelTargetVerticalPosition += vertDiff;

				// Update vertical offset.
				Verifier.VerifyValueIsNotNull(_channelBeingPanned, nameof(_channelBeingPanned) + " 2");
				Verifier.VerifyValueIsNotNull(_channelBeingPanned.VerticalPositionHandle, nameof(_channelBeingPanned.VerticalPositionHandle) + " 3");
				_channelBeingPanned.VerticalPositionHandle.Position = _channelTargetVerticalPosition;
				Verifier.VerifyValueIsNotNull(_channelBeingPanned.VerticalPositionHandle.PositionChangedCommand, nameof(_channelBeingPanned.VerticalPositionHandle.PositionChangedCommand));
				_channelBeingPanned.VerticalPositionHandle.PositionChangedCommand.Execute(null);
			}
			catch (Exception e)
			{
				NationalInstruments.Core.Log.ReportError(ErrorMessage.NoError, e, "Unexpected exception while panning the main graph.");
			}
		}

		/// <summary>
		/// Pans the thumbnail graph on mouse move, without updating instrument settings.
		/// </summary>
		/// <param name="fractionChanged">The fraction change.</param>
		public void PanThumbnailGraphOnMouseMove(double fractionChanged)
		{
			// The offset comes from the last single left click. It keeps the same part of the
			// viewport under the pointer while dragging.
			PanThumbnailTo(fractionChanged - _thumbnailPanFractionOffset);
		}

		/// <summary>
		/// Pans ths thumbnail to the new fraction position and raises necessary events, without updating the instrument settings.
		/// </summary>
		/// <param name="newCenterFraction">The new center fraction.</param>
		public void PanThumbnailTo(double newCenterFraction)
		{
			// Get the time value the mouse click corresponds to along the thumbnail graph
			double timeChangeInSeconds = ThumbnailGraphHorizontalAxisRange.GetRangeValueAtFraction(newCenterFraction);
			PanTo(timeChangeInSeconds);
		}

		/// <summary>
		/// Set the selected channel view model.
		/// </summary>
		/// <param name="channel">Channel to be selected.</param>
		public void SetSelectedChannelViewModel(ITimeDomainChannel channel)
		{
			SelectedChannelViewModel = _channelViewModelForTimeDomainChannels[channel];
		}

		/// <summary>
		/// Handles mouse single click on the thumbnail graph without updating the instrument.
		/// </summary>
		/// <param name="mouseButton">The mouse button that was clicked.</param>
		/// <param name="fractionChanged">The fraction changed.</param>
		/// <param name="pannableItemCaptured">When <see langword="true"/>, indicates that a pannable item was captured.</param>
		public void ThumbnailGraphOnMouseSingleClick(MouseButton mouseButton, double fractionChanged, bool pannableItemCaptured)
		{
			GetThumbnailViewportInformation(fractionChanged, out bool realTargetFractionIsInViewport, out double realClickDistanceFromViewportCenterFraction);

			// Only pan using the left button
			if (mouseButton == MouseButton.Left)
			{
				// Only pan using single click on the thumbnail graph if the mouse click was on the thumbnail graph
				if (!double.IsNaN(realClickDistanceFromViewportCenterFraction) && !pannableItemCaptured)
				{
					_lastThumbnailClickWasOnViewport = realTargetFractionIsInViewport;
					if (realTargetFractionIsInViewport)
					{
						// This click might be the start of a pan.
						// On the thumbnail graph, we should pan this viewport - start now.
						// We'll wait for mouse move events to see if we really pan or not
						_thumbnailPanFractionOffset = realClickDistanceFromViewportCenterFraction;
					}
					else
					{
						// Click not on viewport in the main graph
						// Pan so the viewport is at the click, then unsnap it off the center
						PanThumbnailTo(fractionChanged);
						// After a click outside the viewport, the viewport is centered on the
						// click, so later drags should track the pointer with no offset.
						_thumbnailPanFractionOffset = 0;
					}
				}
			}
		}

		/// <summary>
		/// Handles mouse double-click on the thumbnail graph without updating instrument.
		/// </summary>
		/// <param name="mouseButton">The mouse button that was clicked.</param>
		public void ThumbnailGraphOnMouseDoubleClick(MouseButton mouseButton)
		{
			// Only pan using the left button
			if (mouseButton == MouseButton.Left)
			{
				// Calculate where the last click happened
				if (_lastThumbnailClickWasOnViewport)
				{
					// If the last click was on the viewport rectangle, then that viewport to the center
					PanThumbnailTo(0.5);

					// Since we already moved the viewport to the center, just end panning anyway, to make sure triggers/etc get updated positions sent to the visualizers
					EndPan();
				}
			}
		}

		/// <summary>
		/// Updates waveform data on the graph due to pin mapping changes.
		/// </summary>
		public void UpdateForPinAware()
		{
			// Update channel view models.
			foreach (TimeDomainChannelViewModel viewModel in ChannelViewModels)
			{
				viewModel.UpdateForPinAware();
			}

			// Update selectable channels.
			UpdateSelectableChannels();
		}

		/// <summary>
		/// Updates the persistence for all channels.
		/// </summary>
		/// <param name="isPaused">If <see langword="true"/> does not advance any current persistence effects, just renders them.</param>
		public void UpdatePersistence(bool isPaused)
		{
			TimeDomainPersistenceViewModel.UpdatePersistence(_channelViewModelForTimeDomainChannels.Values, _instrumentViewModel.InstrumentMemento.TimeDisplay.DisplayPersistenceMode.CurrentValue, isPaused);
		}

		/// <summary>
		/// Calls UpdateMainGraphWaveformData when the time since last Graph Update process is greater than or equal to the minimum Graph Update interval.
		/// This function is being used to force redraw during infinite persistence mode.
		/// <remarks>
		/// This method works with <see cref="VisualizationViewModel.PeriodicTimer_ElapsedInfinitePersistence"/> to guarantee a minimum Graph Update frequency when infinite persistence mode is enabled.
		/// </remarks>
		/// </summary>
		public void ForceGraphUpdateAfterInterval()
		{
			// This only redraws once at least the infinite persistence timer interval has passed
			// since the last main graph update. It limits redraws between fetches while still
			// guaranteeing one per interval.
			if ((DateTime.UtcNow - _lastGraphUpdateTime) >= VisualizationViewModel.InfinitePersistenceTimerInterval)
			{
				UpdateMainGraphWaveformData();
			}
		}

		/// <summary>
		/// Updates the thumbnail width in pixels attribute.
		/// </summary>
		/// <param name="thumbnailWidthInPixels">The thumbnail width in pixels</param>
		public void UpdateThumbnailWidthInPixels(int thumbnailWidthInPixels)
		{
			ThumbnailWidthInPixelsAttribute.CurrentValue = thumbnailWidthInPixels;
		}

		/// <summary>
		/// Zooms to the desired zoom level.
		/// </summary>
		/// <param name="zoomDirection">Zoom in, zoom out, or blow up.</param>
		/// <param name="fractionOfMainGraphWidth">
		/// Set it to 0.5 (default) if there is no user input.
		/// Set to the mouse's horizontal position along the graph if there is user input.
		/// </param>
		public void Zoom(ZoomDirection zoomDirection, double fractionOfMainGraphWidth)
		{
			double currentTimePerDiv = _timing.TimePerDiv.CurrentValue;

			// Collect the enabled time per division values into a list and sort it
			IList<double> sortedSupportedTimePerDivValues = new List<double>();

			foreach (var pair in _timing.TimePerDiv.SupportedEnumValueInformationPairs)
			{
				if (pair.Value.Enabled)
				{
					sortedSupportedTimePerDivValues.Add(pair.Key);
				}
			}

			// sort the values
			#pragma warning disable SA1503 // Braces should not be omitted
			sortedSupportedTimePerDivValues = sortedSupportedTimePerDivValues.OrderBy(key => key).ToList();
			#pragma warning restore SA1503 // Braces should not be omitted

			int indexChanged = 0;

			// Try to find the index of the current value in the list
			int oldValueIndex = -1;

			// Based on zoom direction, pick the index offset of the desired timePerDiv value
			// Set to new timePerDiv based on what index we get out
			switch (zoomDirection)
			{
				case ZoomDirection.In: indexChanged = -1; // Get the next smallest value from the list
					break;
				case ZoomDirection.Out: indexChanged = 1; // Get the next largest value from the list
					break;
				case ZoomDirection.Blowup: indexChanged = 0; // Use current TimePerDiv
					break;
				default: indexChanged = 0; // Use current TimePerDiv
					break;
			}

			// IndexOf returns -1 when the current time per division is not among the enabled
			// values. The coercion below then maps In, Out and Blowup all to index 0, the smallest
			// enabled value.
			oldValueIndex = sortedSupportedTimePerDivValues.IndexOf(currentTimePerDiv);

			// Coerce the index within the bounds of the list
			int newValueIndex = MathUtility.CoerceIntoRange(0, sortedSupportedTimePerDivValues.Count - 1, oldValueIndex + indexChanged);

			// If the oldValueIndex and newValueIndex are equal, then no updates occur.
			if (newValueIndex == oldValueIndex)
			{
				return;
			}

			double newTimePerDiv = sortedSupportedTimePerDivValues[newValueIndex];

			// Weight the time at this percentage so we can then find the right new graph center time
			double zoomFactor = newTimePerDiv / currentTimePerDiv;
			double timeAtMousePosition = MainGraphHorizontalAxisRange.GetRangeValueAtFraction(fractionOfMainGraphWidth);
			// Keeps the time under the pointer at the same screen fraction after the span changes.
			// With midpoint 0 ms, pointer at 4 ms and zoomFactor 2, the new center is (0 - 4) * (2
			// - 1) + 0 = -4 ms, so 4 ms is still 8 ms, or half a span, to the right of center.
			double rawNewCenterTime = ((MainGraphHorizontalAxisRange.GetMidpoint() - timeAtMousePosition) * (zoomFactor - 1.0)) + MainGraphHorizontalAxisRange.GetMidpoint();
			// The new center is clamped to the thumbnail range, so zooming near an edge cannot
			// center the main graph outside the fetched record.
			double newMainGraphCenterTimeInSeconds = ThumbnailGraphHorizontalAxisRange.CoerceWithinRange(rawNewCenterTime);

			// Time per division and center time are set in one update action, so the instrument
			// sees both changes together.
			_instrumentViewModel.Instrument.UpdateHardwareWithAction(new UpdateAction(
				() =>
				{
					_timing.TimePerDiv.CurrentValue = newTimePerDiv;
					_timing.MainGraphCenterTime.CurrentValue = newMainGraphCenterTimeInSeconds;
				},
				UpdateBehavior.FetchVisualizers | UpdateBehavior.NotifyConfigurationPanel));

			// A zoom changes what is drawn, so persistence built up at the old scale is dropped
			// now and again after the next fetch.
			ClearPersistenceOnNextFetch();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Creates spectrum list that contains a single dummy spectrum for usage in the thumbnail when in on-demand mode.
		/// </summary>
		/// <returns>The newly created spectrum list.</returns>
		private static IList<Spectrum<double>> CreateDummySpectrumList()
		{
			// When we are in OnDemand mode, we don't want to set the thumbnail waveform (and performance can degrade pretty quickly)
			// so, clear the thumbnail and send down a single point spectrum.
			Spectrum<double> dummySpectrumWithSinglePoint = new Spectrum<double>(1);
			// A one-point spectrum keeps the thumbnail collection non-empty while drawing almost
			// nothing.
			return new List<Spectrum<double>>() { dummySpectrumWithSinglePoint };
		}

		/// <summary>
		/// Creates the plot renderer for the channel multi-trace line plot.
		/// </summary>
		/// <param name="channel">The channel view model to create for.</param>
		/// <returns>The plot renderer multi-trace line plot.</returns>
		private static PlotRenderer CreateLinePlotRenderer(ITimeDomainChannel channel)
		{
			Verifier.VerifyArgumentIsNotNull(channel, nameof(channel));

			return PlotRendererUtilities.CreateLinePlotRenderer(channel.PlotColor.CurrentValue, channel.PlotThickness.CurrentValue);
		}

		/// <summary>
		/// Builds a menu item for "Bring to Front" for the graph.
		/// </summary>
		/// <param name="contextMenuBuilder">The menu builder to add to.</param>
		private void BuildBringToFrontCommand(IMenuBuilder contextMenuBuilder)
		{
			// If there's one selectable channel, that channel is already on top, so don't bother showing the command.
			if (SelectableChannels.Count() <= 1)
			{
				return;
			}

			var bringToFrontMenuItem = MenuItemFactory.CreateMenuItem(Resources.Strings.BringToFront, 0.1);
			using (contextMenuBuilder.AddMenuGroup(bringToFrontMenuItem))
			{
				foreach (var channel in SelectableChannels)
				{
					// Each command captures its own loop channel, so every menu item selects a
					// different channel.
					var command = new RelayCommand((executeParam) => SelectedChannelViewModel = channel);
					contextMenuBuilder.AddMenu(MenuItemFactory.CreateMenuItem(command, channel.Icon, channel.AliasViewModelAttribute.CurrentValue, 0.120));
				}
			}
		}

		/// <summary>
		/// Builds the graph's context menu.
		/// </summary>
		/// <param name="contextMenuRoutedEventArgs">The context menu info.</param>
		/// <returns>The list of menu items.</returns>
		private IEnumerable<IMenuItem> BuildGraphContextMenu(CreateContextMenuRoutedEventArgs contextMenuRoutedEventArgs)
		{
			var contextMenuBuilder = new MenuBuilder();
			this.BuildBringToFrontCommand(contextMenuBuilder);

			this.CursorCollectionViewModel.BuildPlaceCursorCommands(
								contextMenuBuilder,
								contextMenuRoutedEventArgs,
								this.SelectableChannels.Count(),
								this._channelViewModelForTimeDomainChannels.Keys);

			contextMenuBuilder.AddMenu(MenuItemFactory.CreateSeparator(0.199));

			return contextMenuBuilder.MenuItems;
		}

		/// <summary>
		/// Clears persistence.
		/// </summary>
		private void ClearPersistence()
		{
			TimeDomainPersistenceViewModel.ClearPersistence();
		}

		/// <summary>
		/// Collects the TimeDomainViewModel notification list for the channel.
		/// </summary>
		/// <param name="channel">The channel to collect from.</param>
		/// <returns>An IViewModelAttributeActionList with the notifications.</returns>
		private IViewModelAttributeActionList CollectAttributeNotificationListForChannel(ITimeDomainChannel channel)
		{
			IViewModelAttributeActionList viewModelAttributeActionList = AttributeActionListFactory.CreateViewModelAttributeActionList(NotifyPropertyChanged);
			viewModelAttributeActionList.Add(channel.Enabled, OnEnabledChanged);
			viewModelAttributeActionList.Add(channel.PlotThickness, () => OnPlotStrokeThicknessChanged(channel));
			viewModelAttributeActionList.Add(channel.VerticalOffset, () => OnVerticalAttributeChanged(channel));
			viewModelAttributeActionList.Add(channel.VerticalPosition, () => OnVerticalAttributeChanged(channel));
			viewModelAttributeActionList.Add(channel.YUnitsPerDiv, () => OnVerticalAttributeChanged(channel));
			viewModelAttributeActionList.Add(channel.Waveform, () => UpdatePlotRenderer(channel));
			// The waveform has two actions: the renderers are refreshed first, then the waveform
			// data.
			viewModelAttributeActionList.Add(channel.Waveform, UpdateWaveformData);
			viewModelAttributeActionList.Add(channel.ThumbnailWaveform, UpdateWaveformData);
			viewModelAttributeActionList.Add(channel.PlotColor, () => OnPlotColorChanged(channel));
			// A change of data display mode also refreshes the plot color.
			viewModelAttributeActionList.Add(_timing.DataDisplay, () => OnPlotColorChanged(channel));
			return viewModelAttributeActionList;
		}

		/// <summary>
		/// Creates a vertical axis.
		/// </summary>
		/// <param name="channel">The channel to create it for.</param>
		/// <returns>The axis.</returns>
		private AxisDouble CreateVerticalAxis(ITimeDomainChannel channel)
		{
			var verticalRange = GetVerticalRange(channel);

			return new AxisDouble()
			{
				Adjuster = NationalInstruments.Controls.RangeAdjuster.None,
				Orientation = Orientation.Vertical,
				Range = verticalRange,
			};
		}

		/// <summary>
		/// Gets the graph's context menu based on the routed event args.
		/// </summary>
		/// <param name="contextMenuRoutedEventArgs">The context menu is requesting the list based on what the user right-clicked on.</param>
		/// <returns>The list of menu items.</returns>
		private IEnumerable<IMenuItem> GetGraphContextMenu(CreateContextMenuRoutedEventArgs contextMenuRoutedEventArgs)
		{
			return MenuBuilder.MergeMenuLists(
				_instrumentViewModel.ContextMenuProvider.GetContextMenuItems(),
				BuildGraphContextMenu(contextMenuRoutedEventArgs));
		}

		/// <summary>
		/// Gets the cursor fractional position in the thumbnail.
		/// </summary>
		/// <param name="cursor">The cursor.</param>
		/// <returns>NaN if not valid. Otherwise, the cursor position as fraction in the thumbnail.</returns>
		private double GetCursorPositionInThumbnail(CursorViewModel cursor)
		{
			// Note that that this attribute could be null, represent Inf, or be otherwise invalid (not connected for example).
			IDoubleViewModelAttribute xValueAttribute = cursor.XValue;
			// An unavailable or unset X value gives NaN, not a position on the thumbnail.
			if (!xValueAttribute.Available || !xValueAttribute.CurrentValue.HasValue)
			{
				return double.NaN;
			}

			// Actual double value of the cursor's position in time.
			double cursorTimeValue = xValueAttribute.CurrentValue.Value;

			// Positions outside the thumbnail range give fractions below 0 or above 1.
			return ThumbnailGraphHorizontalAxisRange.GetFractionAcrossRange(cursorTimeValue);
		}

		/// <summary>
		/// Gets the division value (on either axis of the main graph or the time axis of the thumbnail graph) of the item at the specified fraction of the graph's size.
		/// </summary>
		/// <remarks>
		/// Note that vertical axes on the graph are reversed - moving a channel's vertical position value higher makes it go lower on the graph the user sees.
		/// </remarks>
		/// <param name="mainGraph">The graph the item is on.</param>
		/// <param name="timeAxis">If <see langword="true"/>, the item is on the time axis, if <see langword="false"/>, it's on a vertical axis.</param>
		/// <param name="fractionOfGraph">The greater axis size (x size for horizontal, y size for vertical, on either graph).</param>
		/// <returns>The division at the given fraction.</returns>
		private double GetDivisionsAtFraction(bool mainGraph, bool timeAxis, double fractionOfGraph)
		{
			double currentTime = _timing.TimePerDiv.CurrentValue;
			if (mainGraph)
			{
				if (timeAxis)
				{
					// At each axis fraction, we move that fraction times the number of divisions on that axis either direction.
					// Main graph horizontal axis goes from (-HorizontalDivisions / 2 * current timePerDiv) to (HorizontalDivisions / 2 * current timePerDiv),
					// which means the mouse at the leftmost of the graph moves it left (HorizontalDivisions / 2 * current timePerDiv),
					// and at the leftmost moves it right a similar amount.
					return MainGraphHorizontalAxisRange.GetRangeValueAtFraction(fractionOfGraph) / currentTime;
				}

				// This number controls how fast the main graph vertical pan is, perhaps it could be made variable based
				// on the number of vertical divisions only.
				double changeInDivision = (MaximumVerticalDivisions / 2.0) - (MaximumVerticalDivisions * fractionOfGraph);

				return changeInDivision;
			}
			else if (timeAxis)
			{
				// thumbnail time axis goes from (-ThumbnailAcquisitionTime / 2) to (ThumbnailAcquisitionTime / 2)
				// which means the mouse at the leftmost of the graph moves it left (ThumbnailAcquisitionTime / 2),
				// and at the leftmost moves it right a similar amount, but since we divide by current time per division,
				// this is a relative change in divisions for consistency with everything else, that will then get multiplied by
				// the current timePerDiv.
				return ThumbnailGraphHorizontalAxisRange.GetRangeValueAtFraction(fractionOfGraph) / currentTime;
			}

			// A vertical axis on the thumbnail has no meaningful position, so it always returns 0.
			return 0;
		}

		/// <summary>
		/// Get the new vertical axis range.
		/// </summary>
		/// <param name="channel">The channel view model to get for.</param>
		/// <returns>The range value.</returns>
		private Range<double> GetVerticalRange(ITimeDomainChannel channel)
		{
			// With 8 vertical divisions, 0.5 V per division, position 1 and offset 0.2 V: half
			// height is 2 V, position is 0.5 V, the shift is -0.3 V, and the range is -2.3 V to
			// 1.7 V.
			double halfGraphHeightInUnits = ((MainGraphDivisions.VerticalDivisions / 2.0) * channel.YUnitsPerDiv.CurrentValue);
			double positionInUnits = channel.VerticalPosition.CurrentValue * channel.YUnitsPerDiv.CurrentValue;
			double offsetFromPositionInUnits = channel.VerticalOffset.CurrentValue - positionInUnits;

			// Center the wfm using both position and offset.
			double minViewableRange = -halfGraphHeightInUnits + offsetFromPositionInUnits;
			double maxViewableRange = halfGraphHeightInUnits + offsetFromPositionInUnits;
			return new Range<double>(minViewableRange, maxViewableRange);
		}

		/// <summary>
		/// Handles the event when channel enabled/disabled is changed.
		/// </summary>
		private void OnEnabledChanged()
		{
			UpdateWaveformData();

			// When the last channel is disabled, graph needs to be cleared. Vertical maximums should not change.
			if (!_channelViewModelForTimeDomainChannels.Values.Any(c => c.IsChannelShownInVisualization))
			{
				ClearGraph(clearModel: false);
			}

			UpdateSelectableChannels();
		}

		/// <summary>
		/// Handles the event when the plot color is changed.
		/// </summary>
		/// <param name="channel">The channel being changed.</param>
		private void OnPlotColorChanged(ITimeDomainChannel channel)
		{
			_channelViewModelForTimeDomainChannels[channel].UpdatePlotColor();
		}

		/// <summary>
		/// Handles a plot stroke thickness change.
		/// </summary>
		/// <param name="channel">Channel whose stroke thickness changed.</param>
		private void OnPlotStrokeThicknessChanged(ITimeDomainChannel channel)
		{
			Verifier.VerifyArgumentIsNotNull(channel, nameof(channel));

			int strokeThickness = channel.PlotThickness.CurrentValue;
			var plotRenderer = _channelViewModelForTimeDomainChannels[channel].PlotViewModel.PlotRenderer;

			// Only these three renderer types carry a stroke thickness. Any other renderer keeps
			// its current stroke.
			if (plotRenderer is LinePlotRenderer linePlotRenderer)
			{
				linePlotRenderer.StrokeThickness = strokeThickness;
			}
			else if (plotRenderer is AnalogPeakDetectRenderer apdRenderer)
			{
				apdRenderer.StrokeThickness = strokeThickness;
			}
			else if (plotRenderer is PointPlotRenderer pointsRenderer)
			{
				pointsRenderer.StrokeThickness = strokeThickness;
			}
		}

		/// <summary>
		/// Handles the event when the vertical attributes are changed.
		/// </summary>
		/// <param name="channel">The channel being changed.</param>
		private void OnVerticalAttributeChanged(ITimeDomainChannel channel)
		{
			UpdateVerticalAxisRange(channel);

			// Changing the vertical attributes of the channel can affect the trigger level glyph, so we need to update its position if the trigger source is this channel.
			Triggers.UpdateTriggerHandlePositions();
		}

		/// <summary>
		/// Pans to the desired time, without updating instrument settings.
		/// </summary>
		/// <param name="timeChangeInSeconds">The change in time.</param>
		private void PanTo(double timeChangeInSeconds)
		{
			// Every pan refreshes the horizontal positions and clears persistence on the next
			// fetch. Instrument settings change only when the pan ends.
			_mainGraphTimeRange.PanTo(timeChangeInSeconds);

			UpdateHorizontalPositioningAndClearPersistence();
		}

		/// <summary>
		/// Handles the "Place cursor" menu item invoked from the graph right-click context menu.
		/// </summary>
		/// <param name="cursorViewModel">The cursor to place.</param>
		/// <param name="channelString">The channel to target.</param>
		/// <param name="contextMenuRoutedEventArgs">The context menu event args - can be used to inspect where the user right-clicked on the graph for example.</param>
		private void PlaceCursorHandler(CursorViewModel cursorViewModel, string channelString, CreateContextMenuRoutedEventArgs contextMenuRoutedEventArgs)
		{
			(double xPercentage, double yPercentage) = CursorCollectionViewModel.PointOfRightClickAsPercentagesRelativeToSourceVisual(contextMenuRoutedEventArgs);

			// Both positions are converted to divisions before the cursors are placed. The
			// vertical value is flipped the same way as for vertical panning.
			double xValue = GetDivisionsAtFraction(true, true, xPercentage);
			double yValue = GetDivisionsAtFraction(true, false, yPercentage);
			CursorCollectionViewModel.PlaceCursors(cursorViewModel, xValue, yValue, channelString);
		}

		/// <summary>
		/// Registers a giant notification list for all attributes that can update the TimeDomainViewModel.
		/// </summary>
		private void RegisterAttributeNotificationLists()
		{
			InstrumentMemento instrumentMemento = _instrumentViewModel.InstrumentMemento;

			IViewModelAttributeActionList viewModelAttributeActionList = AttributeActionListFactory.CreateViewModelAttributeActionList(NotifyPropertyChanged);
			// Whether the instrument can start is passed as the paused flag, so persistence is
			// only rendered and not advanced in that state.
			viewModelAttributeActionList.Add(instrumentMemento.TimeDisplay.DisplayPersistenceMode, () => UpdatePersistence(_instrumentViewModel.Instrument.CanStartInstrument));
			viewModelAttributeActionList.Add(instrumentMemento.MeasurementSettings.CustomGatingPosition1, NotifyCustomGatingChanged);
			viewModelAttributeActionList.Add(instrumentMemento.MeasurementSettings.CustomGatingPosition2, NotifyCustomGatingChanged);
			viewModelAttributeActionList.Add(instrumentMemento.MeasurementSettings.Gating, NotifyCustomGatingChanged);
			viewModelAttributeActionList.Add(instrumentMemento.TimeDisplay.ClearPersistenceFlag, ClearPersistenceOnNextFetch);
			viewModelAttributeActionList.Add(instrumentMemento.FetchCompleted, UpdateWaveformDataOnFetchCompleted);
			viewModelAttributeActionList.Add(instrumentMemento.CoercedInterpolationMode, UpdateWaveformData);
			viewModelAttributeActionList.Add(_timing.DataDisplay, UpdateThumbnailPlotRenderers);
			viewModelAttributeActionList.Add(_timing.DataDisplay, () => ThumbnailGraphShortened);
			viewModelAttributeActionList.Add(_timing.DataDisplay, UpdateWaveformData);

			// Every attribute that moves the time axis also clears persistence, because traces
			// drawn under the old axis would no longer line up.
			foreach (IAttribute attribute in _timing.GetAttributesCausingTimeAxisChange())
			{
				viewModelAttributeActionList.Add(attribute, UpdateHorizontalPositioningAndClearPersistence);
			}

			viewModelAttributeActionList.Add(CursorCollectionViewModel.CursorOne.XValue, () => CursorOneThumbnailFractionalPosition);
			viewModelAttributeActionList.Add(CursorCollectionViewModel.CursorTwo.XValue, () => CursorTwoThumbnailFractionalPosition);
			viewModelAttributeActionList.Add(HorizontalDivisionsAttribute, () => MainGraphDivisions);

			_instrumentViewModel.AddAttributeActionList(viewModelAttributeActionList);
			// The horizontal divisions attribute brings its own action lists, which are registered
			// alongside this one.
			foreach (IViewModelAttributeActionList viewModelAttribute in HorizontalDivisionsAttribute.CreateViewModelAttributeActionLists())
			{
				_instrumentViewModel.AddAttributeActionList(viewModelAttribute);
			}
		}

		/// <summary>
		/// Notifies custom gating changed.
		/// </summary>
		private void NotifyCustomGatingChanged()
		{
			NotifyPropertyChanged(nameof(CustomGatingEnabled));
			NotifyPropertyChanged(nameof(CustomGatingRange));
		}

		/// <summary>
		/// Resets the collections.
		/// </summary>
		private void ResetCollections()
		{
			// Reset the selected channel view model - try to select the channel saved as selected from the instrument memento if it exists first,
			// otherwise use the first channel and save it.
			if (_channelViewModelForTimeDomainChannels.Any())
			{
				// The channel saved by name in the memento wins. Otherwise the first view model is
				// used, and assigning it writes its name back to the memento.
				var channelsWithSelectedName = _channelViewModelForTimeDomainChannels.Values.Where(channel => channel.Name == _selectedChannelName.CurrentValue);
				var selectedChannel = channelsWithSelectedName.Any() ? channelsWithSelectedName.First() : _channelViewModelForTimeDomainChannels.Values.First();

				SelectedChannelViewModel = selectedChannel;
			}

			// Tell bindings that channel view models and plots changed.
			NotifyPropertyChanged(nameof(WaveformData));
			NotifyPropertyChanged(nameof(ThumbnailData));
			NotifyPropertyChanged(nameof(ChannelViewModels));
			NotifyPropertyChanged(nameof(MainGraphPlotViewModels));
			NotifyPropertyChanged(nameof(ThumbnailGraphPlotViewModels));

			// Update selectable channels
			UpdateSelectableChannels();
		}

		/// <summary>
		/// Updates the horizontal positions.
		/// </summary>
		private void UpdateHorizontalPositioning()
		{
			// The main range must be taken from the time range first, because the overlays below
			// are derived from it.
			MainGraphHorizontalAxisRange = _mainGraphTimeRange.Range;
			NotifyPropertyChanged(nameof(MainGraphDivisions));

			double totalAcquisitionTimeInSec = _timing.FetchedAcquisitionTime.CurrentValue;
			// The thumbnail always spans the whole fetched acquisition, centered on zero. A 10 ms
			// acquisition gives -5 ms to 5 ms.
			ThumbnailGraphHorizontalAxisRange = new Range<double>(-totalAcquisitionTimeInSec / 2, totalAcquisitionTimeInSec / 2);

			// Update the opaque overlay positions to account for the thumbnail graph range changing (if it ever does).
			ThumbnailOpaqueOverlayLeftRange = new Range<double>(ThumbnailGraphHorizontalAxisRange.GetMin(), Math.Max(MainGraphHorizontalAxisRange.GetMin(), ThumbnailGraphHorizontalAxisRange.GetMin()));
			// This mirrors the left overlay. When the main graph reaches or passes the thumbnail
			// end, the overlay has zero width.
			ThumbnailOpaqueOverlayRightRange = new Range<double>(Math.Min(MainGraphHorizontalAxisRange.GetMax(), ThumbnailGraphHorizontalAxisRange.GetMax()), ThumbnailGraphHorizontalAxisRange.GetMax());

			// Update the trigger time position as we are panning or zooming.
			// For position property, we don't clamp between [0, 1], because the item is hidden when it's out of the viewport.
			// We need to update glyph's position property manually here.
			double triggerPosition = -_timing.MainGraphCenterTime.CurrentValue / _timing.TimePerDiv.CurrentValue;
			Triggers.TriggerPositionHandle.Offset = triggerPosition;

			NotifyPropertyChanged(nameof(TriggerPositionThumbnailFractionalPosition));

			NotifyCustomGatingChanged();
		}

		/// <summary>
		/// Updates the horizontal positions and clear persistence.
		/// </summary>
		private void UpdateHorizontalPositioningAndClearPersistence()
		{
			UpdateHorizontalPositioning();
			ClearPersistenceOnNextFetch();
		}

		/// <summary>
		/// Updates the plot renderers for the channel view model.
		/// </summary>
		/// <param name="channel">The channel to update for.</param>
		private void UpdatePlotRenderer(ITimeDomainChannel channel)
		{
			TimeDomainChannelViewModel channelViewModel = _channelViewModelForTimeDomainChannels[channel];
			channelViewModel.UpdateMainGraphPlotRenderer();
			channelViewModel.UpdateThumbnailPlotRenderer(_timing.DataDisplay.CurrentValue);
		}

		/// <summary>
		/// Updates the set of selectable channels.
		/// </summary>
		private void UpdateSelectableChannels()
		{
			// Notify bindings channel selection should be activated or disactivated.
			NotifyPropertyChanged(nameof(ChannelSelectionEnabled));

			// SelectedChannelViewModel sets itself when any channel is added or removed, but it can't know when channels are enabled/disabled - this function handles that, and is also called whenever those changes happen.
			if (!SelectableChannels.Any())
			{
				// Visualization is hidden as this point, no need to do anything.
				return;
			}

			// Update the selected channel if it is no longer selectable.
			if (!SelectableChannels.Contains(SelectedChannelViewModel))
			{
				SelectedChannelViewModel = SelectableChannels.First();
			}

			// Update the collections, which will notify the correct bindings.
			NotifyPropertyChanged(nameof(SelectableChannels));
		}

		/// <summary>
		/// Updates the plot renderers for the thumbnail graph.
		/// </summary>
		private void UpdateThumbnailPlotRenderers()
		{
			DataDisplayMode dataDisplay = _timing.DataDisplay.CurrentValue;

			foreach (ITimeDomainChannel timeDomainChannel in _channelViewModelForTimeDomainChannels.Keys)
			{
				_channelViewModelForTimeDomainChannels[timeDomainChannel].UpdateThumbnailPlotRenderer(dataDisplay);
			}
		}

		/// <summary>
		/// Updates the vertical axis ranges.
		/// </summary>
		/// <param name="channel">The channel updated.</param>
		private void UpdateVerticalAxisRange(ITimeDomainChannel channel)
		{
			var verticalRange = GetVerticalRange(channel);

			// Update both graph axes with the new range.
			_channelViewModelForTimeDomainChannels[channel].MainGraphVerticalAxis.Range = verticalRange;
			_channelViewModelForTimeDomainChannels[channel].ThumbnailGraphVerticalAxis.Range = verticalRange;

			if (SelectedChannelViewModel == _channelViewModelForTimeDomainChannels[channel])
			{
				VerticalAxisRange = verticalRange;
			}
		}

		/// <summary>
		/// Updates the channels.
		/// </summary>
		/// <param name="channelCollection">Owner of the channels.</param>
		/// <param name="channels">Channel collection.</param>
		private void UpdateViewModelChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels)
		{
			// We must cast and create a new enumerable to avoid multiple enumerations in other methods
			// This also avoids having to deal with a potentially null IChannel by using FirstOrDefault - if an explicit cast is unsuccessful, 'timeDomainChannels' will not contain any value that cannot be cast
			var timeDomainChannels = channels.OfType<ITimeDomainChannel>();

			ITimeDomainChannel firstChannel = timeDomainChannels.FirstOrDefault();

			foreach (var channel in timeDomainChannels)
			{
				// A channel that already has a view model keeps it.
				if (_channelViewModelForTimeDomainChannels.ContainsKey(channel))
				{
					continue;
				}

				// Register the view model action list before the view model is created.
				IViewModelAttributeActionList channelViewModelAttributeActionList = CollectAttributeNotificationListForChannel(channel);
				_instrumentViewModel.AddAttributeActionList(channelViewModelAttributeActionList);
				_channelViewModelAttributeActionListLookup.Add(channel, channelViewModelAttributeActionList);

				// Create the primary and thumbnail y axes.
				AxisDouble primaryVerticalAxis = CreateVerticalAxis(channel);
				AxisDouble thumbnailVerticalAxis = CreateVerticalAxis(channel);

				// Create the line renderers.
				PlotRenderer primaryPlotRenderer = CreateLinePlotRenderer(channel);
				PlotRenderer thumbnailPlotRenderer = CreateLinePlotRenderer(channel);

				// Create view models for the plots.
				Visibility channelVisibility = PlotVisibilityTool.VisibilityForBooleanValue(channel.PlotVisible.CurrentValue);
				var plotViewModel = new PlotViewModel(primaryPlotRenderer, channelVisibility, primaryVerticalAxis);
				var thumbnailPlotViewModel = new PlotViewModel(thumbnailPlotRenderer, channelVisibility, thumbnailVerticalAxis);

				// Register a view model for the channel.
				var channelViewModel = new TimeDomainChannelViewModel(channel, _instrumentViewModel, this, plotViewModel, thumbnailPlotViewModel)
				{
					PlotIndex = _channelViewModelForTimeDomainChannels.Count,
					MainGraphVerticalAxis = primaryVerticalAxis,
					ThumbnailGraphVerticalAxis = thumbnailVerticalAxis,
				};
				_channelViewModelForTimeDomainChannels.Add(channel, channelViewModel);

				// Update channel view model persistence state.
				channelViewModel.UpdatePersistence(_instrumentViewModel.InstrumentMemento.TimeDisplay.DisplayPersistenceMode.CurrentValue, false);
			}

			// If the previously selected channel viewModel from memento is now enabled, SetSelectedChannelViewModel to it so the Visualization Properties menu is not empty.
			if (SelectedChannelViewModel != null && firstChannel != null && firstChannel.Enabled.CurrentValue == true)
			{
				SetSelectedChannelViewModel(firstChannel);
			}

			// ResetCollections may replace that selection with the one saved by name, and then
			// notifies all plot bindings.
			ResetCollections();
		}

		/// <summary>
		/// Updates the waveform data on both of the graphs.
		/// </summary>
		private void UpdateWaveformData()
		{
			UpdateMainGraphWaveformData();

			UpdateThumbnailGraphWaveformData();
		}

		/// <summary>
		/// Updates the waveform data on the main graph.
		/// </summary>
		private void UpdateMainGraphWaveformData()
		{
			bool isInfinitePersistence = _instrumentViewModel.InstrumentMemento.TimeDisplay.DisplayPersistenceMode.CurrentValue == PersistenceMode.Infinite;

			IEnumerable<Spectrum<double>> graphableWaveformsEnumerable = _instrumentViewModel.InstrumentMemento.GetTimeDomainChannels().ToList()
				.Select(channel => !channel.Enabled.CurrentValue ? null : channel.Waveform.CurrentValue.GraphableWaveform);

			// force deferred execution before passing it by making it a list - the observers might hold weak references to the collection and not allow the deferred execution
			WaveformData.ReplaceAll(graphableWaveformsEnumerable, isInfinitePersistence);

			// Recorded after every main graph update, including fetch-driven ones, so the forced
			// redraw interval counts from the latest real draw.
			_lastGraphUpdateTime = DateTime.UtcNow;
		}

		/// <summary>
		/// Updates the waveform data on the thumbnail graph.
		/// </summary>
		private void UpdateThumbnailGraphWaveformData()
		{
			IList<ITimeDomainChannel> allChannels = _instrumentViewModel.InstrumentMemento.GetTimeDomainChannels().ToList();

			IEnumerable<Spectrum<double>> graphableWaveformsEnumerable =
				(_timing.DataDisplay.CurrentValue == DataDisplayMode.Live) ?
				allChannels.Select(channel => !channel.Enabled.CurrentValue ? null : channel.ThumbnailWaveform.CurrentValue.GraphableWaveform) :
				CreateDummySpectrumList();

			// force deferred execution before passing it by making it a list - the observers might hold weak references to the collection and not allow the deferred execution
			ThumbnailData.ReplaceAll(graphableWaveformsEnumerable, false);
		}

		/// <summary>
		/// Updates the waveform data on the graph when the fetch is completed.
		/// </summary>
		private void UpdateWaveformDataOnFetchCompleted()
		{
			UpdateWaveformData();

			// This is cleared only after the new waveforms are in place, so the persistence that
			// follows starts from data fetched with the new view.
			if (_clearPersistenceOnNextFetch)
			{
				ClearPersistence();
				_clearPersistenceOnNextFetch = false;
			}
		}

		#endregion
	}
}
