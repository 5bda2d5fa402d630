// Stand-in for the host program that loads the plug-in: composes the plug-in's MEF exports, creates the
// instrument through the exported InstrumentFactory on the simulated scope device, then does the host's part of
// each action (the same calls the real host and the plug-in's views make) and prints results as text.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Plugin;
using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.InstrumentFramework.Scope;
using NationalInstruments.InstrumentFramework.Scope.Internal;
using NationalInstruments.InstrumentFramework.Scope.Triggers.Internal;
using Scope.SimulatedDevice;

namespace Scope.Host
{
    /// <summary>Marks a method of <see cref="ScopeHost"/> as the command of the given name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandAttribute : Attribute
    {
        public CommandAttribute(string name, string usage = "")
        {
            Name = name;
            Usage = usage;
        }

        public string Name { get; }

        public string Usage { get; }
    }

    public sealed partial class ScopeHost
    {
        private const int MaximumPollsPerRun = 20;
        private readonly TextWriter _output;
        private readonly Dictionary<string, MethodInfo> _commands;

        public ScopeHost(TextWriter output, string deviceName = "Dev1")
        {
            _output = output;
            _commands = typeof(ScopeHost).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(method => method.GetCustomAttribute<CommandAttribute>() != null)
                .ToDictionary(method => method.GetCustomAttribute<CommandAttribute>().Name);
            Container = new CompositionContainer(new TypeCatalog(LoadableTypes(typeof(InstrumentFactory).Assembly)));
            DeviceManager = SimulatedScopeDevice.CreateDeviceManager("Dev1", "Dev2");
            DriverFactory = new SimulatedDriverFactory(DeviceManager);
            Instrument = CreateInstrument(deviceName);
        }

        public CompositionContainer Container { get; }

        public DeviceManager DeviceManager { get; }

        public SimulatedDriverFactory DriverFactory { get; }

        public IHostInstrument Instrument { get; private set; }

        internal InstrumentMemento Memento => (InstrumentMemento)Instrument.Memento;

        /// <summary>The plug-in's types that load here: its views need WPF, which this machine cannot run.</summary>
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(type => type != null);
            }
        }

        /// <summary>Creates an instrument on the named device through the exported factory, as the host does.</summary>
        public IHostInstrument CreateInstrument(string deviceName)
        {
            // The host picks an instrument's devices through the device manager's preferred devices.
            DeviceManager.SetPreferredDevices(new[] { deviceName });
            var factory = Container.GetExportedValues<IInstrumentFactory>().Single();
            var parameters = new InstrumentConstructorParameters(DeviceManager, DriverFactory)
            {
                DeviceListInformation = new DeviceListInformation(new[] { new DeviceIdentifier(deviceName) }),
                CompositionHost = CompositionHost,
            };
            NationalInstruments.InstrumentFramework.WorkSequencing.Host.CompositionHost = CompositionHost;
            return (IHostInstrument)factory.CreateInstrument(parameters);
        }

        /// <summary>Runs one command line; prints an error and returns false when it fails.</summary>
        public bool Execute(string line)
        {
            var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#", StringComparison.Ordinal))
            {
                return true;
            }

            _output.WriteLine("> " + line.Trim());
            if (!_commands.TryGetValue(words[0], out var command))
            {
                _output.WriteLine("unknown command; commands: " + string.Join(", ", _commands.Keys.OrderBy(name => name)));
                return false;
            }

            try
            {
                command.Invoke(this, new object[] { words.Skip(1).ToArray() });
                return true;
            }
            catch (TargetInvocationException e)
            {
                _output.WriteLine("error: " + (e.InnerException ?? e).Message);
                return false;
            }
        }

        internal IEnumerable<ITimeDomainChannel> TimeDomainChannels => Memento.GetTimeDomainChannels();

        /// <summary>Finds a channel by its name (Dev1/0, FFT1, M1).</summary>
        internal IChannel FindChannel(string name) =>
            FindChannelOrDefault(name) ?? throw new ArgumentException($"no channel {name}");

        /// <summary>A channel by its name (Channel 0), its physical source (Dev1/0) or, for an FFT or math channel, its number (F1, M1).</summary>
        private IChannel FindChannelOrDefault(string name) =>
            Memento.Channels.FirstOrDefault(channel => channel.Name.CurrentValue == name || (channel is IHardwareChannel && channel.Source.CurrentValue == name))
            ?? Memento.GetFFTChannels().FirstOrDefault(channel => channel.ChannelNumber == name) as IChannel
            ?? Memento.GetMathChannels().FirstOrDefault(channel => channel.ChannelNumber == name);

        /// <summary>
        /// Finds an attribute by its path: an optional channel name, then property names from the memento or the
        /// channel, e.g. "Dev1/0 VerticalRange", "Timing TimePerDiv", "TriggerSettings TriggerConfiguration Level".
        /// </summary>
        internal IAttribute FindAttribute(IEnumerable<string> path)
        {
            object current = Memento;
            foreach (var name in path)
            {
                var channel = current == Memento ? FindChannelOrDefault(name) : null;
                if (channel != null)
                {
                    current = channel;
                    continue;
                }

                var property = current.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public)
                    ?? throw new ArgumentException($"{current.GetType().Name} has no {name}");
                current = property.GetValue(current);
            }

            return current as IAttribute ?? throw new ArgumentException(string.Join(" ", path) + " is not an attribute");
        }

        /// <summary>Changes attributes as a settings panel does: one update action handed to the instrument.</summary>
        internal void Update(Action change) => Instrument.UpdateHardwareWithAction(new UpdateAction(change));

        private static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        private void Print(string text) => _output.WriteLine(text);

        [Command("devices")]
        private void Devices(string[] args)
        {
            foreach (var device in DeviceManager.Devices.OfType<SimulatedScopeDevice>())
            {
                Print($"{device.Name} {device.ModelName} channels {string.Join(",", device.ChannelNames)}");
            }

            foreach (var channel in Memento.GetHardwareChannels())
            {
                Print($"{channel.Name.CurrentValue}: enabled {channel.Enabled.CurrentValue}, range {channel.VerticalRange.CurrentValueAsString}, offset {channel.VerticalOffset.CurrentValueAsString}, coupling {channel.VerticalCoupling.CurrentValueAsString}, impedance {channel.InputImpedance.CurrentValueAsString}, probe {channel.ProbeAttenuation.CurrentValueAsString}");
            }
        }

        [Command("signal", "<channel> <sine|square|triangle|dc> <frequency> <amplitude> [offset]")]
        private void SetSignal(string[] args)
        {
            var deviceName = args[0].Split('/')[0];
            var device = DeviceManager.Devices.OfType<SimulatedScopeDevice>().Single(d => d.Name == deviceName);
            var kind = Enum.Parse<SignalKind>(args[1], true);
            device.SetSignal(args[0].Split('/')[1], kind, Number(args[2]), Number(args[3]), args.Length > 4 ? Number(args[4]) : 0);
            Print($"{args[0]}: {device.GetSignal(args[0].Split('/')[1])}");
        }

        [Command("set", "<attribute path> <value>")]
        private void Set(string[] args)
        {
            var attribute = FindAttribute(args.Take(args.Length - 1));
            Update(() => attribute.SetValueFromString(args[^1]));
            Print($"{string.Join(" ", args.Take(args.Length - 1))} = {attribute.CurrentValueAsString}");
        }

        [Command("get", "<attribute path>")]
        private void Get(string[] args) => Print($"{string.Join(" ", args)} = {FindAttribute(args).CurrentValueAsString}");

        /// <summary>Run: what the run/stop button does (the run mode set to Running, then the host starts and polls).</summary>
        [Command("run", "[polls]")]
        private void Run(string[] args) => Acquire(RunMode.Running, args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 3);

        /// <summary>Single: the run mode set to single; the plug-in ends the run after one record.</summary>
        [Command("single")]
        private void Single(string[] args) => Acquire(RunMode.WaitingOnSingle, MaximumPollsPerRun);

        private void Acquire(RunMode runMode, int polls)
        {
            // As InstrumentViewModel.ChangeRunMode: a stopped instrument starts in the run mode; a running one
            // changes its run mode in an update action.
            if (Instrument.CanStartInstrument)
            {
                Memento.UpdateRunMode(runMode);
                Instrument.Start();
            }
            else
            {
                Instrument.UpdateHardwareWithAction(new UpdateAction(() => Memento.UpdateRunMode(runMode)));
            }

            var made = 0;
            while (made < polls && Instrument.Poll())
            {
                made++;
            }

            Print($"{Instrument.PollCount} acquisitions, trigger {Memento.TriggerSettings.TriggerState.CurrentValueAsString}, {(Instrument.CanStopInstrument ? "running" : "stopped")}");
        }

        [Command("stop")]
        private void Stop(string[] args)
        {
            Instrument.Stop();
            Print(Instrument.CanStartInstrument ? "stopped" : "running");
        }

        [Command("show")]
        private void Show(string[] args)
        {
            foreach (var channel in TimeDomainChannels.Where(channel => channel.Enabled.CurrentValue))
            {
                var waveform = channel.Waveform.CurrentValue;
                var data = waveform.GetData();
                var summary = data.Length == 0 ? "no data" :
                    string.Format(CultureInfo.InvariantCulture, "{0} samples, interval {1:G4} s, min {2:F4}, max {3:F4}, first {4}",
                        data.Length, waveform.SampleInterval, data.Min(), data.Max(), string.Join(" ", data.Take(5).Select(value => value.ToString("F4", CultureInfo.InvariantCulture))));
                Print($"{Label(channel)}: {summary}");
                ShowMeasurements(channel.MeasurementCollection);
            }

            foreach (var channel in Memento.GetFFTChannels().Where(channel => channel.Enabled.CurrentValue))
            {
                ShowSpectrum(channel);
            }
        }

        [Command("documents")]
        private void Documents(string[] args)
        {
            foreach (var export in Container.Catalog.Parts.SelectMany(part => part.ExportDefinitions))
            {
                var metadata = string.Join(", ", export.Metadata.Where(pair => pair.Key != "ExportTypeIdentity").Select(pair => $"{pair.Key}={pair.Value}"));
                Print($"{export.ContractName}: {metadata}");
            }
        }
    }
}
