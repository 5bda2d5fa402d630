using System.Collections.Generic;
using NationalInstruments.Controls;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Scope.Resources;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// The ViewModel for the Scope Triggers handles that are contained within the IGraphViewModel.
    /// </summary>
    internal sealed class TriggersViewModel : BaseViewModel, IChannelCollectionObserver, IFinalizeViewModelObserver
    {
        /// <summary>
        /// Initializes a new instance of the TriggersViewModel class.
        /// </summary>
        /// <param name="instrumentViewModel">The instrument view model.</param>
        public TriggersViewModel(InstrumentViewModel instrumentViewModel)
        {
            this.instrumentViewModel = instrumentViewModel;
            triggers = instrumentViewModel.InstrumentMemento.Triggers;
            timing = instrumentViewModel.InstrumentMemento.Timing;
            mainGraphCenterTime = ((IDoubleViewModelAttributeFactory)timing.MainGraphCenterTime).CreateDoubleViewModelAttribute(instrumentViewModel.Instrument);
            triggerTime = ((IDoubleViewModelAttributeFactory)timing.TriggerTiming.TriggerTime).CreateDoubleViewModelAttribute(instrumentViewModel.Instrument);
            TriggerLevelHandle = new HandleViewModel(instrumentViewModel, triggers.TriggerConfiguration.Level, () => ConvertTriggerLevelToHandlePosition(triggers.TriggerConfiguration.GetCenterTriggerLevel()), ConvertTriggerLevelToHandlePosition, ConvertHandlePositionToTriggerLevel)
            {
                Text = Strings.TriggerCharacter
            };
            // The trigger position handle converts time to horizontal divisions using TimePerDiv.
            // Example: 2 ms at 1 ms/div is 2 divisions. Its default position is 0. It does not
            // depend on a source channel, so it is always enabled.
            TriggerPositionHandle = new HandleViewModel(instrumentViewModel, timing.TriggerTiming.TriggerTime, () => 0, time => time / timing.TimePerDiv.CurrentValue, position => position * timing.TimePerDiv.CurrentValue)
            {
                IsEnabled = true,
                Fill = TriggerPositionDefaultFillBrush,
                Text = Strings.TriggerCharacter,
                PositionChangeCompletedCommand = new RelayCommand(o =>
                {
                    TriggerPositionHandlePanCompleted(TriggerPositionHandle);
                }),
                DoubleClickOnHandleCommand = new RelayCommand(o =>
                {
                    ResetTriggerPositionAndViewport();
                })
            };
            HysteresisHandle = new HandleViewModel(instrumentViewModel, triggers.TriggerConfiguration.Hysteresis, () => ConvertHysteresisToHandlePosition(triggers.TriggerConfiguration.GetDefaultHysteresis()), ConvertHysteresisToHandlePosition, ConvertHandlePositionToHysteresis)
            {
                Text = Strings.HysteresisCharacter
            };
            RuntThresholdOneHandle = new HandleViewModel(instrumentViewModel, triggers.TriggerConfiguration.RuntThresholdOne, () => ConvertTriggerLevelToHandlePosition(triggers.TriggerConfiguration.GetDefaultRuntThresholdOne()), ConvertTriggerLevelToHandlePosition, ConvertHandlePositionToTriggerLevel)
            {
                Text = Strings.ThresholdOneHandleLabel
            };
            RuntThresholdTwoHandle = new HandleViewModel(instrumentViewModel, triggers.TriggerConfiguration.RuntThresholdTwo, () => ConvertTriggerLevelToHandlePosition(triggers.TriggerConfiguration.GetDefaultRuntThresholdTwo()), ConvertTriggerLevelToHandlePosition, ConvertHandlePositionToTriggerLevel)
            {
                Text = Strings.ThresholdTwoHandleLabel
            };
            WindowLevelOneHandle = new HandleViewModel(instrumentViewModel, triggers.TriggerConfiguration.WindowLevelOne, () => ConvertTriggerLevelToHandlePosition(triggers.TriggerConfiguration.GetDefaultWindowLevelOne()), ConvertTriggerLevelToHandlePosition, ConvertHandlePositionToTriggerLevel)
            {
                Text = Strings.LevelOneHandleLabel
            };
            WindowLevelTwoHandle = new HandleViewModel(instrumentViewModel, triggers.TriggerConfiguration.WindowLevelTwo, () => ConvertTriggerLevelToHandlePosition(triggers.TriggerConfiguration.GetDefaultWindowLevelTwo()), ConvertTriggerLevelToHandlePosition, ConvertHandlePositionToTriggerLevel)
            {
                Text = Strings.LevelTwoHandleLabel
            };
            UpdateHandleVisibility();
            // Registered so that FinalizeViewModel can remove the channel collection observer
            // added on the next line.
            this.instrumentViewModel.AddFinalizeObserver(this);
            instrumentViewModel.Instrument.AddChannelCollectionObserver(this);
            RegisterAttributeActionLists();
        }

        /// <summary>
        /// Gets the ViewModel for the TriggerLevel GraphHandle.
        /// </summary>
        public HandleViewModel TriggerLevelHandle { get; }

        /// <summary>
        /// Gets the ViewModel for the TriggerPosition GraphHandle.
        /// </summary>
        public HandleViewModel TriggerPositionHandle { get; }

        /// <summary>
        /// Gets the ViewModel for the Hysteresis GraphHandle.
        /// </summary>
        public HandleViewModel HysteresisHandle { get; }

        /// <summary>
        /// Gets the ViewModel for the Threshold One GraphHandle.
        /// </summary>
        public HandleViewModel RuntThresholdOneHandle { get; }

        /// <summary>
        /// Gets the ViewModel for the Threshold Two GraphHandle.
        /// </summary>
        public HandleViewModel RuntThresholdTwoHandle { get; }

        /// <summary>
        /// Gets the ViewModel for the Level One GraphHandle.
        /// </summary>
        public HandleViewModel WindowLevelOneHandle { get; }

        /// <summary>
        /// Gets the ViewModel for the Level Two GraphHandle.
        /// </summary>
        public HandleViewModel WindowLevelTwoHandle { get; }

        /// <summary>
        /// Implements IChannelCollectionObserver.OnAddChannels. The channel collection is associated
        /// with this InstrumentViewModel. The call only needs to update trigger properties in the case 
        /// that the channel being added to the channel collection is the channel configured as the source.
        /// </summary>
        /// <param name="channelCollection">The channel collection associated with this InstrumentViewModel.</param>
        /// <param name="channels">The channels being added.</param>
        public void OnAddChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels)
        {
            // The handler runs every time and does not check whether the added channels include
            // the trigger source; it just resolves the source channel again.
            OnTriggerTypeOrSourceChanged();
        }

        /// <summary>
        /// Implements IChannelCollectionObserver.OnRemoveChannels. The channel collection is associated
        /// with this InstrumentViewModel. The call only needs to update trigger properties in the case 
        /// that the channel being removed from the channel collection is the channel configured as the source.
        /// </summary>
        /// <param name="channelCollection">The channel collection associated with this InstrumentViewModel.</param>
        /// <param name="channels">The channels being removed.</param>
        public void OnRemoveChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels)
        {
            OnTriggerTypeOrSourceChanged();
        }

        /// <summary>
        /// Implements IChannelCollectionObserver.UpdateChannels. The channel collection is associated
        /// with this InstrumentViewModel. This is called when the driver requests an update to the
        /// channel collection.
        /// </summary>
        /// <param name="channelCollection">The channel collection associated with this InstrumentViewModel.</param>
        /// <param name="channels">The channels.</param>
        public void UpdateChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels)
        {
            OnTriggerTypeOrSourceChanged();
        }

        /// <summary>
        /// Implements IFinalizeViewModelObserver.FinalizeViewModel. Removes observers needed for retrieving
        /// information about channel state in OnTriggerTypeOrSourceChanged.
        /// </summary>
        public void FinalizeViewModel()
        {
            // Undoes the AddChannelCollectionObserver call made in the constructor.
            instrumentViewModel.Instrument.RemoveChannelCollectionObserver(this);
        }

        /// <summary>
        ///  Updates the trigger handle positions from the model.
        /// </summary>
        public void UpdateTriggerHandlePositions()
        {
            ((GraphPositionViewModel)TriggerLevelHandle)?.UpdatePositionFromModel();
            ((GraphPositionViewModel)HysteresisHandle)?.UpdatePositionFromModel();
            ((GraphPositionViewModel)RuntThresholdOneHandle)?.UpdatePositionFromModel();
            ((GraphPositionViewModel)RuntThresholdTwoHandle)?.UpdatePositionFromModel();
            ((GraphPositionViewModel)WindowLevelOneHandle)?.UpdatePositionFromModel();
            ((GraphPositionViewModel)WindowLevelTwoHandle)?.UpdatePositionFromModel();
        }

        /// <summary>
        /// Called when the trigger type or source changes. The trigger handles need to know that the
        /// underlying Channel has changed so the color, horizontal offset, horizontal position,
        /// incremental horizontal scale factor, and incremental vertical scale factor can be updated.
        /// </summary>
        private void OnTriggerTypeOrSourceChanged()
        {
            if (TriggerTypeExtensions.IsAnalog(triggers.TriggerType.CurrentValue))
            {
                // TryGetValue leaves internalAnalogChannel null when the source is not in the
                // dictionary. Every converter and UpdateHandleVisibility depend on that null to
                // fall back to 0 or to hide the level handles.
                triggers.TriggerConfiguration.ChannelToTriggerSourceDictionary.TryGetValue(triggers.TriggerConfiguration.AnalogSource.CurrentValue, out internalAnalogChannel);
                if (internalAnalogChannel == null)
                {
                    TriggerPositionHandle.Fill = TriggerPositionDefaultFillBrush;
                }
                else
                {
                    // Handle positions are refreshed before the colors and visibility change, so
                    // the handles take the scale of the newly resolved channel.
                    UpdateTriggerHandlePositions();
                    var plotColor = internalAnalogChannel.PlotColor.CurrentValue;
                    TriggerLevelHandle.Fill = plotColor;
                    HysteresisHandle.Fill = plotColor;
                    TriggerPositionHandle.Fill = plotColor;
                    RuntThresholdOneHandle.Fill = plotColor;
                    RuntThresholdTwoHandle.Fill = plotColor;
                    WindowLevelOneHandle.Fill = plotColor;
                    WindowLevelTwoHandle.Fill = plotColor;
                }
                // Runs in both analog branches, so a missing source channel hides every level
                // handle.
                UpdateHandleVisibility();
            }
            else
            {
                // For non-analog trigger types the cached channel, the level handle colors and
                // their visibility are all left unchanged. Only the trigger position handle falls
                // back to the default fill.
                TriggerPositionHandle.Fill = TriggerPositionDefaultFillBrush;
            }
        }

        private double ConvertTriggerLevelToHandlePosition(double triggerLevel)
        {
            // With no resolved analog source channel there is no scale to convert with, so every
            // converter returns 0 instead of dividing or multiplying by an unknown scale.
            if (internalAnalogChannel == null)
            {
                return 0;
            }
            // Maps a signal value to a vertical graph position in divisions: subtract the channel
            // offset, divide by units per division, then add the channel's vertical position.
            // Example: level 1.5 V, offset 0.5 V, 0.25 V/div and position 2 gives (1.5 - 0.5) /
            // 0.25 + 2 = 6 divisions. This must stay the exact inverse of
            // ConvertHandlePositionToTriggerLevel, or a handle drifts each time it round-trips.
            return (triggerLevel - internalAnalogChannel.VerticalOffset.CurrentValue) / internalAnalogChannel.YUnitsPerDiv.CurrentValue
                + internalAnalogChannel.VerticalPosition.CurrentValue;
        }

        private double ConvertHysteresisToHandlePosition(double hysteresis)
        {
            if (internalAnalogChannel == null)
            {
                return 0;
            }
            // The hysteresis handle sits relative to the trigger level handle, not at an absolute
            // level. So TriggerLevelHandle.Position must already be current before this runs. For
            // a rising edge it is drawn below the level, and the sign flips for a falling edge.
            // Example: 0.1 V hysteresis at 0.25 V/div is -0.4 divisions, so with the level handle
            // at 6 it lands at 5.6 on a rising edge and 6.4 on a falling edge.
            var offset = -hysteresis / internalAnalogChannel.YUnitsPerDiv.CurrentValue;
            if (triggers.TriggerConfiguration.Edge.CurrentValue == TriggerEdge.Falling)
            {
                offset *= -1;
            }
            return TriggerLevelHandle.Position + offset;
        }

        private double ConvertHandlePositionToTriggerLevel(double position)
        {
            if (internalAnalogChannel == null)
            {
                return 0;
            }
            // Inverse of ConvertTriggerLevelToHandlePosition. Example: position 6, vertical
            // position 2, 0.25 V/div and offset 0.5 V gives (6 - 2) * 0.25 + 0.5 = 1.5 V.
            return (position - internalAnalogChannel.VerticalPosition.CurrentValue) * internalAnalogChannel.YUnitsPerDiv.CurrentValue
                + internalAnalogChannel.VerticalOffset.CurrentValue;
        }

        private double ConvertHandlePositionToHysteresis(double position)
        {
            if (internalAnalogChannel == null)
            {
                return 0;
            }
            // Inverse of ConvertHysteresisToHandlePosition, and it applies the same edge sign
            // flip. Example: level handle at 6, dragged to 5.6 on a rising edge, gives 0.4 * 0.25
            // = 0.1 V. The vertical offset and position cancel, because only the distance from the
            // level handle counts.
            var offset = TriggerLevelHandle.Position - position;
            if (triggers.TriggerConfiguration.Edge.CurrentValue == TriggerEdge.Falling)
            {
                offset *= -1;
            }
            return offset * internalAnalogChannel.YUnitsPerDiv.CurrentValue;
        }

        private void UpdateHandleVisibility()
        {
            bool triggerLevelHandleEnabled = false;
            bool hysteresisHandleEnabled = false;
            bool thresholdOneHandleEnabled = false;
            bool thresholdTwoHandleEnabled = false;
            bool levelOneHandleEnabled = false;
            bool levelTwoHandleEnabled = false;
            // Handles stay disabled unless an analog source channel resolved. Trigger types not
            // listed in the switch leave every level handle disabled.
            if (internalAnalogChannel != null)
            {
                switch (triggers.TriggerType.CurrentValue)
                {
                    case TriggerType.Edge:
                    case TriggerType.Video:
                    case TriggerType.Dynamic:
                        triggerLevelHandleEnabled = true;
                        break;

                    // Glitch is the only type that shows a hysteresis handle, and it shows it
                    // together with the trigger level handle that the hysteresis is measured from.
                    case TriggerType.Glitch:
                        hysteresisHandleEnabled = true;
                        triggerLevelHandleEnabled = true;
                        break;

                    case TriggerType.Runt:
                        thresholdOneHandleEnabled = true;
                        thresholdTwoHandleEnabled = true;
                        break;

                    case TriggerType.Window:
                        levelOneHandleEnabled = true;
                        levelTwoHandleEnabled = true;
                        break;
                }
            }
            TriggerLevelHandle.IsEnabled = triggerLevelHandleEnabled;
            HysteresisHandle.IsEnabled = hysteresisHandleEnabled;
            RuntThresholdOneHandle.IsEnabled = thresholdOneHandleEnabled;
            RuntThresholdTwoHandle.IsEnabled = thresholdTwoHandleEnabled;
            WindowLevelOneHandle.IsEnabled = levelOneHandleEnabled;
            WindowLevelTwoHandle.IsEnabled = levelTwoHandleEnabled;
        }

        private void UpdateTriggerLevelHandleValueText()
        {
            // Label text is only set while the attribute is available. Otherwise the last text is
            // kept.
            if (triggers.TriggerConfiguration.Level.Available)
            {
                TriggerLevelHandle.ValueText = triggers.TriggerConfiguration.Level.FormattedValueWithUnits;
            }
        }

        private void UpdateTriggerPositionHandleValueText()
        {
            var temp = timing.TriggerTiming.ActiveHorizontalPosition.FormattedValueWithUnits;
            TriggerPositionHandle.ValueText = temp;
        }

        private void UpdateHysteresisHandleValueText()
        {
            if (triggers.TriggerConfiguration.Hysteresis.Available)
            {
                HysteresisHandle.ValueText = triggers.TriggerConfiguration.Hysteresis.FormattedValueWithUnits;
            }
        }

        private void UpdateRuntThresholdOneHandleValueText()
        {
            if (triggers.TriggerConfiguration.RuntThresholdOne.Available)
            {
                RuntThresholdOneHandle.ValueText = triggers.TriggerConfiguration.RuntThresholdOne.FormattedValueWithUnits;
            }
        }

        private void UpdateRuntThresholdTwoHandleValueText()
        {
            if (triggers.TriggerConfiguration.RuntThresholdTwo.Available)
            {
                RuntThresholdTwoHandle.ValueText = triggers.TriggerConfiguration.RuntThresholdTwo.FormattedValueWithUnits;
            }
        }

        private void UpdateWindowLevelOneHandleValueText()
        {
            if (triggers.TriggerConfiguration.WindowLevelOne.Available)
            {
                WindowLevelOneHandle.ValueText = triggers.TriggerConfiguration.WindowLevelOne.FormattedValueWithUnits;
            }
        }

        private void UpdateWindowLevelTwoHandleValueText()
        {
            if (triggers.TriggerConfiguration.WindowLevelTwo.Available)
            {
                WindowLevelTwoHandle.ValueText = triggers.TriggerConfiguration.WindowLevelTwo.FormattedValueWithUnits;
            }
        }

        private void RegisterAttributeActionLists()
        {
            var instrumentAttributesList = AttributeActionListFactory.CreateViewModelAttributeActionList(NotifyPropertyChanged);
            // TriggerType is registered twice. Visibility is updated first with the old cached
            // channel, and then OnTriggerTypeOrSourceChanged resolves the channel again and runs
            // visibility a second time.
            instrumentAttributesList.Add(triggers.TriggerType, UpdateHandleVisibility);
            instrumentAttributesList.Add(triggers.TriggerType, OnTriggerTypeOrSourceChanged);
            instrumentAttributesList.Add(triggers.TriggerConfiguration.AnalogSource, OnTriggerTypeOrSourceChanged);
            // A change in TimePerDiv changes the time-to-division scale, so the trigger position
            // handle must be placed again even though the trigger time has not changed.
            instrumentAttributesList.Add(timing.TimePerDiv, TriggerPositionHandle.UpdatePositionFromModel);
            instrumentAttributesList.Add(triggers.TriggerConfiguration.Level, UpdateTriggerLevelHandleValueText);
            // Changing the edge flips the side of the level handle that hysteresis sits on, so its
            // position has to be recomputed.
            instrumentAttributesList.Add(triggers.TriggerConfiguration.Edge, HysteresisHandle.UpdatePositionFromModel);
            instrumentAttributesList.Add(triggers.TriggerConfiguration.Hysteresis, UpdateHysteresisHandleValueText);
            instrumentAttributesList.Add(triggers.TriggerConfiguration.RuntThresholdOne, UpdateRuntThresholdOneHandleValueText);
            instrumentAttributesList.Add(triggers.TriggerConfiguration.RuntThresholdTwo, UpdateRuntThresholdTwoHandleValueText);
            instrumentAttributesList.Add(triggers.TriggerConfiguration.WindowLevelOne, UpdateWindowLevelOneHandleValueText);
            instrumentAttributesList.Add(triggers.TriggerConfiguration.WindowLevelTwo, UpdateWindowLevelTwoHandleValueText);
            // The trigger position label depends on more than the trigger time. Every timing
            // attribute that changes its formatted value has to refresh it.
            foreach (var attribute in timing.GetAttributesCausingTriggerPositionFormattedValueChange())
            {
                instrumentAttributesList.Add(attribute, UpdateTriggerPositionHandleValueText);
            }
            instrumentViewModel.AddAttributeActionList(instrumentAttributesList);
        }

        /// <summary>
        /// The default action the GraphHandleControl Blue Handle will call when panning and pan completed
        /// event occurs. This will default the handle to the mouse release position and then
        /// update the hardware with it's latest value.
        /// </summary>
        /// <param name="handleViewModel">The HandleViewModel this is being set on.</param>
        private void TriggerPositionHandlePanCompleted(HandleViewModel handleViewModel)
        {
            handleViewModel.PositionChangeCompletedDefaultAction();
            // In Active monitor mode acquisition is not restarted by hand. In every other mode the
            // hardware update aborts acquisition, and ScheduleUpdateThenResume is needed to start
            // it again.
            if (instrumentViewModel.Instrument.Memento.MonitorMode.CurrentValue != MonitorMode.Active)
            {
                ScheduleUpdateThenResume();
            }
        }

        private void ResetTriggerPositionAndViewport()
        {
            // Double-clicking puts both the trigger time and the main graph center time back to 0
            // at the same time, so the trigger mark returns to the center of the view.
            triggerTime.CurrentValue = 0;
            mainGraphCenterTime.CurrentValue = 0;
            if (instrumentViewModel.Instrument.Memento.MonitorMode.CurrentValue != MonitorMode.Active)
            {
                ScheduleUpdateThenResume();
            }
        }

        /// <summary>
        /// Schedule the hardware update. The initial step of an update is to abort acquisition. After scheduling
        /// an update, acquisition will be resumed. It is important to call this in non-monitor mode to start the acquisition back up.
        /// </summary>
        private void ScheduleUpdateThenResume()
        {
            // The action itself is empty on purpose. Its only effect is the update cycle that
            // UpdateHardwareWithAction runs, which aborts acquisition and then resumes it. It is
            // queued synchronously.
            UpdateAction emptyAction = new UpdateAction(
                () =>
                {
                    // Do nothing in action, just restart acquisition.
                }, UpdateBehavior.Synchronous);
            instrumentViewModel.Instrument.UpdateHardwareWithAction(emptyAction);
        }

        private static readonly string TriggerPositionDefaultFillBrush = PlatformBrushes.NITrueWhiteBrush.Brush.ToString();
        private readonly IInstrumentViewModel instrumentViewModel;
        private readonly Triggers triggers;
        private readonly Timing timing;
        private readonly IDoubleViewModelAttribute triggerTime;
        private readonly IDoubleViewModelAttribute mainGraphCenterTime;
        private Channel internalAnalogChannel;
    }
}
