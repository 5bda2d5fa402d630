// Stand-in for the scope driver: the plug-in's driver operations on the simulated scopes (configure, read back, acquire, sessions, event routes).
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments;
using NationalInstruments.Controls;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Debug;
using NationalInstruments.InstrumentFramework.Scope;
using NationalInstruments.InstrumentFramework.Scope.Triggers;
using NationalInstruments.InstrumentFramework.Scope.Triggers.Internal;

namespace Scope.SimulatedDevice
{
    /// <summary>
    /// A driver instance. It opens its own session on the devices (CreateSessionForDevice); while another program holds a
    /// session on the same devices (SimulatedDriverFactory.OpenExternalSession), it shares that one instead.
    /// A Monitor session only reads: its Configure calls throw.
    /// </summary>
    public sealed class SimulatedDriverOperations : NationalInstruments.InstrumentFramework.Scope.IDriverOperations
    {
        private readonly IDeviceManager _deviceManager;
        private SimulatedSession _session;
        private bool _isExternal;

        public SimulatedDriverOperations(IDeviceManager deviceManager)
        {
            Verifier.VerifyArgumentIsNotNull(deviceManager, nameof(deviceManager));
            _deviceManager = deviceManager;
        }

        public SessionType SessionType { get; private set; } = SessionType.Standalone;

        /// <summary>Resource name of this driver's own session ("Dev1", "Dev1,Dev2"), or null.</summary>
        public string ResourceName => _session?.ResourceName;

        /// <summary>True while this driver works on a session another program holds.</summary>
        public bool IsSharingExternalSession => !_isExternal && Current != _session;

        private SimulatedSession Current
        {
            get
            {
                if (_session == null)
                {
                    throw new InvalidOperationException("No session is open: call CreateSessionForDevice first.");
                }

                var shared = _isExternal ? null : _session.Devices[0].ExternalSession;
                return shared != null && SameResource(shared.ResourceName, _session.ResourceName) ? shared : _session;
            }
        }

        private SimulatedSession Writable => SessionType == SessionType.Monitor ? throw new InvalidOperationException("A monitor session cannot change the device's settings.") : Current;

        // Sessions

        public void CreateSessionForDevice(DeviceIdentificationInformation deviceIdInfo, SessionType sessionType)
        {
            Verifier.VerifyArgumentIsNotNull(deviceIdInfo, nameof(deviceIdInfo));
            var devices = ResolveDevices(deviceIdInfo.Name);
            if (deviceIdInfo.ProductIdentifier != 0 && devices.Any(device => device.ProductIdentifier != deviceIdInfo.ProductIdentifier))
            {
                throw new InvalidOperationException($"The devices of {deviceIdInfo.Name} are not all of product 0x{deviceIdInfo.ProductIdentifier:X}.");
            }

            if (_session == null || !SameResource(_session.ResourceName, deviceIdInfo.Name))
            {
                if (_isExternal)
                {
                    throw new InvalidOperationException($"This session is bound to {_session?.ResourceName}.");
                }

                _session = new SimulatedSession(devices);
            }

            SessionType = sessionType;
        }

        /// <summary>Drops the own session when one of its devices left the system or was renamed; the next CreateSessionForDevice opens a new one.</summary>
        public void ValidateExistingSession()
        {
            if (_session != null && !_isExternal && _session.Devices.Any(device => _deviceManager.GetDeviceInformation(device.Name) != device || device.DevicePresence == DevicePresence.Missing))
            {
                _session = null;
            }
        }

        public bool IsSessionAvailable(string deviceName)
        {
            var external = FindDevice(deviceName)?.ExternalSession;
            return (external != null && SameResource(external.ResourceName, deviceName)) || (_session != null && SameResource(_session.ResourceName, deviceName));
        }

        public bool DeviceHasNonCxpSession(string deviceName) => FindDevice(deviceName)?.ExternalSession?.Devices.Count == 1;
        public string GetSessionResourceNameForDevice(string deviceName) => FindDevice(deviceName)?.ExternalSession?.ResourceName ?? string.Empty;

        /// <summary>Closes this driver's session; for another program's session this frees the devices.</summary>
        public void CloseSession()
        {
            if (_session != null && _isExternal)
            {
                foreach (var device in _session.Devices.Where(device => device.ExternalSession == _session))
                {
                    device.ExternalSession = null;
                }
            }

            _session = null;
        }

        internal void OpenExternal(string resourceName)
        {
            var devices = ResolveDevices(resourceName);
            var busy = devices.FirstOrDefault(device => device.ExternalSession != null);
            if (busy != null)
            {
                throw new InvalidOperationException($"{busy.Name} is reserved by the session on {busy.ExternalSession.ResourceName}.");
            }

            _session = new SimulatedSession(devices);
            _isExternal = true;
            foreach (var device in devices)
            {
                device.ExternalSession = _session;
            }
        }

        // Acquisition

        public void Read(string channelNames, long numberOfSamples, long desiredNumberOfSamplesForThumbnail, out IFetchedWaveform[] fetchedWaveforms, out IFetchedWaveform[] thumbnailWaveforms, out bool wasAutoTriggered)
        {
            var session = Current;
            var channels = Split(channelNames).Select(session.Resolve).ToList();
            session.Acquire(channels, numberOfSamples, desiredNumberOfSamplesForThumbnail, out fetchedWaveforms, out thumbnailWaveforms, out wasAutoTriggered);
        }

        public void Abort()
        {
            if (_session != null)
            {
                Current.ForceTriggerPending = false;
            }
        }

        public void ForceTrigger() => Current.ForceTriggerPending = true;
        public void AutoSetup() => Writable.AutoSetup();

        /// <summary>Fetches always return the latest record from its first sample, so there are no fetch settings to reset.</summary>
        public void ConfigureDefaultFetchSettings() => _ = Current;
        /// <summary>
        /// In this stub it always returns false, so every acquisition counts as single-record; a
        /// real NI-SCOPE session set to acquire more than one record per acquisition does
        /// multi-record acquisitions.
        /// </summary>
        public bool QueryIsAcquisitionMultiRecord() => false;

        public void StartProbeCompensationSignal() => Current.Devices.ToList().ForEach(device => device.ProbeCompensationSignalOn = true);
        public void StopProbeCompensationSignal() => Current.Devices.ToList().ForEach(device => device.ProbeCompensationSignalOn = false);

        // Vertical

        public IVerticalCapabilities QueryVerticalCapabilities(string channelName) => VerticalCapabilities.For(Current.Resolve(channelName).Impedance);
        public IVerticalCapabilities GetVerticalCapabilitiesForConfiguration(InputImpedance inputImpedance, ChannelCoupling coupling) => VerticalCapabilities.For(inputImpedance);

        public void QueryVertical(string channelName, out InputImpedance impedance, out double bandwidth, out IVerticalRange verticalRange, out double verticalOffset, out ChannelCoupling verticalCoupling, out double probeAttenuation, out bool enabled)
        {
            var c = Current.Resolve(channelName);
            (impedance, bandwidth, verticalRange, verticalOffset, verticalCoupling, probeAttenuation, enabled) = (c.Impedance, c.Bandwidth, c.ProbeRange, c.Offset, c.Coupling, c.ProbeAttenuation, c.Enabled);
        }

        /// <summary>Coerces to the device: the smallest range holding the requested one (at the probe tip), the offset into the range's limit, the next bandwidth up.</summary>
        public void ConfigureVertical(string channelName, InputImpedance impedance, double bandwidth, IVerticalRange verticalRange, double verticalOffset, ChannelCoupling verticalCoupling, double probeAttenuation, bool enabled)
        {
            if (!(probeAttenuation > 0))
            {
                throw new ArgumentOutOfRangeException(nameof(probeAttenuation));
            }

            var channel = Writable.Resolve(channelName);
            var capabilities = VerticalCapabilities.For(impedance);
            channel.Impedance = capabilities.InputImpedances.Contains(impedance) ? impedance : capabilities.DefaultInputImpedance;
            channel.Bandwidth = capabilities.Bandwidths.Where(value => value >= bandwidth).DefaultIfEmpty(capabilities.MaximumPossibleBandwidth).Min();
            channel.ProbeAttenuation = probeAttenuation;
            double span = verticalRange == null ? 10 : (verticalRange.MaximumValue - verticalRange.MinimumValue) / probeAttenuation;
            var ranges = capabilities.Ranges.Cast<VerticalRange>().ToList();
            channel.Range = ranges.FirstOrDefault(range => range.Span >= span * (1 - 1e-9)) ?? ranges.Last();
            double maximumOffset = channel.Range.MaximumVerticalOffset * probeAttenuation;
            channel.Offset = Math.Clamp(verticalOffset, -maximumOffset, maximumOffset);
            channel.Coupling = verticalCoupling;
            channel.Enabled = enabled;
        }

        // Timing

        public void QueryTiming(out double desiredSampleRate, out double actualSampleRate, out int desiredRecordLength, out int actualRecordLength, out AcquisitionMode acquisitionMode, out SamplingMode samplingMode)
        {
            var s = Current;
            (desiredSampleRate, actualSampleRate, desiredRecordLength, actualRecordLength, acquisitionMode, samplingMode) = (s.DesiredSampleRate, s.SampleRate, s.DesiredRecordLength, s.RecordLength, s.AcquisitionMode, s.SamplingMode);
        }

        public void ConfigureTiming(double desiredSampleRate, int desiredRecordLength, AcquisitionMode acquisitionMode, SamplingMode samplingMode) => Writable.ConfigureTiming(desiredSampleRate, desiredRecordLength, acquisitionMode, samplingMode);

        public void QueryRIS(out long risAverages) => risAverages = Current.RisAverages;
        public void ConfigureRIS(long risAverages) => Writable.RisAverages = risAverages >= 1 ? risAverages : throw new ArgumentOutOfRangeException(nameof(risAverages));

        public string QueryReferenceClockSource() => Current.ReferenceClockSource;

        public void ConfigureReferenceClockSource(string inputClockSource)
        {
            var source = string.IsNullOrEmpty(inputClockSource) ? TimingCapabilities.NoReferenceClock : inputClockSource;
            Writable.ReferenceClockSource = TimingCapabilities.Instance.ReferenceClockInputSources.Contains(source) ? source : throw new ArgumentException($"Unknown reference clock source '{inputClockSource}'.", nameof(inputClockSource));
        }

        public void QueryReferencePosition(out double referencePosition) => referencePosition = Current.ReferencePosition;
        public void ConfigureReferencePosition(double referencePosition) => Writable.ReferencePosition = Math.Clamp(referencePosition, 0, 100);

        public void QueryTriggerDelayTime(out double delayTime) => delayTime = Current.TriggerDelay;
        public void ConfigureTriggerDelayTime(double delayTime) => Writable.TriggerDelay = delayTime;

        // Trigger

        public void QueryAutoTrigger(out bool autoTriggerEnabled) => autoTriggerEnabled = Current.AutoTrigger;
        public void ConfigureAutoTrigger(bool autoTriggerEnabled) => Writable.AutoTrigger = autoTriggerEnabled;

        public void QueryTriggerType(out TriggerType triggerType) => triggerType = Current.TriggerType;

        public void ConfigureTriggerType(TriggerType triggerType) => Writable.TriggerType = TriggerCapabilities.SupportedTriggerTypes.Contains(triggerType)
            ? triggerType : throw new ArgumentException($"The device does not support {triggerType} triggers.", nameof(triggerType));

        public void QueryTriggerSource(out string triggerSource) => triggerSource = Current.TriggerSource;
        public void ConfigureTriggerSource(string triggerSource) => Writable.TriggerSource = triggerSource ?? string.Empty;

        public void QueryTriggerLevel(out double level) => level = Current.TriggerLevel;
        public void ConfigureTriggerLevel(double level) => Writable.TriggerLevel = level;

        public void QueryTriggerEdge(out TriggerEdge edge) => edge = Current.TriggerEdge;
        public void ConfigureTriggerEdge(TriggerEdge edge) => Writable.TriggerEdge = edge;

        public void QueryTriggerCoupling(out TriggerCoupling triggerCoupling) => triggerCoupling = Current.TriggerCoupling;
        public void ConfigureTriggerCoupling(TriggerCoupling triggerCoupling) => Writable.TriggerCoupling = triggerCoupling;

        public void QueryExternalTriggerImpedance(out InputImpedance impedance) => impedance = Current.ExternalTriggerImpedance;
        public void ConfigureExternalTriggerImpedance(InputImpedance impedance) => Writable.ExternalTriggerImpedance = impedance;

        public void QueryTriggerHysteresis(out double hysteresis) => hysteresis = Current.Hysteresis;
        public void ConfigureTriggerHysteresis(double hysteresis) => Writable.Hysteresis = hysteresis;

        public void QueryTriggerGlitch(out TriggerGlitchCondition glitchCondition, out TriggerPolarity glitchPolarity, out double glitchWidth) =>
            (glitchCondition, glitchPolarity, glitchWidth) = (Current.GlitchCondition, Current.GlitchPolarity, Current.GlitchWidth);

        public void ConfigureTriggerGlitch(TriggerGlitchCondition glitchCondition, TriggerPolarity glitchPolarity, double glitchWidth) =>
            (Writable.GlitchCondition, Writable.GlitchPolarity, Writable.GlitchWidth) = (glitchCondition, glitchPolarity, glitchWidth);

        public void QueryTriggerRunt(out TriggerPolarity runtPolarity, out double runtLowThreshold, out double runtHighThreshold) =>
            (runtPolarity, runtLowThreshold, runtHighThreshold) = (Current.RuntPolarity, Current.RuntLow, Current.RuntHigh);

        public void ConfigureTriggerRunt(TriggerPolarity runtPolarity, double runtLowThreshold, double runtHighThreshold) =>
            (Writable.RuntPolarity, Writable.RuntLow, Writable.RuntHigh) = (runtPolarity, runtLowThreshold, runtHighThreshold);

        public void QueryTriggerWidth(out TriggerWidthCondition widthCondition, out TriggerPolarity widthPolarity, out double widthLowThreshold, out double widthHighThreshold) =>
            (widthCondition, widthPolarity, widthLowThreshold, widthHighThreshold) = (Current.WidthCondition, Current.WidthPolarity, Current.WidthLow, Current.WidthHigh);

        public void ConfigureTriggerWidth(TriggerWidthCondition widthCondition, TriggerPolarity widthPolarity, double widthLowThreshold, double widthHighThreshold) =>
            (Writable.WidthCondition, Writable.WidthPolarity, Writable.WidthLow, Writable.WidthHigh) = (widthCondition, widthPolarity, widthLowThreshold, widthHighThreshold);

        public void QueryTriggerWindow(out TriggerWindowCondition windowMode, out double windowLowLevel, out double windowHighLevel) =>
            (windowMode, windowLowLevel, windowHighLevel) = (Current.WindowCondition, Current.WindowLow, Current.WindowHigh);

        public void ConfigureTriggerWindow(TriggerWindowCondition windowMode, double windowLowLevel, double windowHighLevel) =>
            (Writable.WindowCondition, Writable.WindowLow, Writable.WindowHigh) = (windowMode, windowLowLevel, windowHighLevel);

        // Event routing: "None" or an empty terminal removes a route; terminals are the device's ("PFI 0") or qualified ("/Dev1/PFI0").

        public void ConfigureEventDestinationTerminal(Event synchronizationEvent, string destinationTerminal)
        {
            var session = Writable;
            if (string.IsNullOrEmpty(destinationTerminal) || destinationTerminal == "None")
            {
                session.Routes.Remove(synchronizationEvent);
                return;
            }

            var parts = destinationTerminal.Split('/');
            bool valid = SimulatedDeviceCapabilities.EventTerminals.Contains(destinationTerminal)
                || (parts.Length == 3 && parts[0].Length == 0
                    && session.Devices.Any(device => string.Equals(device.Name, parts[1], StringComparison.OrdinalIgnoreCase))
                    && SimulatedDeviceCapabilities.EventTerminals.Any(terminal => terminal != "None" && terminal.Replace(" ", string.Empty) == parts[2]));
            session.Routes[synchronizationEvent] = valid ? destinationTerminal : throw new ArgumentException($"'{destinationTerminal}' is not a terminal of {session.ResourceName}.", nameof(destinationTerminal));
        }

        public string QueryEventDestinationTerminal(Event synchronizationEvent) => Current.Routes.TryGetValue(synchronizationEvent, out var terminal) ? terminal : "None";

        // Helpers

        private static List<string> Split(string names) => (names ?? string.Empty).Split(',').Select(name => name.Trim()).Where(name => name.Length > 0).ToList();

        private static bool SameResource(string first, string second) => Split(first).SequenceEqual(Split(second), StringComparer.OrdinalIgnoreCase);

        private SimulatedScopeDevice FindDevice(string resourceName)
        {
            var first = Split(resourceName).FirstOrDefault();
            return first == null ? null : _deviceManager.GetDeviceInformation(first) as SimulatedScopeDevice;
        }

        private IReadOnlyList<SimulatedScopeDevice> ResolveDevices(string resourceName)
        {
            var names = Split(resourceName);
            if (names.Count == 0)
            {
                throw new ArgumentException("No device named.", nameof(resourceName));
            }

            return names.Select(name =>
            {
                var device = _deviceManager.GetDeviceInformation(name) as SimulatedScopeDevice;
                return device != null && device.DevicePresence == DevicePresence.InSystem ? device : throw new MissingDeviceException($"The scope device '{name}' is not in the system.");
            }).ToList();
        }
    }
}
