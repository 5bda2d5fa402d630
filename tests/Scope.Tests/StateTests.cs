/*
 * Drives a ScopeHost through text commands, then checks the state the host saves or hands on: a
 * configuration file exported and imported into a new instrument, a tab-separated data capture,
 * and a test-sequencer JSON export. CreateHost and Run execute commands in order and fail the test
 * on the first one the host rejects, using the host's output as the message. AddMathFFTAndRms adds
 * software channels through the channel queue and turns on RMS statistics. Every test writes and
 * reads the one temporary file held in _file, which Dispose deletes. Results are read back from
 * the instrument memento, from the simulated device's driver operations, and from the parsed file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Debug;
using NationalInstruments.InstrumentFramework.Scope;
using NationalInstruments.InstrumentFramework.Scope.Internal;
using NationalInstruments.InstrumentFramework.Scope.Triggers;
using Newtonsoft.Json.Linq;
using Scope.Host;
using Scope.SimulatedDevice;
using Xunit;

namespace Scope.Tests
{
    /// <summary>The instrument's state as the host saves and hands it on: configuration file, data capture, test-sequencer export.</summary>
    public sealed class StateTests : IDisposable
    {
        /// <summary>
        /// Collects everything the host prints, so a rejected command fails with the host's own
        /// explanation.
        /// </summary>
        private readonly StringWriter _output = new StringWriter();
        /// <summary>
        /// GetTempFileName creates the empty file at construction, and xUnit builds a new instance
        /// for each test, so each test has its own path.
        /// </summary>
        private readonly string _file = Path.GetTempFileName();

        public void Dispose() => File.Delete(_file);

        private ScopeHost CreateHost(params string[] commands)
        {
            var host = new ScopeHost(_output);
            Run(host, commands);
            return host;
        }

        private void Run(ScopeHost host, params string[] commands)
        {
            foreach (var command in commands)
            {
                // Execute reports failure by returning false, and the message is all the output
                // written so far.
                Assert.True(host.Execute(command), _output.ToString());
            }
        }

        /// <summary>
        /// After an import host.Instrument is a different object, so callers fetch the memento
        /// again instead of keeping an old one.
        /// </summary>
        private static InstrumentMemento Memento(ScopeHost host) => (InstrumentMemento)host.Instrument.Memento;

        /// <summary>
        /// Reaches the driver operations under the instrument, so a test can check that a value
        /// reached the simulated device and not only the model.
        /// </summary>
        private static NationalInstruments.InstrumentFramework.Scope.IDriverOperations Device(ScopeHost host) => ((Instrument)host.Instrument).InstrumentOperations.DriverOperations;

        /// <summary>Adds a channel through the channel queue, as the FFT and math buttons do.</summary>
        private static void Add(ScopeHost host, IChannelSpecification specification) => host.Instrument.ChannelQueueManager.AddChannel(specification);

        /// <summary>As the panels do: a math channel Channel 0 - Channel 1 (on a new instrument: Channel 4), an FFT of the given source, RMS statistics of Channel 1.</summary>
        private static void AddMathFFTAndRms(ScopeHost host, string fftSource)
        {
            Add(host, new BinaryArithmeticMathChannelSpecification("Channel 0", "Channel 1", MathOperation.Subtract));
            Add(host, new FFTChannelSpecification(fftSource));
            // ElementAt(1) is the second hardware channel; Single throws unless that channel has
            // exactly one measurement named RMS.
            var rms = Memento(host).GetHardwareChannels().ElementAt(1).MeasurementCollection.Measurements.Single(measurement => measurement.Name == "RMS");
            // The statistics flag is changed inside an UpdateAction handed to
            // UpdateHardwareWithAction, not assigned on its own.
            host.Instrument.UpdateHardwareWithAction(new UpdateAction(() => rms.Statistics.Enabled.CurrentValue = true));
        }

        /// <summary>
        /// The configuration less the hardware channels' z-indices: they are restored before the software channels are
        /// added, which shifts them up by the number added (their order is kept).
        /// </summary>
        private static JObject WithoutZIndex(JObject configuration)
        {
            // ToList materialises the matches before any are removed, since removing while
            // Descendants is still walking would change the tree under it; the passed object
            // itself is changed and returned.
            configuration.Descendants().OfType<JProperty>().Where(property => property.Name == "Channel ZIndex").ToList().ForEach(property => property.Remove());
            return configuration;
        }

        /// <summary>The capture file's blocks: item name, then its rows split at tabs.</summary>
        private Dictionary<string, List<string[]>> ReadCapture()
        {
            var blocks = new Dictionary<string, List<string[]>>();
            List<string[]> rows = null;
            foreach (var line in File.ReadLines(_file))
            {
                if (line.StartsWith("# ", StringComparison.Ordinal))
                {
                    // A line starting "# " opens a block named by the rest of the line; a repeated
                    // name replaces the earlier block.
                    blocks[line.Substring(2)] = rows = new List<string[]>();
                }
                else
                {
                    // Other lines join the latest block, so a data line before any header would
                    // find rows null and throw.
                    rows.Add(line.Split('\t'));
                }
            }

            return blocks;
        }

        /// <summary>
        /// Invariant culture, so "0.5" parses the same on any machine locale.
        /// </summary>
        private static double Value(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        [Fact]
        public void ExportedFileImportedIntoANewInstrumentGivesBackTheSettingsAlsoOnTheDevice()
        {
            var host = CreateHost("set Dev1/1 Enabled true", "set Dev1/0 VerticalCoupling AC", "set Dev1/0 YUnitsPerDiv 0.2",
                "set TriggerSettings TriggerConfiguration Level 0.3", "set AcquisitionSettings AcquisitionMode PeakDetect");
            // Channel 5 lies past Channel 4, the first software channel on a new instrument, so
            // the second FFT's source is itself a software channel; import must rebuild it after
            // its source.
            Add(host, new FFTChannelSpecification("Channel 1"));
            AddMathFFTAndRms(host, "Channel 5");
            // Kept to show below that import built a new instrument rather than changing this one.
            var saved = host.Instrument;
            Run(host, $"export {_file}", $"import {_file}");

            Assert.NotSame(saved, host.Instrument);
            // The file and a re-export of the imported instrument must match apart from z-indices,
            // which shift when software channels are added again.
            Assert.Equal(WithoutZIndex(JObject.Parse(File.ReadAllText(_file))).ToString(), WithoutZIndex(host.Instrument.ExportConfiguration()).ToString());
            Assert.Equal(new[] { "Channel 1", "Channel 5" }, Memento(host).GetFFTChannels().Select(fft => fft.SourceChannel.Name.CurrentValue));
            Device(host).QueryVertical("Dev1/0", out _, out _, out var range, out _, out var coupling, out _, out _);
            // With YUnitsPerDiv 0.2, a span of 2.0 means ten divisions: 0.2 × 10 = 2.0.
            Assert.Equal((ChannelCoupling.AC, 2.0), (coupling, range.MaximumValue - range.MinimumValue));
            Device(host).QueryTriggerLevel(out var level);
            Device(host).QueryTiming(out _, out _, out _, out _, out var acquisitionMode, out _);
            Assert.Equal((0.3, AcquisitionMode.PeakDetect), (level, acquisitionMode));
        }

        [Fact]
        public void CaptureWritesWaveformsPeakDetectRowsSpectraAndStatistics()
        {
            var host = CreateHost("signal Dev1/0 sine 1000 1", "signal Dev1/1 sine 1000 0.5", "set Dev1/1 Enabled true", "set Timing TimePerDiv 0.0005",
                "set AcquisitionSettings AcquisitionMode PeakDetect");
            AddMathFFTAndRms(host, "Channel 0");
            // Two acquisitions before the capture; the RMS row below reports 2 in its last column.
            Run(host, "run 2", $"capture {_file}");

            var blocks = ReadCapture();
            var average = blocks["CH0 (Dev1/0)"];
            var minimums = blocks["CH0 (Dev1/0) Minimums"];
            var maximums = blocks["CH0 (Dev1/0) Maximums"];
            // In peak-detect mode each channel gets an average block plus minimum and maximum
            // blocks with the same number of rows.
            Assert.Equal(average.Count, minimums.Count);
            // Row 9, column 1: the average sample is the midpoint of the minimum and maximum at
            // that row, to 12 decimals.
            Assert.Equal((Value(minimums[9][1]) + Value(maximums[9][1])) / 2, Value(average[9][1]), 12);
            // Envelope extremes of the amplitude-1 sine must be within 2 % of ±1.
            Assert.InRange(maximums.Max(row => Value(row[1])), 0.98, 1.02);
            Assert.InRange(minimums.Min(row => Value(row[1])), -1.02, -0.98);
            Assert.Contains("CH4 (CH0 - CH1)", blocks.Keys);
            var spectrum = blocks["CH5 (CH0) dBm"];
            // The row with the largest dBm value must sit in the 900 to 1100 range of column 0,
            // around the 1 kHz source.
            Assert.InRange(Value(spectrum.OrderByDescending(row => Value(row[1])).First()[0]), 900, 1100);
            var rms = blocks["CH1 (Dev1/1) RMS"].Single();
            Assert.Equal("2", rms[^1]);
            // Column 3 near the RMS of a 0.5 amplitude sine: 0.5 / √2 ≈ 0.354.
            Assert.InRange(Value(rms[3]), 0.34, 0.37);
        }

        [Fact]
        public void TestStandExportHoldsTheDriverConfigurationAndTheSessionAttributes()
        {
            var host = CreateHost("set Dev1/1 Enabled true", "set TriggerSettings TriggerMode Normal");
            // Channel 4 is the math channel added in the same call, so this FFT is built on a
            // software channel.
            AddMathFFTAndRms(host, "Channel 4");
            Run(host, $"teststand {_file}");

            var export = JObject.Parse(File.ReadAllText(_file));
            var configuration = export["DriverConfiguration"].Single();
            Assert.Equal("Dev1", (string)configuration["ResourceName"]);
            // Measurement sources are given as physical channel names, not as Channel 1.
            Assert.Contains(configuration["Measurements"], measurement => (string)measurement["Name"] == "RMS" && (string)measurement["Source"]["Names"].Single() == "Dev1/1");
            var math = configuration["MathChannels"].Single();
            Assert.Equal(("CH4", "Subtraction", "Dev1/0", "Dev1/1"), ((string)math["Name"], (string)math["Operation"], (string)math["SourceA"]["Names"].Single(), (string)math["SourceB"]["Names"].Single()));
            var fft = configuration["FFTChannels"].Single();
            // The FFT's source names the math channel CH4, with type MathChannel, rather than a
            // pin.
            Assert.Equal(("CH4", "MathChannel"), ((string)fft["Source"]["Names"].Single(), (string)fft["Source"]["Type"]));
            // No acquisition mode was set, so the export carries Sample.
            Assert.Equal("Sample", (string)configuration["MeasurementSettings"]["AcquisitionMode"]);
            // ToDictionary throws if two attributes share a FullName.
            var attributes = export["AttributeList"].ToDictionary(attribute => (string)attribute["FullName"], attribute => (string)attribute["FormattedCurrentValue"]);
            Assert.Equal(("Normal", "Disabled", "None"), (attributes["Trigger Mode"], attributes["Probe Compensation"], attributes["Start Trigger"]));
            Assert.Contains("Sample Rate", attributes.Keys);
        }

        [Fact]
        public void ImportMatchesChannelsByNameKeepsTheNewInstrumentsValuesForMissingKeysAndIgnoresUnknownKeysAndUnsupportedValues()
        {
            // Channel 0 is set to AC here but is missing from the file, so after import it shows
            // the new instrument's DC.
            var host = CreateHost("set Dev1/0 VerticalCoupling AC");
            // The file holds an unknown top-level key, an unknown channel key and an unsupported
            // edge value "Sideways", none of which may stop the import.
            File.WriteAllText(_file, @"{ ""Instrument Category"": ""Oscilloscope"", ""Unknown Key"": 1,
                ""Channels"": [ { ""Name"": ""Channel 1"", ""Enabled"": true, ""Vertical Coupling"": ""AC"", ""Volts Per Division"": 0.5, ""Unknown"": 2 } ],
                ""Acquisition"": { ""Acquisition Mode"": ""Averaging"", ""Averaging Mode"": 64 },
                ""Trigger"": { ""Trigger Level"": 0.25, ""Trigger Edge"": ""Sideways"" } }");

            Run(host, $"import {_file}");

            Assert.Equal(ChannelCoupling.DC, Memento(host).GetHardwareChannels().First().VerticalCoupling.CurrentValue);
            // The file's "Channel 1" lands on Dev1/1 because channels are matched by name.
            Device(host).QueryVertical("Dev1/1", out _, out _, out _, out _, out var coupling, out _, out var enabled);
            Assert.Equal((ChannelCoupling.AC, true), (coupling, enabled));
            // The file's "Averaging Mode" value of 64 must arrive as the averaging count.
            Assert.Equal((AcquisitionMode.Averaging, 64), (Memento(host).AcquisitionSettings.AcquisitionMode.CurrentValue, Memento(host).AcquisitionSettings.AveragingCount.CurrentValue));
            var trigger = Memento(host).TriggerSettings.TriggerConfiguration;
            Assert.Equal((0.25, TriggerEdge.Rising), (trigger.Level.CurrentValue, trigger.Edge.CurrentValue));
            // The rejected edge value leaves Rising in place and is logged under its key name.
            Assert.Contains(Log.Entries, entry => entry.Contains("'Trigger Edge'", StringComparison.Ordinal));
        }

        [Fact]
        public void ImportOnAnotherDeviceMatchesChannelsByNameAndAMissingDeviceLeavesTheHostItsInstrument()
        {
            var host = CreateHost("set Dev1/0 VerticalCoupling AC", $"export {_file}");

            // Importing Dev1's file onto Dev2 maps each channel to the same position's source on
            // Dev2.
            Run(host, $"import {_file} Dev2");
            Assert.Equal("Dev2/0", Memento(host).GetHardwareChannels().First().Source.CurrentValue);
            Device(host).QueryVertical("Dev2/0", out _, out _, out _, out _, out var coupling, out _, out _);
            Assert.Equal(ChannelCoupling.AC, coupling);
            Assert.Equal("Dev2/0", Memento(host).TriggerSettings.TriggerConfiguration.AnalogSource.CurrentValue);
            // The trigger source Dev1/0 from the file is not offered on Dev2, so it is logged and
            // Dev2/0 is used.
            Assert.Contains(Log.Entries, entry => entry.Contains("'Dev1/0' is not one of the supported values", StringComparison.Ordinal));

            var onDev2 = host.Instrument;
            ((SimulatedScopeDevice)host.DeviceManager.GetDeviceInformation("Dev1")).DevicePresence = DevicePresence.Missing;
            Assert.False(host.Execute($"import {_file} Dev1"));
            Assert.Same(onDev2, host.Instrument);
            Run(host, "signal Dev2/0 sine 1000 1", "single");
            // The kept instrument still acquires: a single acquisition gives a poll count of 1.
            Assert.Equal(1, host.Instrument.PollCount);
        }

        [Fact]
        public void CaptureTakesOnlyEnabledChannelsAndMeasurementsWithStatisticsAndPeakDetectRowsOnlyInPeakDetect()
        {
            // Default settings: only Channel 0 enabled, Sample mode, no software channels and no
            // statistics turned on.
            var host = CreateHost("signal Dev1/0 sine 1000 1", "run 1", $"capture {_file}");

            var blocks = ReadCapture();
            // Block names in file order: configuration, the one waveform, the statistics header,
            // then one block per measurement.
            Assert.Equal(new[] { "Instrument Configuration", "CH0 (Dev1/0)", "Statistics", "CH0 (Dev1/0) Amplitude", "CH0 (Dev1/0) Frequency" }, blocks.Keys);
        }

        [Fact]
        public void TestStandExportOfSomePinsLeavesOutTheChannelsAndMeasurementsBuiltOnOthers()
        {
            var host = CreateHost("set Dev1/1 Enabled true");
            AddMathFFTAndRms(host, "Channel 0");
            // Exports only pin Dev1/1, so the math channel and the FFT, which both use Dev1/0,
            // must be left out.
            Run(host, $"teststand {_file} Dev1/1");

            var configuration = JObject.Parse(File.ReadAllText(_file))["DriverConfiguration"].Single();
            Assert.Equal("Dev1/1", (string)configuration["Pins"].Single());
            Assert.Equal("RMS", (string)configuration["Measurements"].Single()["Name"]);
            Assert.Empty(configuration["FFTChannels"]);
            Assert.Empty(configuration["MathChannels"]);
        }
    }
}
