/*
 * Drives a simulated scope through the host's text commands, then checks the result in three
 * places: the instrument's memento, the driver operations and the simulated device. Each
 * RemainingTests test builds its own host, and all of them write to one StringWriter, so a failed
 * command's assertion message carries everything the host printed. The helpers cast to the
 * concrete Instrument and InstrumentMemento; the tests rely on the host creating those types.
 * HostCompositionTests composes an extra export into a host container, and its collection is
 * marked so it never runs in parallel with other test collections.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Scope;
using NationalInstruments.InstrumentFramework.Scope.Internal;
using NationalInstruments.TestStand.InstrumentControl;
using Scope.Host;
using Scope.SimulatedDevice;
using Xunit;

namespace Scope.Tests
{
    /// <summary>Monitor / debug, probe compensation, event routing, site filter and usage log, as the host drives them.</summary>
    public class RemainingTests
    {
        /// <summary>
        /// Collects all host output; Run passes the whole text as the failure message, so a refused
        /// command shows what the host reported.
        /// </summary>
        private readonly StringWriter _output = new StringWriter();

        /// <summary>
        /// Internal and static so HostCompositionTests can reuse it; the cast fails the test if the
        /// instrument's memento is not an InstrumentMemento.
        /// </summary>
        internal static InstrumentMemento Memento(ScopeHost host) => (InstrumentMemento)host.Instrument.Memento;

        /// <summary>
        /// Reads device-side state through the concrete Instrument's driver operations, so
        /// assertions see what the device holds rather than what the memento shows.
        /// </summary>
        private static NationalInstruments.InstrumentFramework.Scope.IDriverOperations Driver(ScopeHost host) => ((Instrument)host.Instrument).InstrumentOperations.DriverOperations;

        /// <summary>
        /// QueryTiming returns six values through out parameters, and only the second, the sample
        /// rate, is kept.
        /// </summary>
        private static double SampleRate(SimulatedDriverOperations session)
        {
            session.QueryTiming(out _, out var sampleRate, out _, out _, out _, out _);
            return sampleRate;
        }

        /// <summary>
        /// With no commands this yields a fresh host; otherwise the commands have already run on
        /// it.
        /// </summary>
        private ScopeHost CreateHost(params string[] commands) => Run(new ScopeHost(_output), commands);

        /// <summary>
        /// Commands run in order and each must return true; the first refusal stops the test with
        /// the output so far. The same host is returned, so calls can chain.
        /// </summary>
        private ScopeHost Run(ScopeHost host, params string[] commands)
        {
            foreach (var command in commands)
            {
                Assert.True(host.Execute(command), _output.ToString());
            }

            return host;
        }

        [Fact]
        public void MonitorReadsTheOtherProgramsSessionControlWritesToItAndOffHandsTheDevicesBack()
        {
            // The program session sets 1e6 S/s, 500 samples and the 2 argument, which the memento
            // shows as a 2 V range. The 500 samples last 500 µs, and the expected 50e-6 time per
            // div is that span over ten.
            var host = CreateHost("session open Dev1", "session configure 1e6 500 2", "monitor on", "run 1");
            var memento = Memento(host);
            Assert.True(memento.IsMonitorMode);
            Assert.Equal((1e6, 500, 50e-6), (memento.Timing.SampleRate.CurrentValue, memento.Timing.RecordLength.CurrentValue, memento.Timing.TimePerDiv.CurrentValue));
            Assert.Equal("2 V", memento.GetHardwareChannels().First().VerticalRange.CurrentValueAsString);
            Assert.Equal(1e6, SampleRate(host.ExternalSession));

            // Control mode forces the manual timing override on: the sample rate is set directly.
            Run(host, "stop", "monitor control", "set Timing SampleRate 2000000");
            Assert.True(memento.Timing.ManualTimingSettings.ManualOverride.CurrentValue);
            Assert.Equal(2e6, SampleRate(host.ExternalSession));

            // Monitoring is switched back on before the session closes, then off. Afterwards the
            // instrument's own driver reports a range of -1 to 1, a 2 V span.
            Run(host, "monitor on", "session close", "monitor off");
            Assert.False(memento.IsMonitorMode || memento.IsWaitingForSessions);
            Driver(host).QueryVertical("0", out _, out _, out var range, out _, out _, out _, out _);
            Assert.Equal((-1, 1), (range.MinimumValue, range.MaximumValue));
        }

        [Fact]
        public void MonitorWaitsForASessionThenEachPollReadsWhatTheProgramChanged()
        {
            // With no session open, monitor on leaves the memento waiting for sessions; opening
            // one and running moves it into monitor mode.
            var host = CreateHost("monitor on");
            var memento = Memento(host);
            Assert.True(memento.IsWaitingForSessions);

            Run(host, "session open Dev1", "run 1");
            Assert.True(memento.IsMonitorMode);
            // These changes go straight to the external session and bypass the host, so they reach
            // the memento only through the Poll below, which returns true here.
            host.ExternalSession.ConfigureTiming(2e6, 800, AcquisitionMode.Sample, SamplingMode.Realtime);
            host.ExternalSession.ConfigureEventDestinationTerminal(Event.ReferenceTrigger, "PFI 1");
            Assert.True(host.Instrument.Poll());

            Assert.Equal(800, memento.Timing.RecordLength.CurrentValue);
            Assert.Equal("PFI 1", memento.EventsConfiguration.GetDestinationTerminalAttribute(Event.ReferenceTrigger).CurrentValue);
        }

        [Fact]
        public void ProbeCompensationCheckBoxSwitchesTheDevicesSignal()
        {
            // The result is read from the simulated device's own flag, which requires the device
            // manager to hand back a SimulatedScopeDevice.
            var host = CreateHost("probe-compensation on");
            var device = (SimulatedScopeDevice)host.DeviceManager.GetDeviceInformation("Dev1");
            Assert.True(device.ProbeCompensationSignalOn);

            Run(host, "probe-compensation off");
            Assert.False(device.ProbeCompensationSignalOn);
        }

        [Fact]
        public void EventRoutesAreSetOnTheDeviceAndReadBack()
        {
            // Terminal names contain spaces ("PFI 0") and still parse. ReadyForStart is never
            // routed, so it reads back as "None".
            var host = CreateHost("events StartTrigger PFI 0", "events EndOfAcquisition PXI_Trig1");

            Assert.Equal("PFI 0", Driver(host).QueryEventDestinationTerminal(Event.StartTrigger));
            Assert.Equal("PXI_Trig1", Driver(host).QueryEventDestinationTerminal(Event.EndOfAcquisition));
            Assert.Equal("None", Driver(host).QueryEventDestinationTerminal(Event.ReadyForStart));
            Assert.Equal("PXI_Trig1", Memento(host).EventsConfiguration.GetDestinationTerminalAttribute(Event.EndOfAcquisition).CurrentValue);
        }

        [Fact]
        public void DefaultSetupStopsTheCompensationSignalAndRemovesTheEventRoutes()
        {
            // The signal and the route are set first so the default setup has something to clear.
            // The device flag, the memento checkbox and the route must all end up off or None.
            var host = CreateHost("probe-compensation on", "events StartTrigger PFI 0", "set DefaultConfiguration true");

            Assert.False(((SimulatedScopeDevice)host.DeviceManager.GetDeviceInformation("Dev1")).ProbeCompensationSignalOn);
            Assert.False(Memento(host).EnableProbeCompensation.CurrentValue);
            Assert.Equal("None", Driver(host).QueryEventDestinationTerminal(Event.StartTrigger));
        }

        [Fact]
        public void SiteFilterNarrowsTheTriggerSourcesAndThePinAwareChannelsToTheChosenSite()
        {
            // Each pin map entry names a pin, a site and a channel, so site 1 holds Dev1/1 and
            // Dev1/3.
            var host = CreateHost("pinmap Vout:0:Dev1/0 Vout:1:Dev1/1 Clk:0:Dev1/2 Clk:1:Dev1/3", "site 1");
            var memento = Memento(host);
            var analogSource = memento.TriggerSettings.TriggerConfiguration.AnalogSource;

            // The External terminal stays listed whatever the site, and the current source moves
            // to Dev1/1, the first channel on site 1.
            Assert.Equal(new[] { "Dev1/1", "Dev1/3", "Dev1/External" }, analogSource.SupportedEnumValueInformationPairs.Keys);
            Assert.Equal("Dev1/1", analogSource.CurrentValue);
            Assert.Equal(new[] { "Dev1/1", "Dev1/3" }, memento.GetHardwareChannels().Where(channel => channel.MatchesUserFilter).Select(channel => channel.Source.CurrentValue));

            // Site -1 drops the filter, giving five sources: the four mapped channels plus
            // External.
            Run(host, "site -1");
            Assert.Equal(5, analogSource.SupportedEnumValueInformationPairs.Count);
        }

        [Fact]
        public void TriggerSourceWithoutAPinOnTheChosenSiteIsKeptAsAnError()
        {
            // Dev1/0 is mapped only on site 0. Under site 1 it stays selected but is marked Error,
            // and its analog trigger cannot be exported to TestStand.
            var host = CreateHost("pinmap Vout:0:Dev1/0 Clk:1:Dev1/1", "site 1");
            var triggerConfiguration = Memento(host).TriggerSettings.TriggerConfiguration;

            Assert.Equal("Dev1/0", triggerConfiguration.AnalogSource.CurrentValue);
            Assert.Equal(AttributeStateNotification.Error, triggerConfiguration.AnalogSource.SupportedEnumValueInformationPairs["Dev1/0"].State);
            Assert.False(triggerConfiguration.CanExportAnalogTriggerToTestStand().Item1);
        }

        [Fact]
        public void UsageLogGetsMathAndFftChannelCreationAndEachManualTimingOverrideChange()
        {
            var host = CreateHost();
            var log = CoreEventSource.Log;
            // The log is process-wide, so counts are compared as increases over values taken
            // beforehand, never as totals; keys match by ordinal suffix.
            int Logged(string key) => log.Entries.Count(entry => entry.Key.EndsWith(key, System.StringComparison.Ordinal));
            var (math, fft, manual) = (Logged("_SCOPE_CREATE_MATH"), Logged("_SCOPE_CREATE_FFT"), Logged(ScopeCeipLogger.ScopeTimingManualOverrideEnabledKey));

            // What the math dialog's create command and the FFT button's action do.
            host.Instrument.UpdateHardwareWithAction(new UpdateAction(() =>
            {
                host.Instrument.ChannelQueueManager.AddChannel(new BinaryArithmeticMathChannelSpecification("Channel 0", "Channel 1", MathOperation.Add));
                ScopeCeipLogger.LogCreatedScopeMathChannel();
            }, UpdateBehavior.UpdateResultsBoundForNewChannel));
            host.Instrument.UpdateHardwareWithAction(new UpdateAction(() =>
            {
                host.Instrument.ChannelQueueManager.AddChannel(new FFTChannelSpecification("Channel 0"));
                ScopeCeipLogger.LogCreatedScopeFFTChannel();
            }, UpdateBehavior.Immediate));
            Run(host, "set Timing ManualTimingSettings ManualOverride true", "set Timing ManualTimingSettings ManualOverride false");

            Assert.True(Logged("_SCOPE_CREATE_MATH") > math && Logged("_SCOPE_CREATE_FFT") > fft);
            // Switching the override on and then off must add at least two entries; ">=" tolerates
            // entries from elsewhere. The Contains check needs an entry whose Enabled metadata is
            // false.
            Assert.True(Logged(ScopeCeipLogger.ScopeTimingManualOverrideEnabledKey) >= manual + 2);
            Assert.Contains(log.Entries, entry => entry.Key == ScopeCeipLogger.ScopeTimingManualOverrideEnabledKey && false.Equals(entry.Metadata["Enabled"]));
        }
    }

    /// <summary>
    /// The class body is empty. The attribute alone defines the collection, and
    /// DisableParallelization keeps it from running alongside any other collection.
    /// </summary>
    [CollectionDefinition(nameof(HostCompositionTests), DisableParallelization = true)]
    public class HostCompositionCollection
    {
    }

    /// <summary>Exports the host composes for the plug-in (shared by the process, so these run alone).</summary>
    [Collection(nameof(HostCompositionTests))]
    public class HostCompositionTests
    {
        [Fact]
        public void WithoutAnExportAllModesAreOfferedAndAHostExportFiltersThemAndMovesTheDefaults()
        {
            // With no override export composed, all three acquisition modes and all three gating
            // modes are offered.
            var host = new ScopeHost(new StringWriter());
            var memento = RemainingTests.Memento(host);
            Assert.Equal(3, memento.AcquisitionSettings.AcquisitionMode.SupportedEnumValueInformationPairs.Count);
            Assert.Equal(3, memento.MeasurementSettings.Gating.SupportedEnumValueInformationPairs.Count);

            // The export is added after the first instrument exists, so a new instrument is
            // created to pick it up.
            host.Container.ComposeExportedValue<IScopeOverrideFeatureSet>(new FeatureSet());
            var filtered = (InstrumentMemento)host.CreateInstrument("Dev1").Memento;

            // Filtering out Sample leaves PeakDetect and Averaging, and the current value moves to
            // PeakDetect. Removing Screen leaves Record and Custom, with Record current.
            Assert.Equal(new[] { AcquisitionMode.PeakDetect, AcquisitionMode.Averaging }, filtered.AcquisitionSettings.AcquisitionMode.SupportedEnumValueInformationPairs.Keys);
            Assert.Equal(AcquisitionMode.PeakDetect, filtered.AcquisitionSettings.AcquisitionMode.CurrentValue);
            Assert.Equal(new[] { Gating.Record, Gating.Custom }, filtered.MeasurementSettings.Gating.SupportedEnumValueInformationPairs.Keys);
            Assert.Equal(Gating.Record, filtered.MeasurementSettings.Gating.CurrentValue);
        }

        /// <summary>
        /// Names one gating mode and one acquisition mode for the host to remove from the offered
        /// lists.
        /// </summary>
        private sealed class FeatureSet : IScopeOverrideFeatureSet
        {
            public Gating? GatingModeToFilter => Gating.Screen;

            public IEnumerable<AcquisitionMode> AcquisitionModesToFilter => new[] { AcquisitionMode.Sample };
        }
    }
}
