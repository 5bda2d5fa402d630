/*
 * Keeps the graph handles for the trigger settings in step with the instrument memento: level,
 * position, hysteresis, runt thresholds and window levels. Each handle pairs a model attribute
 * with functions that convert between attribute units and graph divisions. The voltage-like
 * conversions scale through the channel resolved from the current analog trigger source, which is
 * held in _internalAnalogChannel. Attribute action lists and channel-collection callbacks
 * re-resolve that channel, recolor the handles to its plot color, enable only the handles the
 * trigger type uses, and refresh each handle's value text. The constructor builds every handle
 * before it wires the observers, because those callbacks touch all of them.
 */
using System.Collections.Generic;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Scope.Internal;

namespace NationalInstruments.InstrumentFramework.Scope.Triggers.Internal
{
    internal sealed class TriggersViewModel : BaseViewModel, IChannelCollectionObserver, IFinalizeViewModelObserver
    {
        /// <summary>
        /// Used as the trigger position handle's fill when there is no analog source channel;
        /// becomes an empty string if the platform brush is null.
        /// </summary>
        private static readonly string _triggerPositionDefaultFillBrush = PlatformBrushes.NITrueWhite.Brush?.ToString() ?? string.Empty;
        private readonly IInstrumentViewModel _instrumentViewModel;
        private readonly TriggerSettings _triggerSettings;
        private readonly Timing _timing;
        private readonly IDoubleViewModelAttribute _triggerTime;
        private readonly IDoubleViewModelAttribute _mainGraphCenterTime;
        /// <summary>
        /// Set only by OnTriggerTypeOrSourceChanged. While it is null, every conversion returns 0
        /// and UpdateHandleVisibility disables all level handles.
        /// </summary>
        private Channel? _internalAnalogChannel;

        public TriggersViewModel(InstrumentViewModel instrumentViewModel)
        {
            _instrumentViewModel = instrumentViewModel;
            _triggerSettings = instrumentViewModel.InstrumentMemento.TriggerSettings;
            _timing = instrumentViewModel.InstrumentMemento.Timing;
            // These view-model attributes give ResetTriggerPositionAndViewport a path to write
            // both timing values.
            _mainGraphCenterTime = _timing.MainGraphCenterTime.CreateDoubleViewModelAttribute(instrumentViewModel.Instrument);
            _triggerTime = _timing.TriggerTiming.TriggerTime.CreateDoubleViewModelAttribute(instrumentViewModel.Instrument);

            // The lambda supplies a position computed from the configuration's center trigger
            // level; the two method groups convert level to divisions and back.
            TriggerLevelHandle = new HandleViewModel(instrumentViewModel, _triggerSettings.TriggerConfiguration.Level,
                () => ConvertTriggerLevelToHandlePosition(_triggerSettings.TriggerConfiguration.GetCenterTriggerLevel()),
                ConvertTriggerLevelToHandlePosition, ConvertHandlePositionToTriggerLevel)
            { Text = Resources.Strings.TriggerCharacter };

            // Converts time to divisions by dividing by TimePerDiv, so a 2 ms trigger time at 1
            // ms/div sits at 2. The command lambda reads TriggerPositionHandle when it runs, which
            // is after this assignment has finished.
            TriggerPositionHandle = new HandleViewModel(instrumentViewModel, _timing.TriggerTiming.TriggerTime, () => 0,
                time => time / _timing.TimePerDiv.CurrentValue, position => position * _timing.TimePerDiv.CurrentValue)
            {
                IsEnabled = true,
                Fill = _triggerPositionDefaultFillBrush,
                Text = Resources.Strings.TriggerCharacter,
                PositionChangeCompletedCommand = new RelayCommand(o => TriggerPositionHandlePanCompleted(TriggerPositionHandle)),
                DoubleClickOnHandleCommand = new RelayCommand(o => ResetTriggerPositionAndViewport()),
            };

            // Must be built after TriggerLevelHandle, because both hysteresis conversions read
            // TriggerLevelHandle.Position.
            HysteresisHandle = new HandleViewModel(instrumentViewModel, _triggerSettings.TriggerConfiguration.Hysteresis,
                () => ConvertHysteresisToHandlePosition(_triggerSettings.TriggerConfiguration.GetDefaultHysteresis()),
                ConvertHysteresisToHandlePosition, ConvertHandlePositionToHysteresis)
            { Text = Resources.Strings.HysteresisCharacter };

            // Runt and window handles reuse the trigger level conversions, so they scale through
            // the same source channel's offset, units per division and position.
            RuntThresholdOneHandle = new HandleViewModel(instrumentViewModel, _triggerSettings.TriggerConfiguration.RuntThresholdOne,
                () => ConvertTriggerLevelToHandlePosition(_triggerSettings.TriggerConfiguration.GetDefaultRuntThresholdOne()),
                ConvertTriggerLevelToHandlePosition, ConvertHandlePositionToTriggerLevel)
            { Text = Resources.Strings.ThresholdOneHandleLabel };

            RuntThresholdTwoHandle = new HandleViewModel(instrumentViewModel, _triggerSettings.TriggerConfiguration.RuntThresholdTwo,
                () => ConvertTriggerLevelToHandlePosition(_triggerSettings.TriggerConfiguration.GetDefaultRuntThresholdTwo()),
                ConvertTriggerLevelToHandlePosition, ConvertHandlePositionToTriggerLevel)
            { Text = Resources.Strings.ThresholdTwoHandleLabel };

            WindowLevelOneHandle = new HandleViewModel(instrumentViewModel, _triggerSettings.TriggerConfiguration.WindowLevelOne,
                () => ConvertTriggerLevelToHandlePosition(_triggerSettings.TriggerConfiguration.GetDefaultWindowLevelOne()),
                ConvertTriggerLevelToHandlePosition, ConvertHandlePositionToTriggerLevel)
            { Text = Resources.Strings.LevelOneHandleLabel };

            WindowLevelTwoHandle = new HandleViewModel(instrumentViewModel, _triggerSettings.TriggerConfiguration.WindowLevelTwo,
                () => ConvertTriggerLevelToHandlePosition(_triggerSettings.TriggerConfiguration.GetDefaultWindowLevelTwo()),
                ConvertTriggerLevelToHandlePosition, ConvertHandlePositionToTriggerLevel)
            { Text = Resources.Strings.LevelTwoHandleLabel };

            // Runs while _internalAnalogChannel is still null, so every level handle starts
            // disabled until a source channel has been resolved.
            UpdateHandleVisibility();
            _instrumentViewModel.AddFinalizeObserver(this);
            _instrumentViewModel.Instrument.AddChannelCollectionObserver(this);
            RegisterAttributeActionLists();
        }

        public HandleViewModel TriggerLevelHandle { get; }

        public HandleViewModel TriggerPositionHandle { get; }

        public HandleViewModel HysteresisHandle { get; }

        public HandleViewModel RuntThresholdOneHandle { get; }

        public HandleViewModel RuntThresholdTwoHandle { get; }

        public HandleViewModel WindowLevelOneHandle { get; }

        public HandleViewModel WindowLevelTwoHandle { get; }

        /// <summary>
        /// All three channel-collection callbacks re-resolve the source, because added, removed or
        /// updated channels can change the dictionary entry or its plot color.
        /// </summary>
        public void OnAddChannels(IChannelCollection? channelCollection, IEnumerable<IChannel> channels) => this.OnTriggerTypeOrSourceChanged();

        public void OnRemoveChannels(IChannelCollection? channelCollection, IEnumerable<IChannel> channels) => this.OnTriggerTypeOrSourceChanged();

        public void UpdateChannels(IChannelCollection? channelCollection, IEnumerable<IChannel> channels) => this.OnTriggerTypeOrSourceChanged();

        /// <summary>
        /// Detaches from the channel-collection notifications registered in the constructor.
        /// </summary>
        public void FinalizeViewModel() => _instrumentViewModel.Instrument.RemoveChannelCollectionObserver(this);

        /// <summary>
        /// Re-evaluates each level handle's position from its model value after the channel scaling
        /// changes. The trigger position handle is left out here and is refreshed from TimePerDiv
        /// instead.
        /// </summary>
        public void UpdateTriggerHandlePositions()
        {
            (TriggerLevelHandle as GraphPositionViewModel)?.UpdatePositionFromModel();
            (HysteresisHandle as GraphPositionViewModel)?.UpdatePositionFromModel();
            (RuntThresholdOneHandle as GraphPositionViewModel)?.UpdatePositionFromModel();
            (RuntThresholdTwoHandle as GraphPositionViewModel)?.UpdatePositionFromModel();
            (WindowLevelOneHandle as GraphPositionViewModel)?.UpdatePositionFromModel();
            (WindowLevelTwoHandle as GraphPositionViewModel)?.UpdatePositionFromModel();
        }

        /// <summary>
        /// For analog trigger types, resolves the source channel and colors the handles with its
        /// plot color. When the type is not analog, or the source has no channel, the position
        /// handle falls back to the default fill.
        /// </summary>
        private void OnTriggerTypeOrSourceChanged()
        {
            string? brushKey;
            if (_triggerSettings.TriggerType.CurrentValue.IsAnalog())
            {
                // The result overwrites the previous channel, so the conversions below immediately
                // use the new source's scaling.
                _triggerSettings.TriggerConfiguration.ChannelToTriggerSourceDictionary.TryGetValue(_triggerSettings.TriggerConfiguration.AnalogSource.CurrentValue, out _internalAnalogChannel);
                if (_internalAnalogChannel is null)
                {
                    brushKey = _triggerPositionDefaultFillBrush;
                }
                else
                {
                    // Positions are recomputed before recoloring, so the handles move to the new
                    // channel's scale.
                    UpdateTriggerHandlePositions();
                    var colorString = _internalAnalogChannel.PlotColor.CurrentValue;
                    TriggerLevelHandle.Fill = colorString;
                    HysteresisHandle.Fill = colorString;
                    brushKey = colorString;
                    RuntThresholdOneHandle.Fill = colorString;
                    RuntThresholdTwoHandle.Fill = colorString;
                    WindowLevelOneHandle.Fill = colorString;
                    WindowLevelTwoHandle.Fill = colorString;
                }

                // Re-run here because enabling depends on whether a channel was found as well as
                // on the trigger type.
                UpdateHandleVisibility();
            }
            else
            {
                brushKey = _triggerPositionDefaultFillBrush;
            }

            TriggerPositionHandle.Fill = brushKey;
        }

        /// <summary>
        /// Maps a voltage to divisions as (level - offset) / unitsPerDiv + position; for example
        /// 1.5 with offset 0.5, 0.5 per div and position 1 gives (1.5-0.5)/0.5+1 = 3.
        /// </summary>
        private double ConvertTriggerLevelToHandlePosition(double triggerLevel)
        {
            if (_internalAnalogChannel is null)
            {
                return 0.0;
            }

            return (triggerLevel - _internalAnalogChannel.VerticalOffset.CurrentValue) / _internalAnalogChannel.YUnitsPerDiv.CurrentValue +
                   _internalAnalogChannel.VerticalPosition.CurrentValue;
        }

        /// <summary>
        /// Places the hysteresis handle relative to the current trigger level handle, below it for
        /// a rising edge and above it for a falling edge. Offset is ignored because this is a
        /// difference. Example: 0.2 at 0.5 per div with the level at 3 gives 2.6 for rising and 3.4
        /// for falling.
        /// </summary>
        private double ConvertHysteresisToHandlePosition(double hysteresis)
        {
            if (_internalAnalogChannel is null)
            {
                return 0.0;
            }

            var hysteresisInDivs = -hysteresis / _internalAnalogChannel.YUnitsPerDiv.CurrentValue;

            if (_triggerSettings.TriggerConfiguration.Edge.CurrentValue == TriggerEdge.Falling)
            {
                hysteresisInDivs *= -1;
            }

            return TriggerLevelHandle.Position + hysteresisInDivs;
        }

        /// <summary>
        /// Inverse of ConvertTriggerLevelToHandlePosition: (3 - 1) * 0.5 + 0.5 = 1.5 for the values
        /// in that example.
        /// </summary>
        private double ConvertHandlePositionToTriggerLevel(double position)
        {
            if (_internalAnalogChannel is null)
            {
                return 0.0;
            }

            return (position - _internalAnalogChannel.VerticalPosition.CurrentValue) * _internalAnalogChannel.YUnitsPerDiv.CurrentValue + _internalAnalogChannel.VerticalOffset.CurrentValue;
        }

        /// <summary>
        /// Inverse of ConvertHysteresisToHandlePosition: level 3 and handle 2.6 give 0.4 divs,
        /// which is 0.2 at 0.5 per div. For a falling edge, 3 - 3.4 = -0.4 flips to 0.4 and also
        /// gives 0.2.
        /// </summary>
        private double ConvertHandlePositionToHysteresis(double position)
        {
            if (_internalAnalogChannel is null)
            {
                return 0.0;
            }

            var hysteresisInDivs = TriggerLevelHandle.Position - position;

            if (_triggerSettings.TriggerConfiguration.Edge.CurrentValue == TriggerEdge.Falling)
            {
                hysteresisInDivs *= -1;
            }

            return hysteresisInDivs * _internalAnalogChannel.YUnitsPerDiv.CurrentValue;
        }

        /// <summary>
        /// Every flag starts false, so a missing channel or a trigger type not listed below
        /// disables all level handles. The trigger position handle is never changed here.
        /// </summary>
        private void UpdateHandleVisibility()
        {
            var triggerLevelHandleIsEnabled = false;
            var hysteresisHandleIsEnabled = false;
            var runtThresholdOneHandleIsEnabled = false;
            var runtThresholdTwoHandleIsEnabled = false;
            var windowLevelOneHandleIsEnabled = false;
            var windowLevelTwoHandleIsEnabled = false;

            if (_internalAnalogChannel != null)
            {
                switch (_triggerSettings.TriggerType.CurrentValue)
                {
                    // Edge, glitch and width triggers each use only the single level handle.
                    case TriggerType.AnalogEdge:
                        triggerLevelHandleIsEnabled = true;
                        break;
                    case TriggerType.Glitch:
                        triggerLevelHandleIsEnabled = true;
                        break;
                    case TriggerType.Hysteresis:
                        triggerLevelHandleIsEnabled = true;
                        hysteresisHandleIsEnabled = true;
                        break;
                    case TriggerType.Runt:
                        runtThresholdOneHandleIsEnabled = true;
                        runtThresholdTwoHandleIsEnabled = true;
                        break;
                    case TriggerType.Width:
                        triggerLevelHandleIsEnabled = true;
                        break;
                    case TriggerType.Window:
                        windowLevelOneHandleIsEnabled = true;
                        windowLevelTwoHandleIsEnabled = true;
                        break;
                }
            }

            TriggerLevelHandle.IsEnabled = triggerLevelHandleIsEnabled;
            HysteresisHandle.IsEnabled = hysteresisHandleIsEnabled;
            RuntThresholdOneHandle.IsEnabled = runtThresholdOneHandleIsEnabled;
            RuntThresholdTwoHandle.IsEnabled = runtThresholdTwoHandleIsEnabled;
            WindowLevelOneHandle.IsEnabled = windowLevelOneHandleIsEnabled;
            WindowLevelTwoHandle.IsEnabled = windowLevelTwoHandleIsEnabled;
        }

        /// <summary>
        /// Text changes only while the attribute is available, so otherwise the handle keeps its
        /// last text. The same rule holds for the other level handles below.
        /// </summary>
        private void UpdateTriggerLevelHandleValueText()
        {
            if (_triggerSettings.TriggerConfiguration.Level.Available)
            {
                TriggerLevelHandle.ValueText = _triggerSettings.TriggerConfiguration.Level.FormattedValueWithUnits;
            }
        }

        /// <summary>
        /// Shows ActiveHorizontalPosition rather than the raw trigger time. It is refreshed
        /// whenever any attribute listed by GetAttributesCausingTriggerPositionFormattedValueChange
        /// changes.
        /// </summary>
        private void UpdateTriggerPositionHandleValueText()
        {
            var formattedValue = _timing.TriggerTiming.ActiveHorizontalPosition.FormattedValueWithUnits;
            TriggerPositionHandle.ValueText = formattedValue;
        }

        private void UpdateHysteresisHandleValueText()
        {
            if (_triggerSettings.TriggerConfiguration.Hysteresis.Available)
            {
                HysteresisHandle.ValueText = _triggerSettings.TriggerConfiguration.Hysteresis.FormattedValueWithUnits;
            }
        }

        private void UpdateRuntThresholdOneHandleValueText()
        {
            if (_triggerSettings.TriggerConfiguration.RuntThresholdOne.Available)
            {
                RuntThresholdOneHandle.ValueText = _triggerSettings.TriggerConfiguration.RuntThresholdOne.FormattedValueWithUnits;
            }
        }

        private void UpdateRuntThresholdTwoHandleValueText()
        {
            if (_triggerSettings.TriggerConfiguration.RuntThresholdTwo.Available)
            {
                RuntThresholdTwoHandle.ValueText = _triggerSettings.TriggerConfiguration.RuntThresholdTwo.FormattedValueWithUnits;
            }
        }

        private void UpdateWindowLevelOneHandleValueText()
        {
            if (_triggerSettings.TriggerConfiguration.WindowLevelOne.Available)
            {
                WindowLevelOneHandle.ValueText = _triggerSettings.TriggerConfiguration.WindowLevelOne.FormattedValueWithUnits;
            }
        }

        private void UpdateWindowLevelTwoHandleValueText()
        {
            if (_triggerSettings.TriggerConfiguration.WindowLevelTwo.Available)
            {
                WindowLevelTwoHandle.ValueText = _triggerSettings.TriggerConfiguration.WindowLevelTwo.FormattedValueWithUnits;
            }
        }

        /// <summary>
        /// Maps each attribute to the handle refresh it needs. TriggerType runs visibility first
        /// and then source resolution. TimePerDiv moves the position handle, because its conversion
        /// divides by TimePerDiv. Edge moves the hysteresis handle, because the sign of the offset
        /// depends on it.
        /// </summary>
        private void RegisterAttributeActionLists()
        {
            var attributeActionList = AttributeActionListFactory.CreateViewModelAttributeActionList(this.NotifyPropertyChanged);
            attributeActionList.Add(_triggerSettings.TriggerType, this.UpdateHandleVisibility);
            attributeActionList.Add(_triggerSettings.TriggerType, this.OnTriggerTypeOrSourceChanged);
            attributeActionList.Add(_triggerSettings.TriggerConfiguration.AnalogSource, this.OnTriggerTypeOrSourceChanged);
            attributeActionList.Add(_timing.TimePerDiv, ((GraphPositionViewModel)TriggerPositionHandle).UpdatePositionFromModel);
            attributeActionList.Add(_triggerSettings.TriggerConfiguration.Level, this.UpdateTriggerLevelHandleValueText);
            attributeActionList.Add(_triggerSettings.TriggerConfiguration.Edge, ((GraphPositionViewModel)HysteresisHandle).UpdatePositionFromModel);
            attributeActionList.Add(_triggerSettings.TriggerConfiguration.Hysteresis, this.UpdateHysteresisHandleValueText);
            attributeActionList.Add(_triggerSettings.TriggerConfiguration.RuntThresholdOne, this.UpdateRuntThresholdOneHandleValueText);
            attributeActionList.Add(_triggerSettings.TriggerConfiguration.RuntThresholdTwo, this.UpdateRuntThresholdTwoHandleValueText);
            attributeActionList.Add(_triggerSettings.TriggerConfiguration.WindowLevelOne, this.UpdateWindowLevelOneHandleValueText);
            attributeActionList.Add(_triggerSettings.TriggerConfiguration.WindowLevelTwo, this.UpdateWindowLevelTwoHandleValueText);

            foreach (var attribute in _timing.GetAttributesCausingTriggerPositionFormattedValueChange())
            {
                attributeActionList.Add(attribute, this.UpdateTriggerPositionHandleValueText);
            }

            _instrumentViewModel.AddAttributeActionList(attributeActionList);
        }

        /// <summary>
        /// Runs the handle's default commit first. A hardware update is scheduled only when the
        /// monitor mode is not on-demand.
        /// </summary>
        private void TriggerPositionHandlePanCompleted(HandleViewModel handleViewModel)
        {
            handleViewModel.PositionChangeCompletedDefaultAction();

            if (_instrumentViewModel.Instrument.Memento.MonitorMode.CurrentValue != MonitorMode.OnDemand)
            {
                this.ScheduleUpdateThenResume();
            }
        }

        /// <summary>
        /// Writes zero to both trigger time and main graph center time, re-centering the trigger
        /// and the viewport. It then schedules an update under the same monitor-mode rule as a
        /// completed pan.
        /// </summary>
        private void ResetTriggerPositionAndViewport()
        {
            _triggerTime.CurrentValue = 0.0;
            _mainGraphCenterTime.CurrentValue = 0.0;

            if (_instrumentViewModel.Instrument.Memento.MonitorMode.CurrentValue != MonitorMode.OnDemand)
            {
                this.ScheduleUpdateThenResume();
            }
        }

        private void ScheduleUpdateThenResume()
        {
            // The action body is empty; the update behavior passed with it is what the instrument
            // acts on.
            var scheduleUpdate = new UpdateAction(() => { }, UpdateBehavior.ScheduleUpdateAndAssociateUpdatesInTimeWithAction);
            _instrumentViewModel.Instrument.UpdateHardwareWithAction(scheduleUpdate);
        }
    }
}
