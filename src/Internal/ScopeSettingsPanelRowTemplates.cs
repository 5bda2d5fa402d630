/*
 * Supplies cached row layouts for the scope settings panel and builds the buttons that add FFT and
 * math channels. Styles are read from resource dictionaries once, into static fields, when the
 * class is first used. Each layout property builds its SettingsPanelRowLayoutInformation on the
 * first get and returns that same instance on later gets. The FFT button's command hands the
 * instrument an immediate update action that chooses a source channel, queues a new FFT channel
 * and records usage, while the math button opens a modal dialog instead. Both buttons share one
 * enablement check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using NationalInstruments.Controls.Shell;
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Scope.Resources;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    internal static class ScopeSettingsPanelRowTemplates
    {
        /// <summary>
        /// The (Style) casts run once during static initialization, so a resource that exists but
        /// is not a Style fails the first use of the class rather than a later lookup.
        /// </summary>
        private static readonly Style _channelHeaderItemsControlStyle = (Style) ScopeResources.Instance[ScopeResources.ScopeChannelHeaderItemsControlStyle];
        private static readonly Style _inactiveChannelItemsControlStyle = (Style)ScopeResources.Instance[ScopeResources.ScopeInactiveChannelItemsControlStyle];
        private static readonly Style _mathChannelHeaderItemsControlStyle = (Style) ScopeResources.Instance[ScopeResources.MathChannelHeaderItemsControlStyle];
        private static readonly Style _scopeConfigurationItemsControlStyle = (Style) ScopeResources.Instance[ScopeResources.ScopeConfigurationItemsControlStyle];
        private static readonly Style _scopeConfigurationItemsControlStyleFourColumns = (Style)ScopeResources.Instance[ScopeResources.ScopeConfigurationItemsControlStyleFourColumns];
        private static readonly Style _triggerSourceRowItemsControlStyle = (Style)ScopeResources.Instance[ScopeResources.TriggerSourceRowItemsControlStyle];
        private static readonly Style _leftmostCellStyle = (Style) InstrumentPanelsResources.Instance[InstrumentPanelsResources.LeftmostCellStyle];
        private static readonly Style _rightmostCellStyle = (Style)InstrumentPanelsResources.Instance[InstrumentPanelsResources.RightmostCellStyle];
        /// <summary>
        /// Header rows get one style per cell: the two-cell list serves math channel headers, and
        /// the three-cell list serves scope and inactive channel headers, with the rightmost style
        /// on the third cell.
        /// </summary>
        private static readonly IEnumerable<Style> _channelHeaderTwoCellStyles = new List<Style> {_leftmostCellStyle, _leftmostCellStyle};
        private static readonly IEnumerable<Style> _channelHeaderThreeCellStyles = new List<Style> {_leftmostCellStyle, _leftmostCellStyle, _rightmostCellStyle};

        /// <summary>
        /// These stay null until their property is first read, and the property then keeps the
        /// instance it built.
        /// </summary>
        private static SettingsPanelRowLayoutInformation _channelHeaderRowLayoutInformation;
        private static SettingsPanelRowLayoutInformation _inactiveChannelHeaderRowLayoutInformation;
        private static SettingsPanelRowLayoutInformation _mathChannelHeaderRowLayoutInformation;
        private static SettingsPanelRowLayoutInformation _channelConfigurationRowLayoutInformation;
        private static SettingsPanelRowLayoutInformation _channelConfigurationRowLayoutInformationFourColumns;
        private static SettingsPanelRowLayoutInformation _horizontalConfigurationRowLayoutInformation;
        private static SettingsPanelRowLayoutInformation _triggerSourceRowLayoutInformation;

        public static SettingsPanelRowLayoutInformation ScopeChannelHeaderRowLayoutInformation
        {
            get
            {
                if (_channelHeaderRowLayoutInformation == null)
                {
                    // After the first get, every caller receives this one shared instance, so a
                    // change made through one row's layout object is seen by all rows that use it.
                    _channelHeaderRowLayoutInformation = new SettingsPanelRowLayoutInformation(_channelHeaderItemsControlStyle, _channelHeaderThreeCellStyles);
                }
                return _channelHeaderRowLayoutInformation;
            }
        }

        public static SettingsPanelRowLayoutInformation ScopeInactiveChannelHeaderRowLayoutInformation
        {
            get
            {
                if (_inactiveChannelHeaderRowLayoutInformation == null)
                {
                    _inactiveChannelHeaderRowLayoutInformation = new SettingsPanelRowLayoutInformation(_inactiveChannelItemsControlStyle, _channelHeaderThreeCellStyles);
                }
                return _inactiveChannelHeaderRowLayoutInformation;
            }
        }

        public static SettingsPanelRowLayoutInformation MathChannelHeaderRowLayoutInformation
        {
            get
            {
                if (_mathChannelHeaderRowLayoutInformation == null)
                {
                    _mathChannelHeaderRowLayoutInformation = new SettingsPanelRowLayoutInformation(_mathChannelHeaderItemsControlStyle, _channelHeaderTwoCellStyles);   
                }
                return _mathChannelHeaderRowLayoutInformation;
            }
        }

        public static SettingsPanelRowLayoutInformation ScopeChannelConfigurationRowLayoutInformation
        {
            get
            {
                if (_channelConfigurationRowLayoutInformation == null)
                {
                    // The channel and horizontal configuration layouts are built from the same
                    // style but are kept as separate instances.
                    _channelConfigurationRowLayoutInformation = new SettingsPanelRowLayoutInformation(_scopeConfigurationItemsControlStyle);
                }
                return _channelConfigurationRowLayoutInformation;
            }
        }

        public static SettingsPanelRowLayoutInformation ScopeChannelConfigurationRowLayoutInformationFourColumns
        {
            get
            {
                if (_channelConfigurationRowLayoutInformationFourColumns == null)
                {
                    _channelConfigurationRowLayoutInformationFourColumns = new SettingsPanelRowLayoutInformation(_scopeConfigurationItemsControlStyleFourColumns);
                }

                return _channelConfigurationRowLayoutInformationFourColumns;
            }
        }
        
        public static SettingsPanelRowLayoutInformation HorizontalConfigurationRowLayoutInformation
        {
            get
            {
                if (_horizontalConfigurationRowLayoutInformation == null)
                {
                    _horizontalConfigurationRowLayoutInformation = new SettingsPanelRowLayoutInformation(_scopeConfigurationItemsControlStyle);
                }
                return _horizontalConfigurationRowLayoutInformation;
            }
        }

        public static SettingsPanelRowLayoutInformation TriggerSourceRowLayoutInformation
        {
            get
            {
                if (_triggerSourceRowLayoutInformation == null)
                {
                    _triggerSourceRowLayoutInformation = new SettingsPanelRowLayoutInformation(_triggerSourceRowItemsControlStyle);
                }

                return _triggerSourceRowLayoutInformation;
            }
        }

        /// <summary>
        /// The button's style and help id are fixed; its command and enablement are wired to the
        /// given instrument.
        /// </summary>
        public static ShellButton GetFFTButton(IInstrument instrument)
        {
            var button = new ShellButton
            {
                Style = (Style)ScopeResources.Instance[ScopeResources.FFTChannelButtonStyle],
            };

            // The source is chosen when the action runs, not when the button is built, so it
            // reflects the channels and FFT sources that exist at click time.
            var updateAction = new UpdateAction(new Action(() =>
            {
                string source = DetermineFFTSource(instrument.Memento as InstrumentMemento);
                instrument.ChannelQueueManager.AddChannel(new FFTChannelSpecification(source));
                ScopeCeipLogger.LogCreatedScopeFFTChannel();
            }), UpdateBehavior.Immediate);

            // The click only passes the action to UpdateHardwareWithAction; the enablement check
            // is the same one the math button uses.
            button.Command = new RelayCommand(
                o => instrument.UpdateHardwareWithAction(updateAction),
                o => CanExecuteAddSoftwareChannel(instrument));

            button.SetHelpSourceId("Scope.AddFFTChannel");

            return button;
        }

        /// <summary>
        /// Enabled only while monitor mode, given the current debug status, is not waiting for
        /// sessions and at least one hardware channel matches the user filter. The cast throws if
        /// the memento is not an InstrumentMemento.
        /// </summary>
        private static bool CanExecuteAddSoftwareChannel(IInstrument instrument)
        {
            var instrumentMemento = (InstrumentMemento)instrument.Memento;
            return !instrumentMemento.MonitorMode.CurrentValue.IsWaitingForSessions(instrument.Memento.DebugStatus.CurrentValue) &&
                   instrumentMemento.HardwareChannels.Any(ch => ch.MatchesUserFilter);
        }

        public static ShellButton GetMathButton(IInstrument instrument)
        {
            ShellButton button = new ShellButton
            {
                Style = (Style)ScopeResources.Instance[ScopeResources.MathChannelButtonStyle],
            };
            button.Command = new RelayCommand(
                o => CreateMathDialog(instrument, button),
                o => CanExecuteAddSoftwareChannel(instrument));
            button.SetHelpSourceId("Scope.AddMathChannel");

            return button;
        }
        
        /// <summary>
        /// Returns the name of the first filter-visible time-domain channel that no FFT channel
        /// uses as its source yet, and otherwise the first visible channel's name. For example,
        /// with visible channels A and B and one FFT on A, the result is B; with FFTs on both, it
        /// is A.
        /// </summary>
        private static string DetermineFFTSource(InstrumentMemento memento)
        {
            var timeDomainChannels = memento.GetTimeDomainChannels().Where(ch => ch.MatchesUserFilter).ToList();
            // Names already used as FFT sources go into a set, which merges duplicates and lets
            // the membership test below run once per candidate name.
            var fftSources = memento.GetFFTChannels().Select(x => x.TimeDomainSource.CurrentValue).ToHashSet();

            var firstUnusedStateMachineChannel = timeDomainChannels.Select(x => x.Name.CurrentValue).Where(x => !fftSources.Contains(x)).FirstOrDefault();
            if (firstUnusedStateMachineChannel != null) return firstUnusedStateMachineChannel;
            
            // This query applies the same filter and test as the one above.
            var firstUnusedWaveformChannel = timeDomainChannels.Select(x => x.Name.CurrentValue).Where(x => !fftSources.Contains(x)).FirstOrDefault();
            if (firstUnusedWaveformChannel != null) return firstUnusedWaveformChannel;

            // First() throws InvalidOperationException when no time-domain channel matches the
            // user filter.
            return timeDomainChannels.First().Name.CurrentValue;
        }

        private static void CreateMathDialog(IInstrument instrument, FrameworkElement mathButton)
        {
            // The dialog's view model gets the instrument, and the dialog is positioned relative
            // to the math button before it opens; ShowDialog blocks until the user closes it.
            Window dialog = new NewMathChannelDialog(new NewMathChannelDialogViewModel(instrument));
            dialog.AddPositionableWindowBehavior(mathButton);
            dialog.ShowDialog();
        }
    }
}
