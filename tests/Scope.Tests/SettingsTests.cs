/*
 * Changes vertical, timing, acquisition, trigger and setup settings through host commands. Each
 * result is then read back both from the driver's query methods and from the memento, including
 * values the device coerces and input it refuses. A constructor builds the host, and xUnit creates
 * a new class instance per test, so no device state carries between tests. The memento, channel
 * and trigger accessors are properties that re-read on every access. Vertical and Timing flatten
 * the driver's out parameters into tuples so one assertion can compare several values.
 */
using System.IO;
using System.Linq;
using NationalInstruments.Controls.Graphs;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.InterfaceUtilities;
using NationalInstruments.InstrumentFramework.Scope;
using NationalInstruments.InstrumentFramework.Scope.Internal;
using NationalInstruments.InstrumentFramework.Scope.Triggers.Internal;
using Scope.Host;
using Xunit;

namespace Scope.Tests
{
    /// <summary>Vertical, timing and acquisition, trigger and setup settings as the host's panels change them, read back from the device.</summary>
    public class SettingsTests
    {
        private readonly StringWriter _output = new StringWriter();
        /// <summary>
        /// One host per test instance; a setting changed in one test never reaches another.
        /// </summary>
        private readonly ScopeHost _host;

        public SettingsTests()
        {
            _host = new ScopeHost(_output);
        }

        /// <summary>
        /// Read again on each access rather than cached, so it always reflects the current
        /// instrument.
        /// </summary>
        private InstrumentMemento Memento => (InstrumentMemento)_host.Instrument.Memento;

        private NationalInstruments.InstrumentFramework.Scope.IDriverOperations Driver => ((Instrument)_host.Instrument).InstrumentOperations.DriverOperations;

        /// <summary>
        /// The first hardware channel, which these tests address as Dev1/0.
        /// </summary>
        private Channel Channel0 => Memento.GetHardwareChannels().First();

        /// <summary>
        /// Cast to the concrete TriggerConfiguration to reach Level and AnalogSource.
        /// </summary>
        private TriggerConfiguration Trigger => (TriggerConfiguration)Memento.TriggerSettings.TriggerConfiguration;

        private void Run(params string[] commands)
        {
            foreach (var command in commands)
            {
                Assert.True(_host.Execute(command), _output.ToString());
            }
        }

        /// <summary>
        /// The range is reduced to its span, maximum minus minimum; a range of -2 to 2 reports 4.0.
        /// </summary>
        private (InputImpedance Impedance, double Bandwidth, double Span, double Offset, ChannelCoupling Coupling, double Probe, bool Enabled) Vertical(string channel)
        {
            Driver.QueryVertical(channel, out var impedance, out var bandwidth, out var range, out var offset, out var coupling, out var probe, out var enabled);
            return (impedance, bandwidth, range.MaximumValue - range.MinimumValue, offset, coupling, probe, enabled);
        }

        /// <summary>
        /// Keeps four of QueryTiming's six out values and drops the first and third.
        /// </summary>
        private (double SampleRate, int RecordLength, AcquisitionMode Mode, SamplingMode Sampling) Timing()
        {
            Driver.QueryTiming(out _, out var sampleRate, out _, out var recordLength, out var mode, out var sampling);
            return (sampleRate, recordLength, mode, sampling);
        }

        [Fact]
        public void VerticalSettingsReachTheDeviceAndReadBack()
        {
            // 500 mV per division with offset 1.5 reaches the device as a 4 V span with 1.5
            // offset, AC coupling, 20 MHz bandwidth and probe factor 1.
            Run("pick Dev1/0 500 mV", "set Dev1/0 VerticalCoupling AC", "set Dev1/0 Bandwidth 20e6", "set Dev1/0 VerticalOffset 1.5",
                "set Dev1/0 VerticalPosition 2", "set Dev1/1 Enabled On");

            Assert.Equal((InputImpedance.Plus1MOhm, 20e6, 4.0, 1.5, ChannelCoupling.AC, 1.0, true), Vertical("0"));
            Assert.True(Vertical("1").Enabled);
            Assert.Equal(4.0, Channel0.VerticalRangeValue);
            Assert.Equal(2.0, Channel0.VerticalPosition.CurrentValue);

            // A 10x probe scales the device-side values: span 4 becomes 40, offset 1.5 becomes 15,
            // and the channel shows 5 V per division.
            Run("set Dev1/0 SelectedProbeAttenuation 10");
            Assert.Equal((40.0, 15.0, 10.0), (Vertical("0").Span, Vertical("0").Offset, Vertical("0").Probe));
            Assert.Equal(5.0, Channel0.YUnitsPerDiv.CurrentValue);
        }

        [Fact]
        public void TimingAndAcquisitionSettingsReachTheDeviceAndReadBack()
        {
            Run("pick Timing 1 ms");
            Assert.Equal((1e6, 100000, AcquisitionMode.Sample, SamplingMode.Realtime), Timing());
            Assert.Equal(1e6, Memento.Timing.SampleRate.CurrentValue);

            Run("set AcquisitionSettings AcquisitionMode PeakDetect");
            Assert.Equal(AcquisitionMode.PeakDetect, Timing().Mode);
            Run("set AcquisitionSettings AcquisitionMode Averaging", "set AcquisitionSettings AveragingCount 4");
            Assert.Equal(AcquisitionMode.Averaging, Timing().Mode);

            // Manual record length is switched on before the length is set, and the driver then
            // reports exactly 5000 samples.
            Run("set Timing ManualTimingSettings UseManualRecordLength true", "set Timing RecordLength 5000");
            Assert.Equal(5000, Timing().RecordLength);

            // "1m" is taken as 1e-3 s of trigger delay.
            Run("set Timing ExternalReferenceClockSource PXI_Clk", "set Timing TriggerTiming TriggerDelayTime 1m");
            Driver.QueryTriggerDelayTime(out var delay);
            Assert.Equal(("PXI_Clk", 1e-3), (Driver.QueryReferenceClockSource(), delay));
            // With the delay off, a 20 percent trigger position appears as an actual reference
            // position of 20.
            Run("set Timing TriggerTiming DelayMode Off", "set Timing TriggerTiming TriggerPercentage 20");
            Assert.Equal(20, Memento.Timing.TriggerTiming.ActualReferencePosition.CurrentValue);

            // The mode returns to Sample with automatic record length before RIS is chosen. At 10
            // ns per division the driver reports 20e9 S/s in RIS mode with 4 averages, and the
            // trigger mode reads Normal.
            Run("set AcquisitionSettings AcquisitionMode Sample", "set Timing ManualTimingSettings UseManualRecordLength false",
                "set AcquisitionSettings SamplingMode RIS", "set AcquisitionSettings RISAverages 4", "pick Timing 10 ns");
            Driver.QueryRIS(out var risAverages);
            Assert.Equal((20e9, SamplingMode.RandomInterleavedSampling, 4L), (Timing().SampleRate, Timing().Sampling, risAverages));
            Assert.Equal(TriggerMode.Normal, Memento.TriggerSettings.TriggerMode.CurrentValue);
        }

        [Fact]
        public void TriggersReachTheDeviceAndTheAcquisitionWaitsForOrFiresOnThem()
        {
            // Each type must round-trip by name to the driver's enum. The loop ends on AnalogEdge,
            // so the steps after it use an edge trigger.
            foreach (var type in new[] { "Glitch", "Hysteresis", "Runt", "Width", "Window", "Digital", "Software", "Immediate", "AnalogEdge" })
            {
                Run("set TriggerSettings TriggerType " + type);
                Driver.QueryTriggerType(out var driverType);
                Assert.Equal(type, driverType.ToString());
            }

            // The square wave peaks at 1, below the 1.5 level, so the trigger never fires. Normal
            // mode turns auto trigger off, and no data arrives.
            Run("signal Dev1/0 square 1000 1", "pick Timing 500 µs", "set TriggerSettings TriggerMode Normal", "set TriggerSettings TriggerConfiguration Level 1.5", "run 3");
            Driver.QueryAutoTrigger(out var autoTrigger);
            Assert.False(autoTrigger);
            Assert.Equal(TriggerState.WaitingForTrigger, Memento.TriggerSettings.TriggerState.CurrentValue);
            Assert.Empty(Channel0.RawData.CurrentValue.GetData());

            // Level 0.2 is crossed. The samples just after and just before time zero read about +1
            // and -1, which places the edge at zero.
            Run("set TriggerSettings TriggerConfiguration Level 0.2", "run 1");
            Assert.Equal(TriggerState.Triggered, Memento.TriggerSettings.TriggerState.CurrentValue);
            Assert.InRange(Channel0.GetValueAtTime(1e-6, default), 0.99, 1.01);
            Assert.InRange(Channel0.GetValueAtTime(-1e-6, default), -1.01, -0.99);

            // A software trigger waits across three runs until force-trigger fires it.
            Run("stop", "set TriggerSettings TriggerType Software", "run 3");
            Assert.Equal(TriggerState.WaitingForTrigger, Memento.TriggerSettings.TriggerState.CurrentValue);
            Run("force-trigger");
            Assert.Equal(TriggerState.Triggered, Memento.TriggerSettings.TriggerState.CurrentValue);
        }

        [Fact]
        public void AutoSetupFitsTheSignalAndDefaultSetupRestoresTheDefaults()
        {
            // Autosetup leaves acquisition running, enables the second signal's channel and puts
            // an edge trigger on Dev1/0 at level 0.5.
            Run("signal Dev1/0 sine 1000 2 0.5", "signal Dev1/1 square 250 0.3", "autosetup");
            Assert.True(_host.Instrument.CanStopInstrument);
            Assert.Equal((1.0, 0.5, 500e-6), (Channel0.YUnitsPerDiv.CurrentValue, Channel0.VerticalOffset.CurrentValue, Memento.Timing.TimePerDiv.CurrentValue));
            Assert.True(Memento.GetHardwareChannels().ElementAt(1).Enabled.CurrentValue);
            Assert.Equal((TriggerType.AnalogEdge, "Dev1/0", 0.5), (Memento.TriggerSettings.TriggerType.CurrentValue, Trigger.AnalogSource.CurrentValue, Trigger.Level.CurrentValue));
            Assert.Equal((1.25e6, 100000, AcquisitionMode.Sample, SamplingMode.Realtime), Timing());

            // reference levels moved up: the default mid level lies below the moved low level
            Run("stop", "set MeasurementSettings HighReferenceLevelPercentage 80", "set MeasurementSettings MidReferenceLevelPercentage 70", "set MeasurementSettings LowReferenceLevelPercentage 60");
            // A window trigger and 200 mV are set first so the default setup has to undo them.
            // Afterwards only channel 0 is enabled, the trigger is an edge in Auto mode, and the
            // device span is 10.
            Run("set TriggerSettings TriggerType Window", "pick Dev1/0 200 mV", "default");
            Assert.Equal((90.0, 50.0, 10.0), (Memento.MeasurementSettings.HighReferenceLevelPercentage.CurrentValue, Memento.MeasurementSettings.MidReferenceLevelPercentage.CurrentValue, Memento.MeasurementSettings.LowReferenceLevelPercentage.CurrentValue));
            Assert.Equal((1.0, 0.0, 20e-6), (Channel0.YUnitsPerDiv.CurrentValue, Channel0.VerticalOffset.CurrentValue, Memento.Timing.TimePerDiv.CurrentValue));
            Assert.Equal(new[] { true, false, false, false }, Memento.GetHardwareChannels().Select(channel => channel.Enabled.CurrentValue));
            Assert.Equal((TriggerType.AnalogEdge, 0.0, TriggerMode.Auto), (Memento.TriggerSettings.TriggerType.CurrentValue, Trigger.Level.CurrentValue, Memento.TriggerSettings.TriggerMode.CurrentValue));
            Assert.Equal((10.0, 0.0), (Vertical("0").Span, Vertical("0").Offset));
        }

        [Fact]
        public void ValuesTheDeviceCannotTakeAreCoercedToItsCapabilities()
        {
            // Offset limit of the range; 50 ohm inputs stop at the 10 V range, so 5 V/div falls to the largest step that fits.
            Run("pick Dev1/0 200 mV", "set Dev1/0 VerticalOffset 30");
            // An offset of 30 is clamped to 10 at the device.
            Assert.Equal(10.0, Vertical("0").Offset);
            // A 5 V request at 50 ohms ends on a 10 V span, shown as 2 V per division.
            Run("pick Dev1/0 5 V", "set Dev1/0 InputImpedance Plus50Ohms");
            Assert.Equal((InputImpedance.Plus50Ohms, 10.0), (Vertical("0").Impedance, Vertical("0").Span));
            Assert.Equal(2.0, Channel0.YUnitsPerDiv.CurrentValue);

            // The trigger level stays inside the source channel's range, shifted by its offset.
            Run("set TriggerSettings TriggerConfiguration Level 50");
            Driver.QueryTriggerLevel(out var level);
            // The span of 10 spans -5 to 5, and shifting by the offset of 10 gives a top of 15,
            // where the requested level of 50 is clamped.
            Assert.Equal(15.0, level);

            // Peak detect needs 100 samples per division at half the maximum rate: at 100 ns/div the device samples.
            Run("pick Timing 100 ns", "set AcquisitionSettings AcquisitionMode PeakDetect");
            // PeakDetect was requested, yet both the driver and CoercedAcquisitionMode report
            // Sample.
            Assert.Equal(AcquisitionMode.Sample, Timing().Mode);
            Assert.Equal(AcquisitionMode.Sample, Memento.AcquisitionSettings.CoercedAcquisitionMode.CurrentValue);
        }

        [Fact]
        public void TriggerSourcesFollowTheSiteFilterAndADeviceRename()
        {
            // The pin map is loaded through PinMapService rather than the pinmap command. The
            // Clock pin is on channel 0 for site 0 and channel 1 for site 1, then site 1 is
            // selected.
            var scope = new PinMapInstrument("Dev1", ScopeHost.PinMapScopeInstrumentType);
            _host.Instrument.QueryService<PinMapService>().Single().LoadPinMap(new[] { new Connection("Clock", 0, scope, "0"), new Connection("Clock", 1, scope, "1") });
            _host.Instrument.OnSiteFilterSettingsChanged(this, 1);
            Assert.Equal("Dev1/1", Trigger.AnalogSource.CurrentValue);
            Assert.DoesNotContain("Dev1/0", Trigger.AnalogSource.SupportedEnumValueInformationPairs.Keys);
            Driver.QueryTriggerSource(out var source);
            Assert.Equal("Dev1/1", source);

            // The rename rewrites the current analog source and the digital source terminals. The
            // update helper returns false when the old device name does not match.
            Memento.TriggerSettings.OnRenameDevice(_host.DeviceManager, null, "Dev1", "Scope1");
            Assert.Equal("Scope1/1", Trigger.AnalogSource.CurrentValue);
            Assert.Contains("/Scope1/PFI0", Trigger.DigitalSource.SupportedEnumValueInformationPairs.Keys);
            Assert.False(TriggerConfigurationUtilities.TryUpdateTriggerSourceAttributeForRenamedDevice(Trigger.AnalogSource, "Dev2", "Scope2"));
        }

        [Fact]
        public void InvalidInputIsRefusedAndLeavesTheDeviceAsItWas()
        {
            // Each bad command returns false instead of throwing, including force-trigger before
            // any run. The final checks confirm the 100 MHz bandwidth, span 10, offset 0 and edge
            // trigger all survive.
            Assert.False(_host.Execute("pick Dev1/0 3"));
            Assert.False(_host.Execute("set Dev1/0 Bandwidth 50e6"));
            Assert.False(_host.Execute("set Dev1/0 VerticalOffset high"));
            Assert.False(_host.Execute("set TriggerSettings TriggerType Video"));
            Assert.False(_host.Execute("set AcquisitionSettings AveragingCount 3"));
            Assert.False(_host.Execute("force-trigger"));
            Assert.Equal((100e6, 10.0, 0.0), (Vertical("0").Bandwidth, Vertical("0").Span, Vertical("0").Offset));
            Driver.QueryTriggerType(out var type);
            Assert.Equal(TriggerType.AnalogEdge, type);
        }
    }
}
