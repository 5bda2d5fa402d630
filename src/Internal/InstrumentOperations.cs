/*
 * Drives a scope instrument through a driver session. It pushes user configuration to the
 * hardware, reads configuration back when monitoring, and polls for acquisitions. It then rebuilds
 * hardware, math and FFT channel waveforms and measurements, along with cursors and markers. Most
 * read-back and fetch work queues values and deferred actions on a BatchedAttributeSetter scoped
 * by a using block, rather than writing the memento directly. Waveform and measurement rebuilds
 * lock the memento. Read sets the _fetchCompleted flag, which Execute and ShouldStop consume.
 * UpdateRunContinuouslyFlag sets _runContinuously from the trigger run mode, and ShouldStop also
 * reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Graphs;
using NationalInstruments.Controls.Graphs.Annotations;
using NationalInstruments.Controls.Graphs.Internal;
using NationalInstruments.Controls.Internal.Graphs.Annotations;
using NationalInstruments.Debug;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Cursors;
using NationalInstruments.InstrumentFramework.Debug;
using NationalInstruments.InstrumentFramework.Scope.Resources;
using NationalInstruments.InstrumentFramework.Scope.Triggers;
using NationalInstruments.InstrumentFramework.Scope.Triggers.Internal;
using NationalInstruments.SemiconductorModules;

namespace  NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Scope-specific operations layered on the generic instrument operations base. It also acts as
    /// the polling and triggered operations and as the run-mode strategy that decides when
    /// continuous acquisition should stop.
    /// </summary>
    internal sealed class InstrumentOperations : InstrumentOperations<InstrumentMemento, IDriverOperations>, IPollingInstrumentOperations<InstrumentMemento, IDriverOperations>, ITriggeredInstrumentOperations<InstrumentMemento, IDriverOperations>, IRunModeInformationStrategy
    {
        public InstrumentOperations(IDriverFactory driverFactory, IDriverOperations driverOperations, IInstrumentNotificationCollection notificationCollection, IWorkSequencer workSequencer)
            : base(driverFactory, driverOperations, notificationCollection, workSequencer)
        {
        }

        /// <summary>
        /// Stops only when not running continuously and the last Read finished a non-empty fetch.
        /// For example, in WaitingOnSingle mode one successful Read makes this true. With Running
        /// it stays false, and it also stays false after a Read with no enabled channels or an
        /// empty fetch.
        /// </summary>
        bool IRunModeInformationStrategy.ShouldStop => ! _runContinuously && _fetchCompleted;

        /// <summary>
        /// The memento is not consulted, so every instrument polls at the same interval.
        /// </summary>
        public double GetPollInterval(InstrumentMemento instrumentMemento)
        {
            // Constant interval, independent of timing or channel settings.
            return 40;
        }

        public override void Stop(InstrumentMemento instrumentMemento)
        {
            // Trigger settings are stopped first, before the base stop logic runs.
            instrumentMemento.TriggerSettings.Stop();
            base.Stop(instrumentMemento);
        }

        public override void Close(InstrumentMemento instrumentMemento)
        {
            // Probe compensation is switched off in the memento before the base close proceeds.
            instrumentMemento.EnableProbeCompensation.CurrentValue = false;
            base.Close(instrumentMemento);
        }

        public override void QueryConfiguration(InstrumentMemento instrumentMemento)
        {
            // Until the instrument has been validated, reading configuration back is skipped
            // entirely and the memento keeps its current values.
            if (!Validated)
            {
                return;
            }

            // The resource name comes from the active devices. Without an open session for it,
            // there is nothing to read and the method returns quietly.
            var sessionAvailable = DriverOperations.IsSessionAvailable(GetDeviceName(instrumentMemento));

            if (!sessionAvailable)
            {
                return;
            }

            // One batch collects every value read back from the driver, so timing, channels,
            // trigger and display settings are queued together.
            using (var attributeSetter = new BatchedAttributeSetter(instrumentMemento))
            {
                // Timing is queried first because its sample rate and record length outputs feed
                // the FFT graph settings below.
                instrumentMemento.Timing.Query(
                    DriverOperations,
                    attributeSetter,
                    instrumentMemento,
                    NotificationCollection,
                    out var sampleRate,
                    out var recordLength);

                // The list is captured once so the per-channel queries and the deferred source
                // update below work on the same set of channels.
                var hardwareChannels = instrumentMemento.GetHardwareChannels();
                foreach (var channel in hardwareChannels)
                {
                    // Each hardware channel reads its driver settings, passing whether auto setup
                    // is currently requested.
                    channel.QueryConfiguration(DriverOperations, attributeSetter, instrumentMemento.AutoSetup.CurrentValue);
                }

                // Queued as an action, so recomputing each channel's available sources happens
                // after the channel queries queued above, not while they are still pending.
                attributeSetter.AddAction(() => Channel.UpdateEachChannelsAvailableSources(hardwareChannels, instrumentMemento));

                // Math and FFT channels are software-derived, so they only queue their own
                // settings and take no driver reference.
                foreach (var mathChannel in instrumentMemento.GetMathChannels())
                {
                    mathChannel.QueryConfiguration(attributeSetter);
                }

                foreach (var fftChannel in instrumentMemento.GetFFTChannels())
                {
                    fftChannel.QueryConfiguration(attributeSetter);
                }

                // Frequency-domain settings are derived from the queried record length and sample
                // rate, the timing RBW range, the largest vertical range among FFT sources, and
                // whether any FFT channel exists at all.
                instrumentMemento.FrequencyDomainGraphSettings.QueryGraphSettings(
                    attributeSetter,
                    instrumentMemento.GetFFTChannels(),
                    recordLength,
                    instrumentMemento.Timing.RBWRange,
                    sampleRate,
                    instrumentMemento.GetMaximumVerticalRangeForFFT(),
                    50,
                    instrumentMemento.GetFFTChannels().Any());

                // Markers are queried with the same vertical range, and with the resolution
                // bandwidth value the graph settings hold when this call is made.
                instrumentMemento.MarkerCollection.QueryConfiguration(
                    attributeSetter,
                    instrumentMemento.GetMaximumVerticalRangeForFFT(),
                    50,
                    instrumentMemento.FrequencyDomainGraphSettings.RBW.CurrentValue);

                // Cursors are told that channels were queried through a deferred action, queued
                // after the channel queries.
                attributeSetter.AddAction(
                    () => ((ICursorCollection)instrumentMemento.Cursors).OnChannelsQueried());

                // Trigger settings read back their driver state using the terminal information and
                // the current auto-setup flag.
                instrumentMemento.TriggerSettings.Query(
                    DriverOperations,
                    DriverUtility.TerminalsInformation,
                    attributeSetter,
                    instrumentMemento.AutoSetup.CurrentValue);

                instrumentMemento.UpdateProbeCompensationAttribute(DriverOperations, attributeSetter);

                // Queues false for the default-configuration and auto-setup requests, so these
                // one-shot flags are cleared once the read-back is applied.
                attributeSetter.AddSetter(false, instrumentMemento.DefaultConfiguration, true);
                attributeSetter.AddSetter(false, instrumentMemento.AutoSetup, true);

                // Event configuration is queried with a null first argument.
                instrumentMemento.EventsConfiguration.Query(null, DriverOperations, attributeSetter);
            }
        }

        /// <summary>
        /// Applies attribute changes that do not need a driver reconfiguration. It refreshes
        /// cursors, statistics, persistence, averaging, the main waveform, timing, FFT display
        /// settings, markers, trigger offsets and channel stacking order.
        /// </summary>
        public override void UpdateImmediateAttributes(
            InstrumentMemento instrumentMemento,
            IEnumerable<IAttribute> changedImmediateDriverAttributes)
        {
            // Cursors are refreshed from the current timing information before anything else
            // reacts to the change.
            UpdateCursors(instrumentMemento);

            instrumentMemento.MeasurementSettings.ConfigureReferenceLevelRanges(changedImmediateDriverAttributes);

            // Statistics reset runs under the memento lock, the same lock the fetch action and the
            // waveform rebuild take. Auto setup and sample-rate change are passed as false, so
            // only the reset flag or a statistics-affecting attribute can trigger a reset.
            lock (instrumentMemento)
            {
                TryResetStatistics(instrumentMemento, changedImmediateDriverAttributes, false, false);
            }

            // Persistence is cleared by toggling a flag on the display rather than by setting a
            // value.
            if (instrumentMemento.ShouldClearTimeDomainPersistence(changedImmediateDriverAttributes))
            {
                instrumentMemento.TimeDisplay.ToggleClearPersistenceFlag();
            }

            if (instrumentMemento.ShouldClearFFTPersistence(changedImmediateDriverAttributes))
            {
                instrumentMemento.FrequencyDisplay.ToggleClearPersistenceFlag();
            }

            // A changed averaging-related attribute restarts averaging from zero on every hardware
            // channel.
            if (instrumentMemento.ShouldResetAveraging(changedImmediateDriverAttributes))
            {
                ResetAveraging(instrumentMemento);
            }

            instrumentMemento.TryResetFFTChannelsAveraging(changedImmediateDriverAttributes);

            // Redraws from already acquired data without updating the sparse-data threshold and
            // without averaging. Statistics are updated only when measurements are gated to the
            // screen.
            if (instrumentMemento.IsMainGraphWaveformUpdateRequired(changedImmediateDriverAttributes))
            {
                UpdateWaveformAndMeasurements(
                    instrumentMemento,
                    false,
                    instrumentMemento.MeasurementSettings.Gating.CurrentValue == Gating.Screen,
                    AcquisitionSettings.NoAveraging);
            }

            instrumentMemento.Timing.UpdateImmediate(changedImmediateDriverAttributes);

            instrumentMemento.FrequencyDomainGraphSettings.UpdateImmediateAttributes(
                changedImmediateDriverAttributes,
                instrumentMemento.GetFFTChannels(),
                instrumentMemento.GetMaximumVerticalRangeForFFT(),
                50);

            // Marker spacing uses span per horizontal division. For example, a span of 1000 over
            // 10 divisions gives 100.
            instrumentMemento.MarkerCollection.UpdateImmediateAttributes(
                instrumentMemento.FrequencyDomainGraphSettings.Span.CurrentValue /
                Constants.FFT.HorizontalDivisions,
                changedImmediateDriverAttributes);

            // Each hardware channel gets the trigger time now held by the timing settings.
            UpdateTriggerPositionOffsetForChannels(instrumentMemento);

            // Restacks the selected time-domain or FFT channel last, after all waveform updates.
            BringSelectedChannelToFront(changedImmediateDriverAttributes, instrumentMemento);
        }

        /// <summary>
        /// Only the first hardware channel's presence is checked. First throws if there are no
        /// hardware channels at all.
        /// </summary>
        public override void Start(InstrumentMemento instrumentMemento)
        {
            if (instrumentMemento.GetHardwareChannels().First().DevicePresence == DevicePresence.Missing)
            {
                // Raised before the base start, so no acquisition begins for a missing device.
                throw new MissingDeviceException();
            }

            base.Start(instrumentMemento);
        }

        /// <summary>
        /// One polling step. It optionally re-reads configuration, fetches data, lets the trigger
        /// settings react to the fetch, and notifies cursors, all in a single batch.
        /// </summary>
        public void Execute(InstrumentMemento instrumentMemento)
        {
            // In monitor mode the configuration is read back on every poll, before the fetch, so
            // the fetch uses the read-back values.
            if (instrumentMemento.MonitorMode.CurrentValue.IsMonitorMode(instrumentMemento.DebugStatus.CurrentValue))
            {
                QueryConfiguration(instrumentMemento);
            }

            using (var attributeSetter = new BatchedAttributeSetter(instrumentMemento))
            {
                // Read updates _fetchCompleted, so the trigger settings below see whether this
                // fetch actually produced data, together with the driver's auto-triggered result.
                Read(instrumentMemento, attributeSetter, out var autoTriggered);
                instrumentMemento.TriggerSettings.Execute(
                    DriverOperations,
                    attributeSetter,
                    autoTriggered,
                    _fetchCompleted);
                // Cursors learn about the new fetch through a deferred action, queued after the
                // trigger handling.
                attributeSetter.AddAction(
                    () => ((ICursorCollection)instrumentMemento.Cursors).OnNewFetchCompleted());
            }
        }

        /// <summary>
        /// Aborts whatever the driver is doing; no memento state is changed here.
        /// </summary>
        public void Cancel()
        {
            DriverOperations.Abort();
        }

        /// <summary>
        /// Uses the base class default rule for whether configuration must be cleared.
        /// </summary>
        public override bool ShouldClearConfiguration(IUpdateInformation updateInformation)
        {
            return DefaultShouldClearConfiguration(updateInformation);
        }

        /// <summary>
        /// Every configuration update goes through the shared scope routine, with the caller's
        /// session type.
        /// </summary>
        protected override void UpdateInstrumentConfiguration(
            InstrumentMemento instrumentMemento,
            IUpdateInformation updateInformation,
            SessionType sessionType)
        {
            UpdateScopeConfiguration(instrumentMemento, updateInformation, sessionType);
        }

        /// <summary>
        /// The scope needs no step before configuration, so this override does nothing.
        /// </summary>
        protected override void PreUpdateInstrumentConfiguration(
            InstrumentMemento instrumentMemento,
            IUpdateInformation updateInformation)
        {
        }

        /// <summary>
        /// Reacts to a switch between monitor, waiting, control and standalone modes. The debug
        /// configuration is updated first, then the memento is prepared for the new mode.
        /// </summary>
        protected override void ChangeInstrumentMonitorMode(
            InstrumentMemento instrumentMemento,
            IUpdateInformation updateInformation)
        {
            // A null memento is rejected before any state is read.
            Verifier.VerifyArgumentIsNotNull(instrumentMemento, nameof(instrumentMemento));

            instrumentMemento.DebugConfiguration.UpdateInstrumentDebugState(
                instrumentMemento.MonitorMode.CurrentValue,
                instrumentMemento.DebugStatus.CurrentValue);

            // Mode and status are read after the debug state update, so the branch below sees the
            // values as they are then.
            var monitorMode = instrumentMemento.MonitorMode.CurrentValue;
            var debugStatus = instrumentMemento.DebugStatus.CurrentValue;

            // Monitoring and waiting for sessions are handled alike. The memento is prepared for
            // monitoring, and the continuous-run flag is refreshed from the run mode.
            if (monitorMode.IsMonitorMode(debugStatus) || monitorMode.IsWaitingForSessions(debugStatus))
            {
                instrumentMemento.UpdateInstrumentMementoForMonitorMode(DriverOperations);
                UpdateRunContinuouslyFlag(instrumentMemento);
            }
            else if (monitorMode.IsControlMode(debugStatus))
            {
                // In control mode the memento is prepared against the driver, but no
                // reconfiguration is done here.
                instrumentMemento.UpdateInstrumentMementoForControlMode(DriverOperations);
            }
            else if (monitorMode.IsStandaloneMode(debugStatus))
            {
                // Standalone mode resets the memento for standalone use and then performs a full
                // configuration with a standalone session. If none of the modes match, nothing
                // beyond the debug state update happens.
                instrumentMemento.UpdateInstrumentMementoForStandaloneMode();
                UpdateScopeConfiguration(instrumentMemento, updateInformation, SessionType.Standalone);
            }
        }

        /// <summary>
        /// Debug control is refused in only one case: control mode combined with multi-record
        /// acquisition. Every other combination succeeds.
        /// </summary>
        protected override ValidationResult DebugControlSupported(InstrumentMemento instrumentMemento)
        {
            Verifier.VerifyArgumentIsNotNull(instrumentMemento, nameof(instrumentMemento));

            if (!instrumentMemento.MonitorMode.CurrentValue.IsControlMode(instrumentMemento.DebugStatus.CurrentValue))
            {
                return ValidationResult.Success;
            }

            // Additionally, Debug Control is not supported in the multi-record acquisition mode.
            if (!instrumentMemento.Timing.IsAcquisitionMultiRecord)
            {
                return ValidationResult.Success;
            }

            // The failure carries a localized message resource.
            return new ValidationResult(Strings.MultiRecordAcquisitionControlExceptionMessage);
        }

        protected override void ResetInstrumentStatistics(InstrumentMemento instrumentMemento)
        {
            // Statistics reset is delegated entirely to the memento's channels.
            instrumentMemento.ResetChannelsStatistics();
        }

        /// <summary>
        /// The driver factory's utility is used as the session operations. The as cast yields null
        /// if it does not implement that interface.
        /// </summary>
        protected override ISessionOperations CreateSessionOperations(
            IDriverFactory driverFactory,
            IDriverOperations driverOperation) => driverFactory.DriverUtility as ISessionOperations;

        /// <summary>
        /// Builds the driver resource name from the memento's active devices.
        /// </summary>
        private static string GetDeviceName(InstrumentMemento instrumentMemento)
        {
            Verifier.VerifyArgumentIsNotNull(instrumentMemento, nameof(instrumentMemento));

            return instrumentMemento.ActiveDevices.BuildResourceNameFromDevices();
        }

        /// <summary>
        /// Restarts averaging. The accumulated count drops to zero, any pending reset request is
        /// cleared, and each hardware channel discards its running average.
        /// </summary>
        private static void ResetAveraging(InstrumentMemento instrumentMemento)
        {
            Verifier.VerifyArgumentIsNotNull(instrumentMemento, nameof(instrumentMemento));

            var acquisitionSettings = instrumentMemento.AcquisitionSettings;
            acquisitionSettings.NumberOfAverages.CurrentValue = 0;
            acquisitionSettings.ResetNumberOfAverages.CurrentValue = false;
            foreach (var channel in instrumentMemento.GetHardwareChannels())
            {
                channel.ResetAverage();
            }
        }

        /// <summary>
        /// Resets statistics when needed and reports whether any channel's statistics were reset.
        /// Two-channel measurement resets count toward the result as well as a full reset.
        /// </summary>
        private static bool TryResetStatistics(
            InstrumentMemento instrumentMemento,
            IEnumerable<IAttribute> changedDriverAttributes,
            bool autoSetup,
            bool sampleRateChanged)
        {
            var resetChannelStatistics = false;

            // Every time-domain channel gets to reset its two-channel measurements. The loop does
            // not stop at the first one that does.
            foreach (var channel in instrumentMemento.GetTimeDomainChannels())
            {
                if (channel.MeasurementCollection.TryResetStatisticsForTwoChannelMeasurements(changedDriverAttributes))
                {
                    resetChannelStatistics = true;
                }
            }

            // Any measurement-setting attribute in the changed set that is listed as resetting
            // statistics triggers a full reset.
            var measurementSettingToResetStatistics = instrumentMemento.MeasurementSettings.GetAttributesCausingStatisticsReset()
                .Any(attribute => changedDriverAttributes.Contains(attribute));
            var gating = instrumentMemento.MeasurementSettings.Gating.CurrentValue;
            // Timing attributes matter only when gating is Record. With Screen gating, timing
            // changes alone never force a reset here.
            var timeSettingToResetStatistics = gating == Gating.Record &&
                instrumentMemento.Timing.GetAttributesCausingStatisticsReset(gating).Any(
                    attribute => changedDriverAttributes.Contains(attribute));
            // Any one of five causes forces a full reset. These are an explicit reset request,
            // auto setup, a sample-rate change, a measurement setting, or a record-gated timing
            // setting.
            if (instrumentMemento.ResetAllStatisticsFlag.CurrentValue ||
                autoSetup ||
                sampleRateChanged ||
                measurementSettingToResetStatistics ||
                timeSettingToResetStatistics)
            {
                // Explicitly reset the ResetAllStatisticsFlag
                instrumentMemento.ResetAllStatisticsFlag.CurrentValue = false;
                // A full reset clears every channel's statistics, and the method then reports
                // true.
                instrumentMemento.ResetChannelsStatistics();
                resetChannelStatistics = true;
            }

            return resetChannelStatistics;
        }

        /// <summary>
        /// Updates timing for a fresh acquisition, using the trigger-to-first-sample offset and
        /// whether the instrument is monitoring. Cursors are then refreshed.
        /// </summary>
        private static void OnNewAcquisitionFetched(
            InstrumentMemento instrumentMemento,
            BatchedAttributeSetter attributeSetter,
            double triggerPositionToFirstSampleInSeconds)
        {
            instrumentMemento.Timing.OnNewAcquisitionFetched(
                attributeSetter,
                instrumentMemento.MonitorMode.CurrentValue.IsMonitorMode(instrumentMemento.DebugStatus.CurrentValue),
                triggerPositionToFirstSampleInSeconds);
            // Deferred so cursors are recomputed only after the batched timing changes are
            // applied.
            attributeSetter.AddAction(() => UpdateCursors(instrumentMemento));
        }

        private static void UpdateCursors(InstrumentMemento instrumentMemento)
        {
            // Cursors are positioned from the timing information alone.
            instrumentMemento.Cursors.Update(instrumentMemento.Timing.TimingInformation);
        }

        /// <summary>
        /// Pushes one trigger time to every hardware channel so their trigger offsets stay aligned.
        /// </summary>
        private static void UpdateTriggerPositionOffsetForChannels(InstrumentMemento instrumentMemento)
        {
            var hardwareChannels = instrumentMemento.GetHardwareChannels();
            var triggerPositionToFirstSampleInSeconds = instrumentMemento.Timing.TriggerTiming.TriggerTime.CurrentValue;
            foreach (var channel in hardwareChannels)
            {
                channel.UpdateTriggerPositionOffset(triggerPositionToFirstSampleInSeconds);
            }
        }

        /// <summary>
        /// Brings the newly selected channel to the front of its stacking order. Nothing happens
        /// unless the selection attribute is among the changed ones.
        /// </summary>
        private static void BringSelectedChannelToFront(
            IEnumerable<IAttribute> changedDriverAttributes,
            InstrumentMemento instrumentMemento)
        {
            if (changedDriverAttributes.Contains(instrumentMemento.SelectedChannelName))
            {
                var allTimeDomainChannels = instrumentMemento.GetTimeDomainChannels();
                // First throws if no time-domain channel has the selected name.
                var selectedChannel = allTimeDomainChannels.First(
                    c => c.Name.CurrentValue == instrumentMemento.SelectedChannelName.CurrentValue);
                selectedChannel.BringItemToFront(allTimeDomainChannels);
            }

            // An empty FFT selection means no FFT channel is selected, so no lookup is attempted.
            if (changedDriverAttributes.Contains(instrumentMemento.SelectedFFTChannelName) &&
                instrumentMemento.SelectedFFTChannelName.CurrentValue != string.Empty)
            {
                var allFFTChannels = instrumentMemento.GetFFTChannels();
                var selectedChannel = allFFTChannels.First(
                    c => c.Name.CurrentValue == instrumentMemento.SelectedFFTChannelName.CurrentValue);
                selectedChannel.BringItemToFront(allFFTChannels);
            }
        }

        /// <summary>
        /// Fetches the enabled hardware channels and queues the resulting waveform, measurement and
        /// averaging updates. It records whether the fetch completed.
        /// </summary>
        private void Read(InstrumentMemento instrumentMemento, BatchedAttributeSetter attributeSetter, out bool autoTriggered)
        {
            // Cleared before the fetch and queued as false, so a failed or empty fetch never
            // reports completion.
            _fetchCompleted = false;
            attributeSetter.AddSetter(false, instrumentMemento.FetchCompleted, true);

            // The list order matters: fetched waveform i belongs to channels[i].
            var channels = instrumentMemento.GetHardwareChannels().Where(ch => ch.Enabled.CurrentValue).ToList();
            // With no enabled channels the driver is not called, autoTriggered is false and
            // _fetchCompleted stays false.
            if (!channels.Any())
            {
                autoTriggered = false;
                return;
            }
            // Channel configuration numbers are joined with commas. For example, two channels
            // numbered a and b give "a,b".
            var channelNumbers = string.Join(",", channels.Select(ch => ch.ConfigurationChannelNumber));

            // In Live display mode the thumbnail needs two samples per pixel. For example, a
            // 300-pixel-wide thumbnail asks for 600 samples. Otherwise no thumbnail samples are
            // requested.
            var thumbnailWaveformSizeInSamples = instrumentMemento.Timing.DataDisplay.CurrentValue == DataDisplayMode.Live ? NumberOfSamplesPerPixelForThumbnailWaveform * instrumentMemento.Timing.ThumbnailWidthInPixels.CurrentValue : 0;
            DriverOperations.Read(channelNumbers, instrumentMemento.Timing.RecordLength.CurrentValue, thumbnailWaveformSizeInSamples, out var fetchedWaveforms, out var thumbnailWaveforms, out autoTriggered);

            // A null or empty fetch returns early. The driver's autoTriggered value is kept, but
            // _fetchCompleted stays false and FetchCompleted is not queued as true.
            if (fetchedWaveforms == null || fetchedWaveforms.Length == 0)
            {
                return;
            }

            // The first waveform's trigger offset stands for the whole acquisition.
            OnNewAcquisitionFetched(instrumentMemento, attributeSetter, fetchedWaveforms.First().TriggerPositionToFirstSampleInSeconds);
            // All display work runs later as one action under the memento lock. Every waveform is
            // updated before any measurement, so measurements that take the time-domain channel
            // list see current data.
            attributeSetter.AddAction(() =>
            {
                lock (instrumentMemento)
                {
                    for (int i = 0; i < fetchedWaveforms.Length; ++i)
                    {
                        var channel = channels[i];
                        var fetchedWaveform = fetchedWaveforms[i];
                        var thumbnailWaveform = thumbnailWaveforms[i];
                        // A waveform pair with a non-positive sample interval is skipped, and the
                        // same test guards the measurement pass below.
                        if (fetchedWaveform.SampleIntervalInSeconds > 0 && thumbnailWaveform.SampleIntervalInSeconds > 0)
                        {
                            channel.UpdateHardwareWaveform(fetchedWaveform, instrumentMemento.Timing.TriggerTiming.TriggerTime.CurrentValue);
                            channel.UpdateThumbnailWaveform(thumbnailWaveform, instrumentMemento.Timing.TriggerTiming.TriggerTime.CurrentValue);
                            // Manual timing configuration is passed as the sparse-data flag, and
                            // the configured averaging count is applied.
                            UpdateWaveform(instrumentMemento, channel, instrumentMemento.Timing.ManualTimingSettings.TimingConfigurationIsManual, instrumentMemento.AcquisitionSettings.AveragingCount.CurrentValue);
                        }
                    }

                    // Disabled hardware channels are cleared so stale traces and measurements do
                    // not remain.
                    foreach (var channel in instrumentMemento.GetHardwareChannels().Where(ch => !ch.Enabled.CurrentValue))
                    {
                        channel.ClearWaveformAndMeasurements();
                    }

                    // Software channels, including FFT channels, are rebuilt from the freshly
                    // updated hardware waveforms.
                    UpdateSoftwareChannelWaveforms(instrumentMemento, true);

                    for (int i = 0; i < fetchedWaveforms.Length; ++i)
                    {
                        var channel = channels[i];
                        var fetchedWaveform = fetchedWaveforms[i];
                        var thumbnailWaveform = thumbnailWaveforms[i];
                        if (fetchedWaveform.SampleIntervalInSeconds > 0 && thumbnailWaveform.SampleIntervalInSeconds > 0)
                        {
                            UpdateMeasurements(instrumentMemento, channel, true);
                        }
                    }

                    // Statistics and FFT measurements are updated here, unlike in
                    // UpdateWaveformAndMeasurements.
                    UpdateSoftwareChannelMeasurements(instrumentMemento, true, true);
                }
            });

            var acquisitionSettings = instrumentMemento.AcquisitionSettings;
            if (acquisitionSettings.AcquisitionMode.CurrentValue == AcquisitionMode.Averaging)
            {
                // The average count grows by one per fetch, capped at the averaging count. For
                // example, 7 with a limit of 8 becomes 8, and 8 stays 8.
                var numberOfAverages = Math.Min(
                    acquisitionSettings.NumberOfAverages.CurrentValue + 1,
                    acquisitionSettings.AveragingCount.CurrentValue);
                attributeSetter.AddSetter(
                    numberOfAverages,
                    acquisitionSettings.NumberOfAverages,
                    true);
            }

            // Reached only after a non-empty fetch, which is the case ShouldStop and the trigger
            // settings treat as completed.
            _fetchCompleted = true;
            attributeSetter.AddSetter(true, instrumentMemento.FetchCompleted, true);
        }

        /// <summary>
        /// Full configuration. It opens a session for the active devices and then runs either auto
        /// setup or per-channel configuration. After that it configures software channels and
        /// display settings, resets averaging and statistics as needed, and redraws affected
        /// waveforms.
        /// </summary>
        private void UpdateScopeConfiguration(
            InstrumentMemento instrumentMemento,
            IUpdateInformation updateInformation,
            SessionType sessionType)
        {
            // The existing session is validated before a session is created for the device name
            // and product identifier.
            DriverOperations.ValidateExistingSession();

            var deviceIdentificationInformation = new DeviceIdentificationInformation(
                GetDeviceName(instrumentMemento), instrumentMemento.ProductIdentifier);
            DriverOperations.CreateSessionForDevice(deviceIdentificationInformation, sessionType);

            instrumentMemento.ConfigureProbeCompensation(DriverOperations);

            // Auto setup and default configuration both restore interpolation, the averaging count
            // and the channel stacking order.
            if (instrumentMemento.AutoSetup.CurrentValue || instrumentMemento.DefaultConfiguration.CurrentValue)
            {
                instrumentMemento.ResetInterpolationMode();
                instrumentMemento.AcquisitionSettings.AveragingCount.CurrentValue = AcquisitionSettings.DefaultAveraging;
                InstrumentMemento.ResetChannelZIndices(instrumentMemento.GetTimeDomainChannels());
            }

            var changedDriverAttributes = updateInformation.ChangedDriverAttributes;

            var sampleRateChanged = false;
            var hardwareChannels = instrumentMemento.GetHardwareChannels();
            var activeDevices = instrumentMemento.ActiveDevices.ToList();

            // Auto setup forces the Running run mode and sets the driver's auto trigger to match
            // whether the last trigger mode was Auto, then lets the driver choose settings.
            if (instrumentMemento.AutoSetup.CurrentValue)
            {
                instrumentMemento.TriggerSettings.RunMode.CurrentValue = RunMode.Running;
                DriverOperations.ConfigureAutoTrigger(
                    instrumentMemento.TriggerSettings.LastConfiguredTriggerMode ==
                    TriggerMode.Auto);
                DriverOperations.AutoSetup();

                var channelNumbersToFetch = new List<string[]>();
                // One array of channel names per active device, in device order. Here disabled
                // channels are included too.
                foreach (var device in activeDevices)
                {
                    // NOTE: This is the ResourceName and not ConfigurationChannelNumber because
                    // this channel is passed to the driver and then a spec-defined transform is
                    // applied. Using ConfigurationChannelNumber here would result in the transform
                    // being applied twice since ConfigurationChannelNumber is already the result of
                    // the transform.
                    var channels = hardwareChannels.Where(ch => ch.Source.CurrentValue.GetDeviceNameFromChannelSource() == device);
                    channelNumbersToFetch.Add(channels.Select(ch => ch.Source.CurrentValue.GetChannelNameFromChannelSource()).ToArray());
                }

                using (var attributeSetter = new BatchedAttributeSetter(instrumentMemento))
                {
                    // Timing is configured with default configuration off and the auto-setup flag
                    // on. It reports whether the sample rate changed.
                    instrumentMemento.Timing.Configure(
                        DriverOperations,
                        attributeSetter,
                        instrumentMemento.FrequencyDomainGraphSettings,
                        channelNumbersToFetch,
                        changedDriverAttributes,
                        instrumentMemento.IsChannelExpanded,
                        false,
                        true,
                        out sampleRateChanged);
                }
            }
            else
            {
                // Each channel either restores defaults or applies its changes, and channel
                // configuration is always given a standalone session type here.
                foreach (var channel in hardwareChannels)
                {
                    if (instrumentMemento.DefaultConfiguration.CurrentValue)
                    {
                        channel.ConfigureDefaults(DriverOperations);
                    }
                    else
                    {
                        channel.Configure(DriverOperations, updateInformation, SessionType.Standalone);
                    }
                }

                // Available sources are recomputed only after every channel is configured, and the
                // trigger is configured after that.
                Channel.UpdateEachChannelsAvailableSources(hardwareChannels, instrumentMemento);
                instrumentMemento.TriggerSettings.Configure(
                    DriverOperations,
                    instrumentMemento.AcquisitionSettings.SamplingMode.CurrentValue,
                    updateInformation,
                    instrumentMemento.DefaultConfiguration.CurrentValue,
                    instrumentMemento.Timing.TimePerDiv.CurrentValue,
                    instrumentMemento.GetHardwareChannels());

                using (var attributeSetter = new BatchedAttributeSetter(instrumentMemento))
                {
                    var channelNumbersToFetch = new List<string[]>();
                    foreach (var device in activeDevices)
                    {
                        // NOTE: This is the ResourceName and not ConfigurationChannelNumber because
                        // this channel is passed to the driver and then a spec-defined transform is
                        // applied. Using ConfigurationChannelNumber here would result in the transform
                        // being applied twice since ConfigurationChannelNumber is already the result of
                        // the transform.
                        var channels = hardwareChannels.Where(ch =>
                            ch.Source.CurrentValue.GetDeviceNameFromChannelSource() == device).Where(ch => ch.Enabled.CurrentValue);
                        channelNumbersToFetch.Add(channels.Select(ch => ch.Source.CurrentValue.GetChannelNameFromChannelSource()).ToArray());
                    }

                    // Timing is configured with the current default flag and with auto setup off,
                    // and sampleRateChanged is taken from its result.
                    instrumentMemento.Timing.Configure(
                        DriverOperations,
                        attributeSetter,
                        instrumentMemento.FrequencyDomainGraphSettings,
                        channelNumbersToFetch,
                        changedDriverAttributes,
                        instrumentMemento.IsChannelExpanded,
                        instrumentMemento.DefaultConfiguration.CurrentValue,
                        false,
                        out sampleRateChanged);
                }

                if (instrumentMemento.DefaultConfiguration.CurrentValue)
                {
                    // Measurement settings return to defaults only on a default configuration.
                    instrumentMemento.MeasurementSettings.ConfigureDefaults();
                }
            }

            // Math and FFT channels are configured after hardware channels and timing, since they
            // derive from them.
            foreach (var mathChannel in instrumentMemento.GetMathChannels())
            {
                mathChannel.ConfigureChannel(updateInformation);
            }

            foreach (var fftChannel in instrumentMemento.GetFFTChannels())
            {
                fftChannel.ConfigureChannel(updateInformation);
            }

            // Defaults replace the FFT graph settings. Otherwise only the changed attributes are
            // applied, as in the immediate update path.
            if (instrumentMemento.DefaultConfiguration.CurrentValue)
            {
                instrumentMemento.FrequencyDomainGraphSettings.ConfigureDefaults();
            }
            else
            {
                instrumentMemento.FrequencyDomainGraphSettings.UpdateImmediateAttributes(
                    updateInformation.ChangedDriverAttributes,
                    instrumentMemento.GetFFTChannels(),
                    instrumentMemento.GetMaximumVerticalRangeForFFT(),
                    50);
            }

            // Markers get the same span-per-division spacing used for immediate updates.
            instrumentMemento.MarkerCollection.UpdateConfiguration(
                instrumentMemento.DefaultConfiguration.CurrentValue,
                instrumentMemento.FrequencyDomainGraphSettings.Span.CurrentValue / Constants.FFT.HorizontalDivisions,
                changedDriverAttributes);

            UpdateTriggerPositionOffsetForChannels(instrumentMemento);

            // The run flag is refreshed after configuration, which picks up the Running mode set
            // by auto setup.
            UpdateRunContinuouslyFlag(instrumentMemento);

            if (instrumentMemento.DefaultConfiguration.CurrentValue)
            {
                // Set default configuration value for display properties to Normal.
                instrumentMemento.TimeDisplay.DisplayPersistenceMode.CurrentValue = PersistenceMode.Normal;
                instrumentMemento.FrequencyDisplay.DisplayPersistenceMode.CurrentValue = PersistenceMode.Normal;
            }

            // Persistence and averaging are handled as in the immediate update path, but against
            // the full set of changed attributes.
            if (instrumentMemento.ShouldClearTimeDomainPersistence(changedDriverAttributes))
            {
                instrumentMemento.TimeDisplay.ToggleClearPersistenceFlag();
            }

            if (instrumentMemento.ShouldClearFFTPersistence(changedDriverAttributes))
            {
                instrumentMemento.FrequencyDisplay.ToggleClearPersistenceFlag();
            }

            if (instrumentMemento.ShouldResetAveraging(changedDriverAttributes))
            {
                ResetAveraging(instrumentMemento);
            }

            instrumentMemento.TryResetFFTChannelsAveraging(changedDriverAttributes);

            // Reference level ranges are not adjusted while the state machine is visiting the
            // started state.
            if (!updateInformation.IsVisitingStartedState)
            {
                instrumentMemento.MeasurementSettings.ConfigureReferenceLevelRanges(changedDriverAttributes);
            }

            // Check if waveform and measurements need to be updated
            var updateChannelWaveformsAndMeasurements = false;

            // Clearing channels empties every hardware channel and resets statistics, which forces
            // a redraw below.
            if (instrumentMemento.AcquisitionSettings.ShouldClearChannels(changedDriverAttributes))
            {
                foreach (var channel in hardwareChannels)
                {
                    channel.ClearWaveformAndMeasurements();
                }

                instrumentMemento.ResetChannelsStatistics();
                updateChannelWaveformsAndMeasurements = true;
            }

            // Either a channel clear or a statistics reset, including one from auto setup or a
            // sample-rate change, is enough to require a full redraw.
            updateChannelWaveformsAndMeasurements |= TryResetStatistics(
                instrumentMemento,
                changedDriverAttributes,
                instrumentMemento.AutoSetup.CurrentValue,
                sampleRateChanged);

            // Outside the started state redrawing is always considered. Inside it, a redraw
            // happens only when the main graph needs one.
            if (!updateInformation.IsVisitingStartedState || instrumentMemento.IsMainGraphWaveformUpdateRequired(changedDriverAttributes))
            {
                // A full redraw happens when forced or when the changes allow it. Otherwise only
                // software channels whose own attributes changed are recomputed.
                if (updateChannelWaveformsAndMeasurements || instrumentMemento.CanUpdateWaveformAndMeasurements(changedDriverAttributes))
                {
                    UpdateWaveformAndMeasurements(
                        instrumentMemento,
                        false,
                        instrumentMemento.MeasurementSettings.Gating.CurrentValue == Gating.Screen,
                        AcquisitionSettings.NoAveraging);
                }
                else
                {
                    foreach (var channel in instrumentMemento.GetMathChannels())
                    {
                        if (channel.GetAttributesCausingWaveformAndMeasurementUpdates().Any(attribute => changedDriverAttributes.Contains(attribute)))
                        {
                            channel.UpdateWaveform();
                            channel.UpdateMeasurements(
                                instrumentMemento.GetMeasurementTimeRange(),
                                true,
                                instrumentMemento.GetTimeDomainChannels());
                            // FetchCompleted is marked dirty to signal refreshed data without a
                            // new fetch.
                            instrumentMemento.FetchCompleted.MarkDirty();
                        }
                    }

                    foreach (var channel in instrumentMemento.GetFFTChannels())
                    {
                        // An FFT channel is also recomputed when the FFT units change, even if its
                        // own attributes did not.
                        if (channel.GetAttributesCausingWaveformAndMeasurementUpdates().Any(attribute => changedDriverAttributes.Contains(attribute)) ||
                            changedDriverAttributes.Contains(instrumentMemento.FrequencyDomainGraphSettings.FFTUnits))
                        {
                            channel.UpdateWaveform(
                                instrumentMemento.AcquisitionSettings.CoercedAcquisitionMode.CurrentValue,
                                instrumentMemento.Timing.SampleRate.CurrentValue,
                                instrumentMemento.FrequencyDomainGraphSettings.FFTUnits.CurrentValue);
                            channel.UpdateMeasurements(
                                instrumentMemento.Timing.SampleRate.CurrentValue,
                                instrumentMemento.FrequencyDomainGraphSettings.FFTUnits.CurrentValue);
                            instrumentMemento.FetchCompleted.MarkDirty();
                        }
                    }
                }

                // Channels added during this update are computed at once, except when coming from
                // the uninitialized state.
                if (updateInformation.FromState != InstrumentState.Unitialized)
                {
                    if (updateInformation.AddedChannels.OfType<MathChannel>().Any())
                    {
                        foreach (var channel in updateInformation.AddedChannels.OfType<MathChannel>())
                        {
                            // The memento's own channel is looked up by name. First throws if it
                            // is absent.
                            var mathChannel = instrumentMemento.GetMathChannels().First(ch => ch.Name.CurrentValue == channel.Name.CurrentValue);
                            mathChannel.UpdateWaveform();
                            mathChannel.UpdateMeasurements(
                                instrumentMemento.GetMeasurementTimeRange(),
                                true,
                                instrumentMemento.GetTimeDomainChannels());
                        }
                    }

                    if (updateInformation.AddedChannels.OfType<IFFTChannel>().Any())
                    {
                        foreach (var channel in updateInformation.AddedChannels.OfType<IFFTChannel>())
                        {
                            // FFT channels are computed with the coerced acquisition mode, the
                            // timing sample rate and the current FFT units.
                            instrumentMemento.GetFFTChannels().First(ch => ch.Name.CurrentValue == channel.Name.CurrentValue)
                                .UpdateWaveform(instrumentMemento.AcquisitionSettings.CoercedAcquisitionMode.CurrentValue, instrumentMemento.Timing.SampleRate.CurrentValue, instrumentMemento.FrequencyDomainGraphSettings.FFTUnits.CurrentValue);
                            instrumentMemento.GetFFTChannels().First(ch => ch.Name.CurrentValue == channel.Name.CurrentValue)
                                .UpdateMeasurements(instrumentMemento.Timing.SampleRate.CurrentValue, instrumentMemento.FrequencyDomainGraphSettings.FFTUnits.CurrentValue);
                        }
                    }
                }
            }

            // Cursors and events return to defaults, or else follow the current timing and changed
            // attributes.
            if (instrumentMemento.DefaultConfiguration.CurrentValue)
            {
                instrumentMemento.Cursors.ConfigureDefaults();
                instrumentMemento.EventsConfiguration.ConfigureDefaults(null, DriverOperations);
            }
            else
            {
                UpdateCursors(instrumentMemento);
                instrumentMemento.EventsConfiguration.Configure(null, DriverOperations, updateInformation);
            }

            if (instrumentMemento.AutoSetup.CurrentValue || instrumentMemento.DefaultConfiguration.CurrentValue)
            {
                // The first hardware channel's chosen site is sent to every channel as the active
                // site filter.
                var activeSite = hardwareChannels.First().PinSiteConfiguration.ChosenSite.CurrentValue;
                foreach (var channel in instrumentMemento.Channels)
                {
                    channel.OnSiteFilterSettingsChanged(this, (int)activeSite);
                }
            }

            // Stacking order is adjusted last, after all channels are configured and redrawn.
            BringSelectedChannelToFront(changedDriverAttributes, instrumentMemento);
        }

        /// <summary>
        /// Redraws from existing data without fetching. If no hardware channel is enabled it
        /// returns before touching math channels or markers.
        /// </summary>
        private void UpdateWaveformAndMeasurements(
            InstrumentMemento instrumentMemento,
            bool updateSparseDataThreshold,
            bool updateStatistics,
            int averagingCount)
        {
            var channels = instrumentMemento.GetHardwareChannels().Where(ch => ch.Enabled.CurrentValue).ToList();
            if (!channels.Any())
            {
                return;
            }

            // The lock keeps this rebuild from interleaving with the deferred fetch action.
            lock (instrumentMemento)
            {
                foreach (var channel in channels)
                {
                    UpdateWaveform(instrumentMemento, channel, updateSparseDataThreshold, averagingCount);
                }

                // FFT channels are not recomputed on this path.
                UpdateSoftwareChannelWaveforms(instrumentMemento, false);

                foreach (var channel in channels)
                {
                    UpdateMeasurements(instrumentMemento, channel, updateStatistics);
                }

                // Software channel measurements skip FFT channels here as well.
                UpdateSoftwareChannelMeasurements(instrumentMemento, updateStatistics, false);

                // Marked dirty so consumers treat the redrawn data as new.
                instrumentMemento.FetchCompleted.MarkDirty();
            }
        }

        private void UpdateWaveform(
            InstrumentMemento instrumentMemento,
            Channel scopeChannel,
            bool updateSparseDataThreshold,
            int averagingCount)
        {
            // The shared helper computes the interpolation for this channel and is then handed to
            // the channel along with its result.
            var interpolationInformation = _interpolationHelper.CalculateInterpolationInformation(
                instrumentMemento, scopeChannel, updateSparseDataThreshold);
            scopeChannel.UpdateWaveform(interpolationInformation, _interpolationHelper, averagingCount);
        }

        private void UpdateMeasurements(
            InstrumentMemento instrumentMemento,
            Channel scopeChannel,
            bool updateStatistics)
        {
            // Measurements use the memento's measurement time range, and two-channel measurements
            // can reach the other time-domain channels.
            scopeChannel.UpdateMeasurements(
                instrumentMemento.GetMeasurementTimeRange(),
                updateStatistics,
                instrumentMemento.GetTimeDomainChannels());
        }

        /// <summary>
        /// Recomputes enabled math channels, and FFT channels only when asked, while clearing
        /// disabled ones. Markers are then refreshed from the waveforms.
        /// </summary>
        private void UpdateSoftwareChannelWaveforms(InstrumentMemento instrumentMemento, bool updateFFT)
        {
            // Update Math channels
            foreach (var channel in instrumentMemento.GetMathChannels())
            {
                if (channel.Enabled.CurrentValue)
                {
                    channel.UpdateWaveform();
                }
                else
                {
                    channel.ClearWaveformAndMeasurements();
                }
            }

            // Update FFT channels
            if (updateFFT)
            {
                foreach (var channel in instrumentMemento.GetFFTChannels())
                {
                    if (channel.Enabled.CurrentValue)
                    {
                        channel.UpdateWaveform(
                            instrumentMemento.AcquisitionSettings.CoercedAcquisitionMode.CurrentValue,
                            instrumentMemento.Timing.SampleRate.CurrentValue,
                            instrumentMemento.FrequencyDomainGraphSettings.FFTUnits.CurrentValue);
                    }
                    else
                    {
                        channel.ClearWaveformAndMeasurements();
                    }
                }
            }

            // Markers are refreshed even when FFT channels were not recomputed.
            instrumentMemento.MarkerCollection.UpdateFromWaveform();
        }

        /// <summary>
        /// Measures enabled math channels, and FFT channels only when updateFFT is true. Disabled
        /// channels are skipped rather than cleared.
        /// </summary>
        private void UpdateSoftwareChannelMeasurements(
            InstrumentMemento instrumentMemento,
            bool updateStatistics,
            bool updateFFT)
        {
            // Update Math channels
            foreach (var channel in instrumentMemento.GetMathChannels())
            {
                if (channel.Enabled.CurrentValue)
                {
                    channel.UpdateMeasurements(
                        instrumentMemento.GetMeasurementTimeRange(),
                        updateStatistics,
                        instrumentMemento.GetTimeDomainChannels());
                }
            }

            if (!updateFFT)
            {
                return;
            }

            // Update FFT channels
            foreach (var channel in instrumentMemento.GetFFTChannels())
            {
                if (channel.Enabled.CurrentValue)
                {
                    channel.UpdateMeasurements(
                        instrumentMemento.Timing.SampleRate.CurrentValue,
                        instrumentMemento.FrequencyDomainGraphSettings.FFTUnits.CurrentValue);
                }
            }
        }

        /// <summary>
        /// Only Running and WaitingOnSingle change the flag. Any other run mode keeps the previous
        /// value.
        /// </summary>
        private void UpdateRunContinuouslyFlag(InstrumentMemento instrumentMemento)
        {
            Verifier.VerifyArgumentIsNotNull(instrumentMemento, nameof(instrumentMemento));

            switch (instrumentMemento.TriggerSettings.RunMode.CurrentValue)
            {
                case RunMode.Running:
                    _runContinuously = true;
                    break;

                case RunMode.WaitingOnSingle:
                    _runContinuously = false;
                    break;
            }
        }

        /// <summary>
        /// Set by Read and consumed by Execute and ShouldStop.
        /// </summary>
        private bool _fetchCompleted;
        /// <summary>
        /// One helper instance is reused for every waveform interpolation.
        /// </summary>
        private readonly InterpolationHelper _interpolationHelper = new InterpolationHelper();
        /// <summary>
        /// Starts as true, so ShouldStop stays false until a single-run mode is applied.
        /// </summary>
        private bool _runContinuously = true;
        /// <summary>
        /// Used with the thumbnail width to size the thumbnail fetch.
        /// </summary>
        private const int NumberOfSamplesPerPixelForThumbnailWaveform = 2;

        protected override bool SupportsAutoMonitoring { get; } = true;
    }
}
