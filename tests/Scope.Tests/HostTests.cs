/*
 * Drives a ScopeHost through its text commands and checks what it reports: the device
 * configuration read back into the instrument's memento, the exports listed by the documents
 * command, and the run, stop and single life cycle on a simulated signal. xUnit makes a new
 * instance for each test, so each test gets its own StringWriter and reads only the text that its
 * own commands produced.
 */
using System.IO;
using System.Linq;
using NationalInstruments.InstrumentFramework.Scope.Internal;
using Scope.Host;
using Scope.SimulatedDevice;
using Xunit;

namespace Scope.Tests
{
    /// <summary>The instrument as the host program creates and drives it: MEF exports, the exported factory, the simulated device.</summary>
    public class HostTests
    {
        private readonly StringWriter _output = new StringWriter();

        /// <summary>
        /// Runs the commands in order and fails at the first one that Execute rejects, using the
        /// host's output so far as the failure message.
        /// </summary>
        private ScopeHost CreateHost(params string[] commands)
        {
            var host = new ScopeHost(_output);
            foreach (var command in commands)
            {
                Assert.True(host.Execute(command), _output.ToString());
            }

            return host;
        }

        /// <summary>
        /// The cast succeeds only while the host's instrument keeps an InstrumentMemento as its
        /// memento; any other memento type throws InvalidCastException.
        /// </summary>
        private static InstrumentMemento Memento(ScopeHost host) => (InstrumentMemento)host.Instrument.Memento;

        [Fact]
        public void ExportedFactoryCreatesTheInstrumentWithTheDeviceConfigurationReadBack()
        {
            var host = CreateHost("devices");

            var channels = Memento(host).GetHardwareChannels().ToList();
            Assert.Equal(new[] { "Dev1/0", "Dev1/1", "Dev1/2", "Dev1/3" }, channels.Select(channel => channel.Source.CurrentValue));
            Assert.True(channels[0].Enabled.CurrentValue);
            Assert.Contains("Channel 0: enabled True, range 10 V", _output.ToString());
        }

        [Fact]
        public void DocumentTypesFileTypeAndSoftFrontPanelAreExported()
        {
            CreateHost("documents");

            var listing = _output.ToString();
            Assert.Contains("IInstrumentFactory: UnlocalizedInstrumentName=NationalInstruments.InstrumentFramework.Scope", listing);
            Assert.Contains("DocumentType: ModelDefinitionType=NationalInstruments.InstrumentFramework.Scope.SourceModel.UnifiedTaskDocumentType", listing);
            Assert.Contains("FileExtension=.sfp", listing);
            Assert.Contains("ISoftFrontPanel", listing);
            Assert.Contains("ServiceType=NationalInstruments.ProjectExplorer.IProjectItemInfo", listing);
        }

        [Fact]
        public void RunFetchesTheSignalSingleStopsAfterOneRecordAndStopEndsARun()
        {
            // A sine with amplitude argument 2 gives a record between about -2 and 2, and the
            // asserts allow 0.05 either way; after run 2 the instrument is still running, so it
            // can be stopped.
            var host = CreateHost("signal Dev1/0 sine 1000 2", "set Timing TimePerDiv 0.0005", "run 2");
            var waveform = Memento(host).GetHardwareChannels().First().Waveform.CurrentValue.GetData();
            Assert.InRange(waveform.Max(), 1.95, 2.05);
            Assert.InRange(waveform.Min(), -2.05, -1.95);
            Assert.True(host.Instrument.CanStopInstrument);

            Assert.True(host.Execute("stop"));
            Assert.True(host.Instrument.CanStartInstrument);

            // single acquires exactly one record (PollCount 1) and leaves the instrument stopped,
            // so it can be started again.
            Assert.True(host.Execute("single"));
            Assert.Equal(1, host.Instrument.PollCount);
            Assert.True(host.Instrument.CanStartInstrument);
        }
    }
}
