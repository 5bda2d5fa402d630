// Stand-in for the host program that loads the plug-in: its part in monitoring another program's session, probe
// compensation, hardware event routing, the pin map and site filter, a feature-set export and the usage log (the same
// calls the real host and the plug-in's views make), printing results as text.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Globalization;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Controls.Graphs;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.InterfaceUtilities;
using NationalInstruments.InstrumentFramework.Scope;
using NationalInstruments.InstrumentFramework.Scope.Internal;
using Scope.SimulatedDevice;

namespace Scope.Host
{
    public sealed partial class ScopeHost
    {
        /// <summary>The instrument type of a scope in the pin map (the plug-in's channels match only connections of this type).</summary>
        public const string PinMapScopeInstrumentType = "NIScopeInstrument";

        private ICompositionHost _compositionHost;
        private ComposablePart _featureSetExport;

        /// <summary>The session another program holds on the devices (command session), or null.</summary>
        public SimulatedDriverOperations ExternalSession { get; private set; }

        /// <summary>The host's composition container as the plug-in reaches it (instrument parameters, shared exports).</summary>
        internal ICompositionHost CompositionHost => _compositionHost ??= new ContainerCompositionHost(Container);

        /// <summary>The driver operations of the instrument (its own session, or the one it shares).</summary>
        internal NationalInstruments.InstrumentFramework.Scope.IDriverOperations DriverOperations => ((Instrument)Instrument).InstrumentOperations.DriverOperations;

        /// <summary>
        /// Another program's session on the devices: open it ("open Dev1"), configure its timing and every channel's range
        /// ("configure 1e6 500 2"), close it. While monitoring, the host follows it with the debug status.
        /// </summary>
        [Command("session", "[open <devices>|configure <sample rate> <record length> <range>|close]")]
        private void Session(string[] args)
        {
            switch (args.FirstOrDefault())
            {
                case null:
                    break;
                case "open":
                    ExternalSession = DriverFactory.OpenExternalSession(args[1]);
                    break;
                case "configure":
                    var session = ExternalSession ?? throw new InvalidOperationException("no session is open");
                    session.ConfigureTiming(Number(args[1]), (int)Number(args[2]), AcquisitionMode.Sample, SamplingMode.Realtime);
                    var range = Number(args[3]);
                    var channels = session.ResourceName.Split(',').Sum(name => ((SimulatedScopeDevice)DeviceManager.GetDeviceInformation(name)).ChannelNames.Count);
                    foreach (var channel in Enumerable.Range(0, channels))
                    {
                        session.ConfigureVertical(channel.ToString(CultureInfo.InvariantCulture), InputImpedance.Plus1MOhm, 100e6, new VerticalRange(-range / 2, range / 2, 0), 0, ChannelCoupling.DC, 1, true);
                    }

                    break;
                case "close":
                    ExternalSession?.CloseSession();
                    ExternalSession = null;
                    break;
                default:
                    throw new ArgumentException("session open, configure or close");
            }

            if (ExternalSession == null)
            {
                Print("session closed");
            }
            else
            {
                ExternalSession.QueryTiming(out _, out var sampleRate, out _, out var recordLength, out _, out _);
                Print(FormattableString.Invariant($"session on {ExternalSession.ResourceName}: sample rate {sampleRate}, record length {recordLength}"));
            }

            if (Memento.MonitorMode.CurrentValue != MonitorMode.Off)
            {
                ChangeMonitorMode(Memento.MonitorMode.CurrentValue, Memento.DebugStatus.CurrentValue == DebugStatus.Control);
            }
        }

        /// <summary>
        /// Monitor mode: on follows the session another program holds on the devices (settings read from it), control is
        /// that program handing control to the instrument, off hands the devices back to the instrument's own session.
        /// </summary>
        [Command("monitor", "<on|control|off>")]
        private void Monitor(string[] args)
        {
            if (args.Length != 1 || !new[] { "on", "control", "off" }.Contains(args[0]))
            {
                throw new ArgumentException("monitor on, control or off");
            }

            ChangeMonitorMode(args[0] == "off" ? MonitorMode.Off : MonitorMode.Active, args[0] == "control");
        }

        /// <summary>The host's monitor mode and the debug status of the devices' session; while monitoring, the settings read from that session.</summary>
        private void ChangeMonitorMode(MonitorMode monitorMode, bool control)
        {
            var sessionOpen = Memento.ActiveDevices.All(device => DeviceManager.GetDeviceInformation(device) is SimulatedScopeDevice scope && scope.ExternalSessionResourceName != null);
            Update(() =>
            {
                Memento.MonitorMode.CurrentValue = monitorMode;
                Memento.DebugStatus.CurrentValue = !sessionOpen ? DebugStatus.Offline : control ? DebugStatus.Control : DebugStatus.Online;
            });
            if (Memento.IsMonitorMode)
            {
                Instrument.QueryConfiguration();
            }

            Print($"monitor {Memento.MonitorMode.CurrentValueAsString}, debug status {Memento.DebugStatus.CurrentValueAsString}, {(Memento.IsMonitorMode ? "monitoring" : Memento.IsWaitingForSessions ? "waiting for a session" : Memento.MonitorMode.CurrentValue.IsControlMode(Memento.DebugStatus.CurrentValue) ? "in control of the session" : "standalone")}");
            Print($"Timing SampleRate = {Memento.Timing.SampleRate.CurrentValueAsString}, RecordLength = {Memento.Timing.RecordLength.CurrentValueAsString}, TimePerDiv = {Memento.Timing.TimePerDiv.CurrentValueAsString}");
            foreach (var channel in Memento.GetHardwareChannels())
            {
                Print($"{channel.Source.CurrentValue} VerticalRange = {channel.VerticalRange.CurrentValueAsString}");
            }
        }

        /// <summary>What the header's probe compensation check box does (CustomHeaderViewModel.EnableProbeCompensation).</summary>
        [Command("probe-compensation", "<on|off>")]
        private void ProbeCompensation(string[] args)
        {
            var checkBox = Memento.EnableProbeCompensation.CreateBooleanViewModelAttribute(Instrument);
            checkBox.CurrentValue = args[0] == "on";
            var devices = Memento.ActiveDevices.Select(name => (SimulatedScopeDevice)DeviceManager.GetDeviceInformation(name));
            Print($"EnableProbeCompensation = {Memento.EnableProbeCompensation.CurrentValueAsString}; " + string.Join(", ", devices.Select(device => $"{device.Name} compensation signal {(device.ProbeCompensationSignalOn ? "on" : "off")}")));
        }

        /// <summary>Routes a hardware event to a terminal (events configuration attribute), or lists the routes and the device's.</summary>
        [Command("events", "[<event> <terminal>]")]
        private void Events(string[] args)
        {
            var events = Memento.EventsConfiguration;
            if (args.Length > 0)
            {
                var attribute = events.GetDestinationTerminalAttribute(Enum.Parse<Event>(args[0], true)) ?? throw new ArgumentException($"the device has no event {args[0]}");
                Update(() => attribute.SetValueFromString(string.Join(" ", args.Skip(1))));
            }

            foreach (var synchronizationEvent in events.Events)
            {
                Print($"{synchronizationEvent} = {events.GetDestinationTerminalAttribute(synchronizationEvent).CurrentValue}, device {DriverOperations.QueryEventDestinationTerminal(synchronizationEvent)}");
            }
        }

        /// <summary>Loads a pin map into the instrument's pin map service: connections pin:site:channel source (Vout:0:Dev1/0).</summary>
        [Command("pinmap", "<pin:site:channel>...")]
        private void PinMap(string[] args)
        {
            var service = (PinMapService)Instrument.QueryService<IPinMapService>().First();
            service.LoadPinMap(args.Select(text => text.Split(':')).Select(parts => new Connection(
                parts[0], int.Parse(parts[1], CultureInfo.InvariantCulture), new PinMapInstrument(parts[2].GetDeviceNameFromChannelSource(), PinMapScopeInstrumentType), parts[2].GetChannelNameFromChannelSource())));
            Print($"pin map: {string.Join(", ", service.Connections)}");
        }

        /// <summary>The host's site filter: the instrument follows the chosen site (-1: all sites); trigger sources and channel lists follow.</summary>
        [Command("site", "<n>")]
        private void Site(string[] args)
        {
            Instrument.OnSiteFilterSettingsChanged(this, int.Parse(args[0], CultureInfo.InvariantCulture));
            var analogSource = Memento.TriggerSettings.TriggerConfiguration.AnalogSource;
            Print($"trigger sources: {string.Join(", ", analogSource.SupportedEnumValueInformationPairs.Select(pair => $"{pair.Key} ({pair.Value.ValueAsString})"))}; source {analogSource.CurrentValue}");
            Print($"channels in the site: {string.Join(", ", Memento.GetHardwareChannels().Where(channel => channel.MatchesUserFilter).Select(channel => channel.PinSiteConfiguration.PinSiteName))}");
        }

        /// <summary>
        /// Exports a feature set from the host (as a driver's plug-in would) that filters acquisition modes and a gating
        /// mode, then creates the instrument again; without arguments lists the acquisition modes and gating offered.
        /// </summary>
        [Command("override", "[<acquisition mode>...] [gating <gating>]")]
        private void Override(string[] args)
        {
            if (args.Length > 0)
            {
                var gating = Array.IndexOf(args, "gating");
                var batch = new CompositionBatch();
                if (_featureSetExport != null)
                {
                    batch.RemovePart(_featureSetExport);
                }

                _featureSetExport = batch.AddExportedValue<IScopeOverrideFeatureSet>(new HostFeatureSet(
                    args.Take(gating < 0 ? args.Length : gating).Select(Enum.Parse<AcquisitionMode>).ToList(),
                    gating < 0 ? null : Enum.Parse<Gating>(args[gating + 1])));
                Container.Compose(batch);
                var deviceName = Memento.ActiveDevices.First();
                Instrument.Close();
                Instrument = CreateInstrument(deviceName);
            }

            Print($"acquisition modes: {string.Join(", ", Memento.AcquisitionSettings.AcquisitionMode.SupportedEnumValueInformationPairs.Keys)}");
            Print($"gating: {string.Join(", ", Memento.MeasurementSettings.Gating.SupportedEnumValueInformationPairs.Keys)}");
        }

        /// <summary>The host's usage log (what the plug-in recorded through the host's event source).</summary>
        [Command("log")]
        private void UsageLog(string[] args)
        {
            foreach (var entry in CoreEventSource.Log.Entries)
            {
                Print(entry.ToString());
            }
        }

        /// <summary>The host's container seen through the composition host interface the plug-in uses.</summary>
        private sealed class ContainerCompositionHost : ICompositionHost
        {
            private readonly CompositionContainer _container;

            public ContainerCompositionHost(CompositionContainer container) => _container = container;

            public IEnumerable<T> GetExportedValues<T>() => _container.GetExportedValues<T>();
        }

        /// <summary>A feature set the host exports for the plug-in.</summary>
        private sealed class HostFeatureSet : IScopeOverrideFeatureSet
        {
            public HostFeatureSet(IEnumerable<AcquisitionMode> acquisitionModes, Gating? gating) => (AcquisitionModesToFilter, GatingModeToFilter) = (acquisitionModes, gating);

            public Gating? GatingModeToFilter { get; }

            public IEnumerable<AcquisitionMode> AcquisitionModesToFilter { get; }
        }
    }
}
