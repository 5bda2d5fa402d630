// Stand-in for the host program that loads the plug-in: the settings actions of its views (item pickers for volts and
// time per division, the trigger header's force-trigger button, the auto / default setup menu), each making the calls
// the plug-in's view model makes below its WPF part, then printing what the plug-in and the device settled on.
using System;
using System.Globalization;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Scope;
using NationalInstruments.InstrumentFramework.Scope.Triggers.Internal;

namespace Scope.Host
{
    public sealed partial class ScopeHost
    {
        /// <summary>
        /// What an item picker does (ItemPickerViewModel: volts/div of a channel, time/div of Timing): its ValueAttribute
        /// is the enum view-model attribute of the picked attribute on the instrument; choosing an item writes it through
        /// the instrument. The value is an item's text ("500 mV") or its number (0.5).
        /// </summary>
        [Command("pick", "<channel|Timing> <item>")]
        private void Pick(string[] args)
        {
            var attribute = (IEnumAttribute<double>)FindAttribute(new[] { args[0], args[0] == "Timing" ? "TimePerDiv" : "YUnitsPerDiv" });
            var valueAttribute = attribute.CreateEnumViewModelAttribute(Instrument);
            var item = string.Join(" ", args.Skip(1));
            if (valueAttribute.ItemsSource.Contains(item))
            {
                valueAttribute.SelectedItem = item;
            }
            else
            {
                var number = Number(item);
                valueAttribute.CurrentValue = attribute.SupportedEnumValueInformationPairs.Keys.FirstOrDefault(key => Math.Abs(key - number) <= 1e-9 * Math.Abs(number));
            }

            Print($"{args[0]} {attribute.Name.Split('.').Last()} = {valueAttribute.SelectedItem}");
        }

        /// <summary>
        /// The trigger header's force-trigger button (the command InstrumentViewModel.CreateTriggerHeaderSection hands
        /// TriggerHeaderViewModel): enabled as CanExecuteForceTriggerCommand says, it sets TriggerSettings.ForceTrigger in
        /// an update action; the host's polling then runs TriggerSettings.Execute, which forces the device.
        /// </summary>
        [Command("force-trigger", "[polls]")]
        private void ForceTrigger(string[] args)
        {
            var memento = Memento;
            var mode = memento.MonitorMode.CurrentValue;
            var canExecute = !mode.IsWaitingForSessions(memento.DebugStatus.CurrentValue) && !mode.IsMonitorMode(memento.DebugStatus.CurrentValue)
                && Instrument.CanStopInstrument && memento.AcquisitionSettings.CoercedSamplingMode.CurrentValue == SamplingMode.Realtime
                && memento.TriggerSettings.TriggerType.CurrentValue != TriggerType.Immediate;
            if (!canExecute)
            {
                throw new InvalidOperationException("force trigger is disabled: it needs a running instrument, real-time sampling and a trigger type other than immediate");
            }

            Instrument.UpdateHardwareWithAction(memento.TriggerSettings.ForceTrigger.CreateUpdateAction(true));
            var polls = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 2;
            for (var i = 0; i < polls && Instrument.Poll(); i++)
            {
            }

            Print($"trigger {memento.TriggerSettings.TriggerState.CurrentValueAsString}, {TimeDomainChannels.First().Waveform.CurrentValue.GetData().Length} samples");
        }

        /// <summary>The setup menu's auto setup (AcquisitionControlViewModel.SetupCommand -> InstrumentViewModel.AutoSetup).</summary>
        [Command("autosetup")]
        private void AutoSetup(string[] args)
        {
            Instrument.UpdateHardwareWithAction(new UpdateAction(
                () =>
                {
                    Memento.AutoSetup.CurrentValue = true;
                    SetupInstrument();
                },
                UpdateBehavior.StopAndRestart));
            PrintSettings();
        }

        /// <summary>
        /// The setup menu's default setup (InstrumentViewModel.DefaultConfiguration): measurement view models to reset
        /// exist only once their views were opened, none here; software channels removed; the visualization's
        /// DefaultSetup shows every channel's plot (its marker reset is the one UpdateScopeConfiguration makes); then SetupInstrument.
        /// </summary>
        [Command("default")]
        private void Default(string[] args)
        {
            Instrument.UpdateHardwareWithAction(new UpdateAction(
                () =>
                {
                    Memento.DefaultConfiguration.CurrentValue = true;
                    Instrument.ChannelQueueManager.RemoveChannels(Memento.GetSoftwareChannels());
                    foreach (var channel in TimeDomainChannels)
                    {
                        channel.PlotVisible.CurrentValue = true;
                    }

                    SetupInstrument();
                },
                UpdateBehavior.StopAndRestart));
            PrintSettings();
        }

        /// <summary>The model part of InstrumentViewModel.SetupInstrument (the graphs' selection and clearing are WPF): start if stopped.</summary>
        private void SetupInstrument()
        {
            if (Instrument.CanStartInstrument)
            {
                Memento.TriggerSettings.RunMode.CurrentValue = RunMode.Running;
                Instrument.Start();
            }

            NationalInstruments.Controls.Graphs.UndoRedo.ClearUndoRedoStacks(Instrument);
        }

        private void PrintSettings()
        {
            foreach (var channel in Memento.GetHardwareChannels().Where(channel => channel.Enabled.CurrentValue))
            {
                Print($"{channel.Source.CurrentValue}: {channel.YUnitsPerDiv.CurrentValueAsString}/div, range {channel.VerticalRange.CurrentValueAsString}, offset {channel.VerticalOffset.CurrentValueAsString}, coupling {channel.VerticalCoupling.CurrentValueAsString}, probe {channel.ProbeAttenuation.CurrentValueAsString}, position {channel.VerticalPosition.CurrentValueAsString}");
            }

            var timing = Memento.Timing;
            var acquisition = Memento.AcquisitionSettings;
            var trigger = Memento.TriggerSettings;
            Print($"timing: {timing.TimePerDiv.CurrentValueAsString}/div, {timing.SampleRate.CurrentValueAsString}, {timing.RecordLength.CurrentValueAsString} samples, {acquisition.CoercedAcquisitionMode.CurrentValueAsString}, {acquisition.CoercedSamplingMode.CurrentValueAsString}, reference position {timing.TriggerTiming.ActualReferencePosition.CurrentValueAsString}");
            Print($"trigger: {trigger.TriggerType.CurrentValueAsString} on {trigger.TriggerConfiguration.AnalogSource.CurrentValueAsString}, level {trigger.TriggerConfiguration.Level.CurrentValueAsString}, {trigger.TriggerConfiguration.Edge.CurrentValueAsString}, mode {trigger.TriggerMode.CurrentValueAsString}; {(Instrument.CanStopInstrument ? "running" : "stopped")}");
        }
    }
}
