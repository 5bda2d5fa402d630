// Stand-in for the scope device's acquisition: the settings of a driver session and the records it acquires from the channels' signals.
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Scope;
using NationalInstruments.InstrumentFramework.Scope.Triggers;
using NationalInstruments.InstrumentFramework.Scope.Triggers.Internal;

namespace Scope.SimulatedDevice
{
    /// <summary>Vertical settings of one channel. Range is at the input connector; Offset and the data are at the probe tip (x ProbeAttenuation).</summary>
    internal sealed class ChannelSettings
    {
        public ChannelSettings(SimulatedScopeDevice device, string name) => (Device, Name) = (device, name);

        public SimulatedScopeDevice Device { get; }
        public string Name { get; }

        public InputImpedance Impedance = InputImpedance.Plus1MOhm;
        public double Bandwidth = 100e6, Offset, ProbeAttenuation = 1;
        public VerticalRange Range = VerticalCapabilities.For(InputImpedance.Plus1MOhm).Ranges.Cast<VerticalRange>().First(range => range.Span >= 10);
        public ChannelCoupling Coupling = ChannelCoupling.DC;
        public bool Enabled = true;

        public IVerticalRange ProbeRange => Range.AdjustedForAttenuation(ProbeAttenuation);
        public Signal Signal => Device.GetSignal(Name);

        /// <summary>The channel's input after coupling and probe scaling, before clipping and noise.</summary>
        public Func<double, double> FrontEnd(bool removeDc)
        {
            var signal = Signal;
            double attenuation = ProbeAttenuation, dc = Coupling == ChannelCoupling.AC || removeDc ? signal.Mean : 0;
            return Coupling == ChannelCoupling.Ground ? time => 0 : time => (signal.ValueAt(time) - dc) * attenuation;
        }
    }

    internal sealed record FetchedWaveform(AcquisitionMode AcquisitionMode, IWaveformData Waveform, double AbsoluteTimeOfFirstSampleInSeconds,
        double ReferencePositionToFirstSampleInSeconds, double TriggerPositionToFirstSampleInSeconds, double SampleIntervalInSeconds) : IFetchedWaveform;

    /// <summary>
    /// The settings of a driver session on one or more devices (channels numbered "0".."n-1" across them, in resource
    /// order) and its acquisition: records are computed from the signals on a simulated clock that advances with each
    /// record, aligned on the trigger.
    /// </summary>
    internal sealed class SimulatedSession
    {
        private const double DeadTime = 1e-3;
        private const int PeakDetectSubSamples = 8;
        private readonly Random _random = new Random(1);
        private double _clock;

        public SimulatedSession(IReadOnlyList<SimulatedScopeDevice> devices)
        {
            Devices = devices;
            ResourceName = string.Join(",", devices.Select(device => device.Name));
            Channels = devices.SelectMany(device => device.ChannelNames.Select(name => new ChannelSettings(device, name))).ToList();
        }

        public string ResourceName { get; }
        public IReadOnlyList<SimulatedScopeDevice> Devices { get; }
        public IReadOnlyList<ChannelSettings> Channels { get; }

        /// <summary>Set by ForceTrigger: the next record triggers at once. Abort clears it.</summary>
        public bool ForceTriggerPending;

        // Timing: rates in S/s, reference position in % of the record, delay in s.
        public double DesiredSampleRate = 10e6, SampleRate = 10e6, ReferencePosition = 50, TriggerDelay;
        public int DesiredRecordLength = 1000, RecordLength = 1000;
        public AcquisitionMode AcquisitionMode = AcquisitionMode.Sample;
        public SamplingMode SamplingMode = SamplingMode.Realtime;
        public long RisAverages = 1;
        public string ReferenceClockSource = TimingCapabilities.NoReferenceClock;

        // Trigger: levels and thresholds in volts at the probe tip, widths in s.
        public TriggerType TriggerType = TriggerType.Immediate;
        public string TriggerSource = string.Empty;
        public double TriggerLevel, Hysteresis, GlitchWidth, RuntLow, RuntHigh, WidthLow, WidthHigh, WindowLow, WindowHigh;
        public TriggerEdge TriggerEdge = TriggerEdge.Rising;
        public TriggerCoupling TriggerCoupling = TriggerCoupling.DC;
        public InputImpedance ExternalTriggerImpedance = InputImpedance.Plus1MOhm;
        public TriggerGlitchCondition GlitchCondition;
        public TriggerPolarity GlitchPolarity, RuntPolarity, WidthPolarity;
        public TriggerWidthCondition WidthCondition;
        public TriggerWindowCondition WindowCondition;
        public bool AutoTrigger;
        public readonly Dictionary<Event, string> Routes = new Dictionary<Event, string>();

        /// <summary>Channel "2" (session numbering) or "Dev1/2".</summary>
        public ChannelSettings Resolve(string channelName)
        {
            var device = channelName.GetDeviceNameFromChannelSource();
            var name = channelName.GetChannelNameFromChannelSource().Trim();
            var channel = device.Length > 0
                ? Channels.FirstOrDefault(c => string.Equals(c.Device.Name, device, StringComparison.OrdinalIgnoreCase) && c.Name == name)
                : int.TryParse(name, out var index) && index >= 0 && index < Channels.Count ? Channels[index] : null;
            return channel ?? throw new ArgumentException($"The session on {ResourceName} has no channel '{channelName}'.", nameof(channelName));
        }

        public void ConfigureTiming(double sampleRate, int recordLength, AcquisitionMode acquisitionMode, SamplingMode samplingMode)
        {
            if (!(sampleRate > 0) || recordLength < 1)
            {
                throw new ArgumentOutOfRangeException(sampleRate > 0 ? nameof(recordLength) : nameof(sampleRate));
            }

            (DesiredSampleRate, DesiredRecordLength, AcquisitionMode, SamplingMode) = (sampleRate, recordLength, acquisitionMode, samplingMode);
            SampleRate = CoerceSampleRate(sampleRate, samplingMode);
            RecordLength = (int)Math.Min(recordLength, TimingCapabilities.MaximumRecordLength);
        }

        /// <summary>Real time: the 1 GS/s timebase divided by a whole divisor (at most the desired rate); RIS: whole multiples of it.</summary>
        public static double CoerceSampleRate(double sampleRate, SamplingMode samplingMode)
        {
            var capabilities = TimingCapabilities.Instance;
            double maximum = capabilities.MaximumRealTimeSampleRate;
            if (samplingMode == SamplingMode.RandomInterleavedSampling && sampleRate > maximum)
            {
                return Math.Min(maximum * Math.Ceiling(sampleRate / maximum - 1e-9), capabilities.MaximumRisSampleRate);
            }

            double divisor = Math.Clamp(Math.Ceiling(maximum / sampleRate - 1e-9), capabilities.MinimumTimebaseDivisor, capabilities.MaximumTimebaseDivisor);
            return maximum / divisor;
        }

        /// <summary>
        /// Acquires one record of the channels. Without a trigger in normal mode nothing is acquired (false, the clock moves
        /// on by the search window); in auto mode the record is taken after the window and reported as auto-triggered.
        /// </summary>
        public bool Acquire(IReadOnlyList<ChannelSettings> channels, long numberOfSamples, long thumbnailSamples, out IFetchedWaveform[] fetched, out IFetchedWaveform[] thumbnails, out bool autoTriggered)
        {
            double interval = 1 / SampleRate;
            double duration = RecordLength * interval;
            int count = numberOfSamples > 0 ? (int)Math.Min(numberOfSamples, RecordLength) : RecordLength;
            var source = TriggerSourceFunction(out double period);
            double window = 2 * duration + (period > 0 ? 2.5 * period : 1e-3);
            double? trigger = ForceTriggerPending ? _clock : FindTrigger(source, period, window);
            ForceTriggerPending = false;
            autoTriggered = false;
            if (trigger == null)
            {
                if (!AutoTrigger)
                {
                    _clock += window;
                    fetched = thumbnails = Array.Empty<IFetchedWaveform>();
                    return false;
                }

                trigger = _clock + window;
                autoTriggered = true;
            }

            double referenceToFirst = -ReferencePosition / 100 * duration;
            double triggerToFirst = TriggerDelay + referenceToFirst;
            double first = trigger.Value + triggerToFirst;
            fetched = channels.Select(channel => Record(channel, first, interval, count, referenceToFirst, triggerToFirst)).ToArray();
            int points = (int)(AcquisitionMode == AcquisitionMode.PeakDetect ? thumbnailSamples / PeakDetectDataCollection.PointsPerPeakDetectSample : thumbnailSamples);
            thumbnails = points <= 0 || points >= count
                ? fetched
                : channels.Select(channel => Record(channel, first, count * interval / points, points, referenceToFirst, triggerToFirst)).ToArray();
            _clock = Math.Max(_clock, first + duration) + DeadTime;
            return true;
        }

        /// <summary>Sample mode: one value per interval (Averaging: the mean of several noisy records); peak detect: min/max pairs per interval.</summary>
        private IFetchedWaveform Record(ChannelSettings channel, double first, double interval, int count, double referenceToFirst, double triggerToFirst)
        {
            var frontEnd = channel.FrontEnd(false);
            var range = channel.ProbeRange;
            double low = channel.Offset + range.MinimumValue, high = channel.Offset + range.MaximumValue, noise = channel.Device.NoiseAmplitude * channel.ProbeAttenuation;
            int records = AcquisitionMode == AcquisitionMode.Averaging ? Math.Max(1, channel.Device.AveragedRecords) : 1;
            double Sample(double time) => Math.Clamp(frontEnd(time) + Noise(noise, records), low, high);
            IWaveformData data;
            if (AcquisitionMode == AcquisitionMode.PeakDetect)
            {
                var pairs = new PeakDetectDataCollection(count);
                for (int i = 0; i < count; i++)
                {
                    var values = Enumerable.Range(0, PeakDetectSubSamples + 1).Select(k => Sample(first + (i + (double)k / PeakDetectSubSamples) * interval)).ToList();
                    pairs.Add(new PeakDetectData(values.Min(), values.Max()));
                }

                data = pairs;
            }
            else
            {
                data = new SampleDataCollection(Enumerable.Range(0, count).Select(i => Sample(first + i * interval)).ToArray());
            }

            return new FetchedWaveform(AcquisitionMode, data, first, referenceToFirst, triggerToFirst, interval);
        }

        /// <summary>Uniform noise, averaged over the given number of records.</summary>
        private double Noise(double amplitude, int records) => amplitude == 0 ? 0 : Enumerable.Range(0, records).Sum(_ => (2 * _random.NextDouble() - 1) * amplitude) / records;

        /// <summary>The analog trigger source (a channel or a device's external input) as the trigger circuit sees it; null when it is none.</summary>
        private Func<double, double> TriggerSourceFunction(out double period)
        {
            period = 0;
            string deviceName = TriggerSource.GetDeviceNameFromChannelSource(), input = TriggerSource.GetChannelNameFromChannelSource();
            var device = deviceName.Length == 0 ? Devices[0] : Devices.FirstOrDefault(d => string.Equals(d.Name, deviceName, StringComparison.OrdinalIgnoreCase));
            if (!TriggerType.IsAnalog() || device == null)
            {
                return null;
            }

            bool removeDc = TriggerCoupling == TriggerCoupling.AC;
            if (string.Equals(input, SimulatedScopeDevice.ExternalTriggerInput, StringComparison.OrdinalIgnoreCase))
            {
                var external = device.GetSignal(SimulatedScopeDevice.ExternalTriggerInput);
                period = external.IsPeriodic ? 1 / external.Frequency : 0;
                return time => external.ValueAt(time) - (removeDc ? external.Mean : 0);
            }

            var channel = Channels.FirstOrDefault(c => c.Device == device && c.Name == input);
            period = channel != null && channel.Signal.IsPeriodic ? 1 / channel.Signal.Frequency : 0;
            return channel?.FrontEnd(removeDc);
        }

        /// <summary>
        /// Time of the first trigger event from the clock on, within the window. Immediate, digital (no digital signals are
        /// simulated) and analog types without a source fire at once; software waits for ForceTrigger.
        /// </summary>
        private double? FindTrigger(Func<double, double> source, double period, double window)
        {
            if (TriggerType == TriggerType.Software)
            {
                return null;
            }

            if (source == null)
            {
                return _clock;
            }

            double step = Math.Min(1 / SampleRate, period > 0 ? period / 1000 : double.MaxValue);
            int steps = (int)Math.Ceiling(window / Math.Max(step, window / 1_000_000));
            step = window / steps;
            var detector = CreateDetector();
            double previousTime = _clock, previous = source(_clock);
            for (int i = 1; i <= steps; i++)
            {
                double time = _clock + i * step, value = source(time);
                var hit = detector(previousTime, previous, time, value);
                if (hit != null)
                {
                    return hit;
                }

                previousTime = time;
                previous = value;
            }

            return null;
        }

        private static double Cross(double t0, double v0, double t1, double v1, double level) => v1 == v0 ? t1 : t0 + (level - v0) / (v1 - v0) * (t1 - t0);

        private static bool PolarityMatches(TriggerPolarity polarity, bool positivePulse) => polarity == TriggerPolarity.Either || (polarity == TriggerPolarity.Positive) == positivePulse;

        /// <summary>A detector looks at consecutive points (t0, v0), (t1, v1) and returns the time the trigger fires, if it does.</summary>
        private Func<double, double, double, double, double?> CreateDetector()
        {
            double level = TriggerLevel;
            switch (TriggerType)
            {
                case TriggerType.Glitch:
                case TriggerType.Width:
                {
                    // Pulses between level crossings; fires at the end of a pulse of the polarity whose width qualifies.
                    double? pulseStart = null;
                    return (t0, v0, t1, v1) =>
                    {
                        if ((v0 >= level) == (v1 >= level))
                        {
                            return null;
                        }

                        double crossing = Cross(t0, v0, t1, v1, level);
                        double? fired = null;
                        if (pulseStart != null)
                        {
                            double width = crossing - pulseStart.Value;
                            bool positive = v0 >= level;
                            bool qualifies = TriggerType == TriggerType.Glitch
                                ? PolarityMatches(GlitchPolarity, positive) && (GlitchCondition == TriggerGlitchCondition.LessThan ? width < GlitchWidth : width > GlitchWidth)
                                : PolarityMatches(WidthPolarity, positive) && ((width >= WidthLow && width <= WidthHigh) == (WidthCondition == TriggerWidthCondition.Within));
                            fired = qualifies ? crossing : null;
                        }

                        pulseStart = crossing;
                        return fired;
                    };
                }

                case TriggerType.Runt:
                {
                    // Positive runt: rises through the low threshold and falls back without reaching the high one; negative mirrored.
                    double low = Math.Min(RuntLow, RuntHigh), high = Math.Max(RuntLow, RuntHigh);
                    bool positiveStarted = false, reachedHigh = false, negativeStarted = false, reachedLow = false;
                    return (t0, v0, t1, v1) =>
                    {
                        double? fired = null;
                        if (RuntPolarity != TriggerPolarity.Negative)
                        {
                            if (v0 < low && v1 >= low) { positiveStarted = true; reachedHigh = false; }
                            if (positiveStarted && v1 >= high) { reachedHigh = true; }
                            if (positiveStarted && v0 >= low && v1 < low) { fired = reachedHigh ? null : Cross(t0, v0, t1, v1, low); positiveStarted = false; }
                        }

                        if (RuntPolarity != TriggerPolarity.Positive)
                        {
                            if (v0 > high && v1 <= high) { negativeStarted = true; reachedLow = false; }
                            if (negativeStarted && v1 <= low) { reachedLow = true; }
                            if (negativeStarted && v0 <= high && v1 > high) { fired ??= reachedLow ? null : Cross(t0, v0, t1, v1, high); negativeStarted = false; }
                        }

                        return fired;
                    };
                }

                case TriggerType.Window:
                {
                    double low = Math.Min(WindowLow, WindowHigh), high = Math.Max(WindowLow, WindowHigh);
                    return (t0, v0, t1, v1) =>
                    {
                        bool inside0 = v0 >= low && v0 <= high, inside1 = v1 >= low && v1 <= high;
                        if (inside0 == inside1 || inside1 != (WindowCondition == TriggerWindowCondition.Entering))
                        {
                            return null;
                        }

                        double outside = inside1 ? v0 : v1;
                        return Cross(t0, v0, t1, v1, outside > high ? high : low);
                    };
                }

                default:
                {
                    // Edge, and hysteresis: the signal must first go beyond the level by the hysteresis to arm the trigger.
                    double hysteresis = TriggerType == TriggerType.Hysteresis ? Math.Abs(Hysteresis) : 0;
                    bool rising = TriggerEdge == TriggerEdge.Rising, armed = false;
                    return (t0, v0, t1, v1) =>
                    {
                        armed |= rising ? v0 < level - hysteresis : v0 > level + hysteresis;
                        bool crossed = rising ? v0 < level && v1 >= level : v0 > level && v1 <= level;
                        return armed && crossed ? Cross(t0, v0, t1, v1, level) : null;
                    };
                }
            }
        }

        /// <summary>
        /// Auto setup: enables the channels that carry a signal, fits range and offset to each, triggers on the rising edge
        /// of the first periodic one at its middle level and shows about four periods.
        /// </summary>
        public void AutoSetup()
        {
            var active = Channels.Where(c => c.Signal.Minimum != 0 || c.Signal.Maximum != 0).ToList();
            if (active.Count == 0)
            {
                active.Add(Channels[0]);
            }

            foreach (var channel in Channels)
            {
                channel.Enabled = active.Contains(channel);
                if (!channel.Enabled)
                {
                    continue;
                }

                var signal = channel.Signal;
                double middle = (signal.Minimum + signal.Maximum) / 2;
                var ranges = VerticalCapabilities.For(channel.Impedance).Ranges.Cast<VerticalRange>().ToList();
                var range = ranges.FirstOrDefault(r => Math.Max(signal.Maximum - Clamp(middle, r), Clamp(middle, r) - signal.Minimum) * 1.1 <= r.MaximumValue) ?? ranges.Last();
                channel.Coupling = ChannelCoupling.DC;
                channel.Range = range;
                channel.Offset = Clamp(middle, range) * channel.ProbeAttenuation;
            }

            var triggerChannel = active.FirstOrDefault(c => c.Signal.IsPeriodic) ?? active[0];
            var triggerSignal = triggerChannel.Signal;
            TriggerSource = triggerChannel.Device.Name + "/" + triggerChannel.Name;
            TriggerLevel = (triggerSignal.Minimum + triggerSignal.Maximum) / 2 * triggerChannel.ProbeAttenuation;
            (TriggerType, TriggerEdge, TriggerCoupling, Hysteresis, TriggerDelay, ReferencePosition) = (TriggerType.AnalogEdge, TriggerEdge.Rising, TriggerCoupling.DC, 0, 0, 50);
            double duration = triggerSignal.IsPeriodic ? 4 / triggerSignal.Frequency : 1e-3;
            double sampleRate = CoerceSampleRate(Math.Min(TimingCapabilities.Instance.MaximumRealTimeSampleRate, 1000 / duration), SamplingMode.Realtime);
            ConfigureTiming(sampleRate, (int)Math.Clamp(Math.Ceiling(duration * sampleRate), 1, TimingCapabilities.MaximumRecordLength), AcquisitionMode.Sample, SamplingMode.Realtime);
        }

        private static double Clamp(double offset, VerticalRange range) => Math.Clamp(offset, -range.MaximumVerticalOffset, range.MaximumVerticalOffset);
    }
}
