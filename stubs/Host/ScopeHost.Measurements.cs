// Stand-in for the host program that loads the plug-in: the measurement commands (measurements and their
// statistics, FFT and math channels). Each does what the plug-in's panel or view model does on the instrument, its
// memento and channels; where that view model builds WPF elements or needs the instrument view model, the command
// makes the calls that view model makes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Scope;
using NationalInstruments.InstrumentFramework.Scope.Internal;

namespace Scope.Host
{
    public sealed partial class ScopeHost
    {
        /// <summary>
        /// Switches measurements on (or off, "-Name") for a channel as the switches of MeasurementsConfigurationViewModel
        /// do: a boolean view-model attribute on the measurement's Statistics.Enabled, written through the instrument.
        /// "Name=channel" also picks the other channel of a two-channel measurement among the time-domain channels that
        /// MeasurementSourcesViewModel offers, set in a CommitMeasurements update action as that view model sets it.
        /// </summary>
        [Command("measure", "<channel> <[-]measurement[=other channel]...>")]
        private void Measure(string[] args)
        {
            var channel = FindChannel(args[0]) as IScopeChannel ?? throw new ArgumentException($"{args[0]} has no measurements");
            var measurements = channel.MeasurementCollection.Measurements;
            foreach (var request in args.Skip(1).Select(arg => arg.Split('=')))
            {
                var measurement = measurements.FirstOrDefault(m => Key(m.Name) == Key(request[0].TrimStart('-')))
                    ?? throw new ArgumentException($"{args[0]} has no measurement {request[0]}; it has {string.Join(" ", measurements.Select(m => m.Name.Replace(" ", string.Empty)))}");
                if (request.Length > 1)
                {
                    var other = measurement.ShowOtherChannelSettings ? FindChannel(request[1]) as ITimeDomainChannel : null;
                    if (other == null)
                    {
                        throw new ArgumentException($"{measurement.Name} takes no other channel {request[1]}");
                    }

                    Instrument.UpdateHardwareWithAction(new UpdateAction(() => measurement.OtherChannelName.CurrentValue = other.Name.CurrentValue, UpdateBehavior.CommitMeasurements));
                }

                measurement.Statistics.Enabled.CreateBooleanViewModelAttribute(Instrument).CurrentValue = !request[0].StartsWith('-');
            }

            Print($"{Label(channel)} measures {string.Join(", ", measurements.Where(m => m.Statistics.Enabled.CurrentValue).Select(Describe))}");
        }

        /// <summary>
        /// The results area's reset command (ResultsAreaViewModel.ResetStatisticsCommand, which calls
        /// InstrumentViewModel.ResetAllStatistics): the reset flag set in a Reconfigure update action; the plug-in's
        /// operations then reset every channel's statistics (InstrumentOperations.TryResetStatistics).
        /// </summary>
        [Command("reset-statistics")]
        private void ResetStatistics(string[] args)
        {
            if (Memento.IsWaitingForSessions)
            {
                throw new InvalidOperationException("the instrument is waiting for sessions");
            }

            Instrument.UpdateHardwareWithAction(new UpdateAction(() => Memento.ResetAllStatisticsFlag.CurrentValue = true, UpdateBehavior.Reconfigure));
            Print("statistics reset");
        }

        /// <summary>
        /// The settings panel's FFT button: an FFT channel of the given source through the channel queue. The window,
        /// averaging mode and number of averages, when given, are then set as the FFT channel's settings set them.
        /// </summary>
        [Command("add-fft", "<channel> [window] [averaging mode] [number of averages]")]
        private void AddFft(string[] args)
        {
            VerifyCanAddSoftwareChannel();
            var source = FindChannel(args[0]) as ITimeDomainChannel ?? throw new ArgumentException($"{args[0]} is not a time-domain channel");
            Instrument.UpdateHardwareWithAction(new UpdateAction(() =>
            {
                Instrument.ChannelQueueManager.AddChannel(new FFTChannelSpecification(source.Name.CurrentValue));
                ScopeCeipLogger.LogCreatedScopeFFTChannel();
            }, UpdateBehavior.Immediate));
            var channel = Memento.GetFFTChannels().Last();
            var settings = new IAttribute[] { channel.Window, channel.AveragingMode, channel.NumberOfAverages };
            Update(() =>
            {
                for (var i = 1; i < args.Length; i++)
                {
                    settings[i - 1].SetValueFromString(args[i]);
                }
            });
            Print($"{Label(channel)}: FFT of {channel.TimeDomainSource.CurrentValue}, window {channel.Window.CurrentValueAsString}, averaging {channel.AveragingMode.CurrentValueAsString} of {channel.NumberOfAverages.CurrentValueAsString}");
        }

        /// <summary>The math button's dialog: NewMathChannelDialogViewModel with the operation and sources picked, then its create command.</summary>
        [Command("add-math", "<add|subtract|multiply|divide|addovertwo|subtractovertwo> <source A> <source B>")]
        private void AddMath(string[] args)
        {
            VerifyCanAddSoftwareChannel();
            var dialog = new NewMathChannelDialogViewModel(Instrument);
            var operation = Enum.Parse<MathOperation>(args[0], true);
            // The dialog lists its operations in the order of MathOperation.
            dialog.Operation = dialog.Operations.ElementAt((int)operation);
            dialog.SourceA = dialog.Sources.FirstOrDefault(source => source == FindChannel(args[1])) ?? throw new ArgumentException($"{args[1]} is not a source of the dialog");
            dialog.SourceB = dialog.Sources.FirstOrDefault(source => source == FindChannel(args[2])) ?? throw new ArgumentException($"{args[2]} is not a source of the dialog");
            dialog.CreateChannelCommand.Execute(null);
            var channel = Memento.GetMathChannels().Last();
            Print($"{Label(channel)}: {channel.TierOneIndicatorString.CurrentValue}");
        }

        /// <summary>
        /// The delete button of an FFT or math channel's settings (SoftwareChannel.DeleteChannel through the channel
        /// queue). As MeasurementSourcesViewModel then tells each MeasurementsConfigurationViewModel
        /// (RefreshSourcesForMeasurements), a two-channel measurement whose other channel is gone goes back to its own channel.
        /// </summary>
        [Command("remove", "<channel>")]
        private void Remove(string[] args)
        {
            var channel = FindChannel(args[0]) as SoftwareChannel;
            if (channel == null || !channel.CanDeleteChannel(Instrument))
            {
                throw new ArgumentException($"{args[0]} cannot be removed (only FFT and math channels can)");
            }

            channel.DeleteChannel(Instrument);
            var sources = TimeDomainChannels.Select(source => source.Name.CurrentValue).ToList();
            foreach (var owner in TimeDomainChannels)
            {
                var orphans = owner.MeasurementCollection.Measurements.Where(m => m.ShowOtherChannelSettings && !sources.Contains(m.OtherChannelName.CurrentValue)).ToList();
                if (orphans.Any())
                {
                    Instrument.UpdateHardwareWithAction(new UpdateAction(() => orphans.ForEach(m => m.OtherChannelName.CurrentValue = owner.Name.CurrentValue), UpdateBehavior.CommitMeasurements));
                }
            }

            Print($"{args[0]} removed; channels {string.Join(", ", Memento.Channels.Select(c => c.Name.CurrentValue))}");
        }

        /// <summary>Prints the enabled measurements of a channel with their statistics (show).</summary>
        private void ShowMeasurements(BaseMeasurementCollection collection)
        {
            foreach (var measurement in collection.Measurements.Where(m => m.Statistics.Enabled.CurrentValue))
            {
                var s = measurement.Statistics;
                Print(string.Format(CultureInfo.InvariantCulture, "  {0}: {1:G6} {2} (mean {3:G6}, min {4:G6}, max {5:G6}, count {6})",
                    Describe(measurement), s.Value, measurement.Units.Symbol, s.Mean, s.Minimum, s.Maximum, s.Count));
            }
        }

        /// <summary>Prints an FFT channel's spectrum (its highest bin) and measurements (show).</summary>
        private void ShowSpectrum(NationalInstruments.InstrumentFramework.Scope.Internal.FFTChannel channel)
        {
            var spectrum = channel.Waveform.CurrentValue;
            var data = spectrum.GetData();
            // The highest bin above DC.
            var peak = data.Length < 2 ? -1 : Array.IndexOf(data, data.Skip(1).Max());
            Print(peak < 0 ? $"{Label(channel)}: no spectrum" : string.Format(CultureInfo.InvariantCulture,
                "{0}: spectrum of {1}, {2} bins every {3:G4} Hz, window {4}, averaging {5} ({6}), peak {7:G6} Hz amplitude {8:G6} {9}",
                Label(channel), channel.TimeDomainSource.CurrentValue, data.Length, spectrum.FrequencyIncrement, channel.Window.CurrentValueAsString,
                channel.AveragingMode.CurrentValueAsString, channel.NumberOfAveragedWaveforms.CurrentValue, spectrum.StartFrequency + peak * spectrum.FrequencyIncrement, data[peak],
                Memento.FrequencyDomainGraphSettings.FFTUnits.CurrentValueAsString));
            ShowMeasurements(channel.MeasurementCollection);
        }

        /// <summary>What the FFT and math buttons can execute on: not waiting for sessions, a hardware channel shown.</summary>
        private void VerifyCanAddSoftwareChannel()
        {
            if (Memento.IsWaitingForSessions || !Memento.HardwareChannels.Any(channel => channel.MatchesUserFilter))
            {
                throw new InvalidOperationException("no FFT or math channel can be added now");
            }
        }

        /// <summary>The channel's name, with its number for an FFT or math channel ("Channel 5 (M1)").</summary>
        private static string Label(IChannel channel) => channel switch
        {
            NationalInstruments.InstrumentFramework.Scope.Internal.FFTChannel fft => $"{fft.Name.CurrentValue} ({fft.ChannelNumber})",
            MathChannel math => $"{math.Name.CurrentValue} ({math.ChannelNumber})",
            _ => channel.Name.CurrentValue,
        };

        private static string Key(string name) => name.Replace(" ", string.Empty).ToUpperInvariant();

        private static string Describe(NationalInstruments.InstrumentFramework.Scope.Internal.Measurement measurement) =>
            measurement.ShowOtherChannelSettings ? $"{measurement.Name} to {measurement.OtherChannelName.CurrentValue}" : measurement.Name;
    }
}
