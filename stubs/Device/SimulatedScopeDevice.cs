// Stand-in for the scope device: a simulated scope (channels carrying signals the user sets) and the capabilities it reports.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Scope;
using NationalInstruments.InstrumentFramework.Scope.Triggers;
using NationalInstruments.InstrumentFramework.Scope.Triggers.Internal;

namespace Scope.SimulatedDevice
{
    public enum SignalKind
    {
        Sine,
        Square,
        Triangle,
        Dc,
    }

    /// <summary>A periodic signal at a channel's input connector. For Dc the level is Amplitude + Offset.</summary>
    public sealed class Signal
    {
        /// <summary>
        /// Any input whose signal was never set reads as this flat 0 V DC level, whereas a physical
        /// scope digitizes whatever is at its connector.
        /// </summary>
        public static readonly Signal None = new Signal(SignalKind.Dc, 0, 0, 0);

        public Signal(SignalKind kind, double frequency, double amplitude, double offset)
        {
            if (kind != SignalKind.Dc && !(frequency > 0))
            {
                throw new ArgumentOutOfRangeException(nameof(frequency), "A periodic signal needs a frequency above 0 Hz.");
            }

            Kind = kind;
            Frequency = kind == SignalKind.Dc ? 0 : frequency;
            Amplitude = amplitude;
            Offset = offset;
        }

        public SignalKind Kind { get; }
        public double Frequency { get; }

        /// <summary>Peak amplitude (half the peak-to-peak swing).</summary>
        public double Amplitude { get; }
        public double Offset { get; }
        public bool IsPeriodic => Kind != SignalKind.Dc;

        /// <summary>The DC part, which AC coupling removes.</summary>
        public double Mean => Kind == SignalKind.Dc ? Amplitude + Offset : Offset;

        public double Minimum => IsPeriodic ? Offset - Math.Abs(Amplitude) : Mean;
        public double Maximum => IsPeriodic ? Offset + Math.Abs(Amplitude) : Mean;

        /// <summary>
        /// Each value comes from a formula of time alone, so two reads at the same time give the
        /// same number, unlike a real scope, where a value is a sample of the input. Noise is added
        /// only later, when a session acquires a record.
        /// </summary>
        public double ValueAt(double time)
        {
            double phase = Frequency * time;
            phase -= Math.Floor(phase);
            switch (Kind)
            {
                case SignalKind.Sine: return Offset + Amplitude * Math.Sin(2 * Math.PI * phase);
                case SignalKind.Square: return Offset + (phase < 0.5 ? Amplitude : -Amplitude);
                case SignalKind.Triangle: return Offset + Amplitude * (1 - 4 * Math.Abs(phase - 0.5));
                default: return Mean;
            }
        }

        public override string ToString() => Kind == SignalKind.Dc ? $"dc {Mean} V" : $"{Kind} {Frequency} Hz, {Amplitude} Vpk, offset {Offset} V";
    }

    /// <summary>
    /// One simulated scope: analog channels "0".."n-1" and an external trigger input ("External"), each carrying a signal;
    /// a probe compensation output; the device's capabilities. Sessions are opened through the driver (SimulatedDriverOperations).
    /// </summary>
    public class SimulatedScopeDevice : DeviceInformation
    {
        public const string DefaultModelName = "Simulated Scope 4CH";
        public const ulong DefaultProductIdentifier = 0x7A01;
        public const string ExternalTriggerInput = "External";

        private readonly Dictionary<string, Signal> _signals = new Dictionary<string, Signal>(StringComparer.OrdinalIgnoreCase);

        public SimulatedScopeDevice(string name, int channelCount = 4, string modelName = DefaultModelName, ulong productIdentifier = DefaultProductIdentifier)
            : base(name, modelName, productIdentifier, null)
        {
            if (channelCount < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(channelCount));
            }

            ChannelNames = Enumerable.Range(0, channelCount).Select(i => i.ToString()).ToList();
            IsSimulated = true;
            DeviceCapabilities = new SimulatedDeviceCapabilities(this);
        }

        public IReadOnlyList<string> ChannelNames { get; }

        /// <summary>Peak of the uniform noise added to every sample (averaging reduces it). 0 gives exact signals.</summary>
        public double NoiseAmplitude { get; set; } = 0.001;

        /// <summary>Number of records the device averages into one in the Averaging acquisition mode.</summary>
        public int AveragedRecords { get; set; } = 8;

        /// <summary>True while the probe compensation signal is output (started by the driver).</summary>
        public bool ProbeCompensationSignalOn { get; internal set; }

        /// <summary>Resource name of the session another program holds on this device, or null.</summary>
        public string ExternalSessionResourceName => ExternalSession?.ResourceName;

        internal SimulatedSession ExternalSession { get; set; }

        /// <summary>Creates the host's device list with simulated scopes, by default "Dev1" and "Dev2".</summary>
        public static DeviceManager CreateDeviceManager(params string[] deviceNames)
        {
            var names = deviceNames == null || deviceNames.Length == 0 ? new[] { "Dev1", "Dev2" } : deviceNames;
            return new DeviceManager(names.Select(name => (IDeviceInformation)new SimulatedScopeDevice(name)));
        }

        /// <summary>Sets the signal on a channel ("0", "Dev1/0") or on the external trigger input ("External").</summary>
        public void SetSignal(string channel, SignalKind kind, double frequency, double amplitude, double offset = 0)
        {
            var signal = new Signal(kind, frequency, amplitude, offset);
            lock (_signals)
            {
                _signals[CheckedInput(channel)] = signal;
            }
        }

        public Signal GetSignal(string channel)
        {
            lock (_signals)
            {
                return _signals.TryGetValue(CheckedInput(channel), out var signal) ? signal : Signal.None;
            }
        }

        private string CheckedInput(string channel)
        {
            var input = channel?.GetChannelNameFromChannelSource() ?? string.Empty;
            var device = channel?.GetDeviceNameFromChannelSource() ?? string.Empty;
            if ((device.Length > 0 && !string.Equals(device, Name, StringComparison.OrdinalIgnoreCase)) || !ChannelNames.Contains(input) && !string.Equals(input, ExternalTriggerInput, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException($"{Name} has no input named '{channel}'.", nameof(channel));
            }

            return input;
        }
    }

    /// <summary>A vertical range in volts; equal when bounds and offset limit are equal.</summary>
    public sealed class VerticalRange : IVerticalRange
    {
        public VerticalRange(double minimumValue, double maximumValue, double maximumVerticalOffset)
        {
            MinimumValue = minimumValue;
            MaximumValue = maximumValue;
            MaximumVerticalOffset = maximumVerticalOffset;
        }

        public double MinimumValue { get; }
        public double MaximumValue { get; }
        public double MaximumVerticalOffset { get; }
        public double Span => MaximumValue - MinimumValue;

        public IVerticalRange AdjustedForAttenuation(double probeAttenuation) =>
            new VerticalRange(MinimumValue * probeAttenuation, MaximumValue * probeAttenuation, MaximumVerticalOffset * probeAttenuation);

        public bool Equals(IVerticalRange other) =>
            other != null && other.MinimumValue == MinimumValue && other.MaximumValue == MaximumValue && other.MaximumVerticalOffset == MaximumVerticalOffset;

        public override bool Equals(object obj) => Equals(obj as IVerticalRange);
        public override int GetHashCode() => HashCode.Combine(MinimumValue, MaximumValue, MaximumVerticalOffset);
        public override string ToString() => $"{MinimumValue} V .. {MaximumValue} V";
    }

    internal sealed class VerticalCapabilities : IVerticalCapabilities
    {
        // Peak-to-peak spans at the connector; 50 ohm inputs stop at 10 V.
        private static readonly double[] Spans = { 0.04, 0.1, 0.2, 0.4, 1, 2, 4, 10, 20, 40 };

        public VerticalCapabilities(InputImpedance impedance)
        {
            Ranges = Spans.Where(span => impedance != InputImpedance.Plus50Ohms || span <= 10)
                .Select(span => (IVerticalRange)new VerticalRange(-span / 2, span / 2, span <= 0.4 ? 1 : span <= 4 ? 10 : 20))
                .ToList();
        }

        public InputImpedance DefaultInputImpedance => InputImpedance.Plus1MOhm;
        public IList<InputImpedance> InputImpedances { get; } = new List<InputImpedance> { InputImpedance.Plus50Ohms, InputImpedance.Plus1MOhm };
        public double MaximumPossibleBandwidth => 100e6;
        public double DefaultBandwidth => 100e6;
        public IList<double> Bandwidths { get; } = new List<double> { 20e6, 100e6 };
        public IList<IVerticalRange> Ranges { get; }
        public IList<ChannelCoupling> VerticalCouplings { get; } = new List<ChannelCoupling> { ChannelCoupling.AC, ChannelCoupling.DC, ChannelCoupling.Ground };
        public double MinimumVoltsPerDiv => 0.005;

        public static VerticalCapabilities For(InputImpedance impedance) => impedance == InputImpedance.Plus50Ohms ? FiftyOhm : OneMegaOhm;

        private static readonly VerticalCapabilities FiftyOhm = new VerticalCapabilities(InputImpedance.Plus50Ohms);
        private static readonly VerticalCapabilities OneMegaOhm = new VerticalCapabilities(InputImpedance.Plus1MOhm);
    }

    internal sealed class TimingCapabilities : ITimingCapabilities
    {
        public static readonly TimingCapabilities Instance = new TimingCapabilities();
        public uint MinimumTimebaseDivisor => 1;
        public uint MaximumTimebaseDivisor => 1u << 22;
        public ulong MaximumRealTimeSampleRate => 1_000_000_000;
        public ulong MaximumRisSampleRate => 20_000_000_000;
        public ulong SingleChannelTISSampleRate => 0;
        public IReadOnlyDictionary<string[], ulong> TISSampleRatesForChannelsEnabled { get; } = new Dictionary<string[], ulong>();
        public bool SupportsRisSamplingMode => true;
        public bool SupportsTisSampleRate => false;
        public IList<string> ReferenceClockInputSources { get; } = new List<string> { NoReferenceClock, "PXI_Clk", "ClkIn" };
        public const string NoReferenceClock = "No Source";
        public const long MaximumRecordLength = 16_000_000;
    }

    internal sealed class TriggerCapabilities : ITriggerCapabilities
    {
        public TriggerCapabilities(string deviceName)
        {
            DigitalTriggerSources = DigitalTerminals.Select(terminal => "/" + deviceName + "/" + terminal).ToList();
            DigitalTriggerSourcesSupportingRIS = DigitalTriggerSources.Where(source => source.Contains("PFI")).ToList();
        }

        public static readonly string[] DigitalTerminals = { "PFI0", "PFI1", "PXI_Trig0", "PXI_Trig1", "PXI_Trig2", "PXI_Trig3" };
        public static readonly IList<TriggerType> SupportedTriggerTypes = new List<TriggerType>
        {
            TriggerType.Immediate, TriggerType.AnalogEdge, TriggerType.Digital, TriggerType.Software, TriggerType.Glitch,
            TriggerType.Hysteresis, TriggerType.Runt, TriggerType.Width, TriggerType.Window,
        };

        public IList<TriggerType> TriggerTypes => SupportedTriggerTypes;
        public IList<TriggerCoupling> TriggerCouplingsForInputChannel { get; } = new List<TriggerCoupling> { TriggerCoupling.AC, TriggerCoupling.DC, TriggerCoupling.HFReject, TriggerCoupling.LFReject };
        public IList<string> DigitalTriggerSources { get; }
        public IList<string> DigitalTriggerSourcesSupportingRIS { get; }
        public bool HasExternalTrigger => true;
        public ExternalTriggerCapabilities ExternalTriggerCapabilities { get; } = new ExternalTriggerCapabilities(
            new List<TriggerCoupling> { TriggerCoupling.AC, TriggerCoupling.DC },
            new Dictionary<InputImpedance, IVerticalRange>
            {
                { InputImpedance.Plus50Ohms, new VerticalRange(-5, 5, 0) },
                { InputImpedance.Plus1MOhm, new VerticalRange(-5, 5, 0) },
            });

        public bool TriggerDelayAddsPostTriggerSamples => false;
        public bool UsesRTSI => false;
    }

    /// <summary>What a simulated scope reports to the plug-in's capabilities code.</summary>
    internal sealed class SimulatedDeviceCapabilities : NationalInstruments.InstrumentFramework.Scope.IDeviceCapabilities
    {
        public static readonly string[] EventTerminals = { "None", "PFI 0", "PFI 1", "PXI_Trig0", "PXI_Trig1", "PXI_Trig2", "PXI_Trig3" };

        private readonly SimulatedScopeDevice _device;
        private bool _debugSessionEnabled, _debugSessionServerOutOfProcess;

        public SimulatedDeviceCapabilities(SimulatedScopeDevice device) => _device = device;

        public string ProductName => _device.ModelName;
        public IEnumerable<string> Sources => _device.ChannelNames.Select(channel => _device.Name + "/" + channel).ToList();
        public IVerticalCapabilities DefaultVerticalCapabilities => VerticalCapabilities.For(InputImpedance.Plus1MOhm);
        public ITimingCapabilities TimingCapabilities => SimulatedDevice.TimingCapabilities.Instance;
        public ITriggerCapabilities TriggerCapabilities => new TriggerCapabilities(_device.Name);
        public IEnumerable<Event> Events { get; } = (Event[])Enum.GetValues(typeof(Event));
        public IEnumerable<string> EventDestinationTerminals => EventTerminals;
        public bool IsDebugSessionSupported() => true;
        public bool IsDebugSessionEnabled() => _debugSessionEnabled;
        public bool IsDebugSessionServerOutOfProcess() => _debugSessionServerOutOfProcess;

        public Task SetDebugSessionEnabledAsync(bool newValue)
        {
            _debugSessionEnabled = newValue;
            return Task.CompletedTask;
        }

        public Task SetDebugSessionServerOutOfProcessAsync(bool newValue)
        {
            _debugSessionServerOutOfProcess = newValue;
            return Task.CompletedTask;
        }
    }
}
