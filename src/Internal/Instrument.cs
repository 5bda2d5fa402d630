/*
 * Builds a multichannel scope instrument on top of the generic base instrument by supplying its
 * memento, operations, run-mode information, integration operations, lexicon and error strategy.
 * Device choice starts from the device manager's preferred-device hints in GetPreferredDevices,
 * which feeds both the memento and the default channel count; GetDefaultDevice is the fallback
 * when there are no hints. Data capture walks the memento's enabled time-domain channels and then
 * its FFT channels. It appends annotated waveform, peak-detect and measurement-statistics items to
 * the caller's list in a fixed order. Site filter and pin preference changes both end in a
 * hardware update that refreshes the trigger's analog source attribute.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Xaml;
using Newtonsoft.Json;
using NationalInstruments;
using NationalInstruments.Common;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Semiconductor.Specifications;
using NationalInstruments.ErrorHandling;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Attributes;
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Converters.Plugin;
using NationalInstruments.InstrumentFramework.DataCapture;
using NationalInstruments.InstrumentFramework.Debug;
using NationalInstruments.InstrumentFramework.SystemDesigner;
using NationalInstruments.InstrumentFramework.State;
using NationalInstruments.InstrumentFramework.TestStandIntegration;
using NationalInstruments.InstrumentFramework.TestStandIntegration.TypeResolution;
using NationalInstruments.InstrumentFramework.Varieties;
using NationalInstruments.InstrumentFramework.WorkSequencing;
using NationalInstruments.InstrumentFramework.Plugin;
using NationalInstruments.InstrumentFramework.Scope.Resources;
using NationalInstruments.InstrumentFramework.Scope.Triggers.Internal;
using NationalInstruments.Verification;
using NationalInstruments.Collections;
using NationalInstruments.CxP;
using NationalInstruments.InstrumentFramework.Attributes.Debug;
using NationalInstruments.InstrumentFramework.Document.ViewModels;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Scope instrument for the plugin.
    /// </summary>
    internal sealed class Instrument : BaseInstrument<InstrumentMemento, IDriverOperations, IDeviceCapabilities>
    {
        /// <summary>
        /// GroupName annotation value placed on time-domain and peak-detect waveform items, which
        /// keeps their metadata apart from the FFT items' metadata.
        /// </summary>
        private readonly string _scopeMetadataHeaderGroupIdForDataCapture = "ScopeWaveformMetaData";
        /// <summary>
        /// GroupName annotation value placed on FFT spectrum items; it is passed to
        /// CollectFFTChannelsDataAndMeasurements instead of the time-domain id.
        /// </summary>
        private readonly string _scopeFFTMetadataHeaderGroupIdForDataCapture = "ScopeFFTWaveformMetaData";
        #region Construction and Initialization

        /// <summary>
        /// All setup is left to the base class, which calls the Create* overrides below to build
        /// the memento and the operations.
        /// </summary>
        public Instrument(InstrumentConstructorParameters parameters)
            : base(parameters)
        {
        }
        #endregion
        #region NotificationTarget Member

        /// <inheritdoc/>
        public override bool SupportsMultipleChannels { get { return true; } }
        #endregion

        #region BaseInstrument Members

        /// <inheritdoc/>
        [IgnoreDataMember]
        public override bool ShowTargetSelector
        {
            // Always false, so the target selector is never offered for this instrument.
            get { return false; }
        }

        /// <inheritdoc/>
        [IgnoreDataMember]
        public override ViewType SupportedViewTypes
        {
            // Only the designer view is reported as supported.
            get { return ViewType.Designer; }
        }

        /// <inheritdoc/>
        [JsonIgnore]
        [Browsable(false)]
        public override bool SupportsSavingRunState
        {
            get { return true; }
        }

        /// <inheritdoc/>
        public override StartupBehavior StartupBehavior
        {
            // Startup behaviour is fixed at AlwaysOnWithTimeout and does not depend on the
            // memento.
            get { return StartupBehavior.AlwaysOnWithTimeout; }
        }

        /// <inheritdoc/>
        public override bool SupportsExportConfigurationFile
        {
            get { return true; }
        }

        /// <inheritdoc/>
        [JsonIgnore]
        [Hidden]
        public override UpdateBehavior HardwareChangeUpdateBehavior
        {
            // Delegates to the memento with the shared empty argument set, so the result follows
            // the memento's current state each time it is read.
            get { return Memento.GetUpdateBehaviorForDeviceDiscoveryEvent(EmptyGetUpdateBehaviorArgs); }
        }

        /// <inheritdoc />
        protected override int DefaultNumberOfChannelsToAdd
        {
            // Counts every source across all preferred devices, so two preferred devices with four
            // sources each give 8 channels to add by default. The count follows whatever
            // GetPreferredDevices narrows the hints down to.
            get { return GetPreferredDevices(DeviceManager).SelectMany(o => o.DeviceCapabilities.Sources).Count(); }
        }

        /// <inheritdoc/>
        protected override IDeviceDiscoveryNotificationFilter FilterForDeviceEvents => Memento.NotificationFilter;

        /// <inheritdoc />
        public override IInstrumentViewModel CreateInstrumentViewModel(ICompositionHost host)
        {
            // A new view model is created on each call and bound to this instrument and the given
            // host.
            return new InstrumentViewModel(this, host);
        }

        /// <inheritdoc/>
        public override IEnumerable<IAttributeSourceManager> CreateAttributeSourceManagersForInstruments()
        {
            // No extra attribute source managers are provided; callers get an empty sequence
            // rather than null.
            return Enumerable.Empty<IAttributeSourceManager>();
        }

        /// <inheritdoc/>
        public override void CollectDataForDataCapture(IList<IDataItem> dataItems)
        {
            // If the instrument is in Lock to Multichannel Instrument Monitor Mode we do not need to collect instrument configuration here
            // It will be handled by the single multichannel instrument.
            if (Memento.MonitorMode.CurrentValue != MonitorMode.LockedtoFirstMultichannelInstrument)
            {
                // Only the instrument configuration is skipped in the locked monitor mode.
                DataCaptureUtilities.CollectInstrumentConfigurationData(this, dataItems);
            }

            // Channel waveforms and measurements are collected in every monitor mode, including
            // the locked one.
            CollectChannelData(dataItems);
        }

        /// <inheritdoc/>
        public override void OnNotifyUpdateConfiguration()
        {
        }

        /// <inheritdoc/>
        public override void OnSiteFilterSettingsChanged(object sender, int chosenSite)
        {
            // The base handling runs first so the trigger update below sees the new site
            // selection.
            base.OnSiteFilterSettingsChanged(sender, chosenSite);
            // A site change can alter which analog source the trigger refers to, so the trigger
            // attribute is rebuilt afterward.
            UpdateTriggerSettings();
        }

        /// <inheritdoc/>
        protected override void OnPinSiteAwarePreferencesChanged(object sender)
        {
            // As with the site filter, base processing of the new pin and site preferences must
            // finish before the trigger is refreshed.
            base.OnPinSiteAwarePreferencesChanged(sender);

            UpdateTriggerSettings();
        }

        /// <summary>
        /// Rebuilds the trigger's analog source attribute and pushes it to hardware through an
        /// update action.
        /// </summary>
        private void UpdateTriggerSettings()
        {
            // Without channels there is no source for the trigger to refer to, so nothing is
            // updated or sent to hardware.
            if (!Memento.Channels.Any()) 
            { 
                return; 
            }

            // Captured once so the local Update function and the behaviour choice below both work
            // on the same trigger configuration object.
            var triggerConfiguration = Memento.TriggerSettings.TriggerConfiguration;

            // Runs as the body of the update action, so the attribute is recreated at the point
            // the hardware update is applied.
            void Update()
            {
                triggerConfiguration.CreateOrUpdateAnalogSourceAttribute();    
            }

            // Analog trigger types use the analog source's own update behaviour. Every other
            // trigger type forces a driver update, because the attribute being rebuilt is the
            // analog source and the trigger type alone decides the path.
            var updateAction = new UpdateAction(Update, Memento.TriggerSettings.TriggerType.CurrentValue.IsAnalog()
                ? triggerConfiguration.AnalogSource.UpdateBehavior
                : UpdateBehavior.ForceDriverUpdate);

            // Routes the change through the base class's hardware update path instead of writing
            // the attribute directly.
            UpdateHardwareWithAction(updateAction);
        }
        #endregion

        #region Create Components

        /// <inheritdoc />
        protected override InstrumentMemento CreateInstrumentMemento(IDeviceManager deviceManager, IChannelQueueManager channelQueueManager, IDriverAttributeFactory driverAttributeFactory)
        {
            // The same preferred-device rule that sizes the default channel count decides which
            // devices the memento is built for.
            var deviceInfos = GetPreferredDevices(deviceManager);

            // An override feature set from the host's shared exports takes precedence when one is
            // registered.
            var overrideFeatureSetFromRegistryService = Host.GetSharedExportedValueOrDefault<IScopeOverrideFeatureSet>();
            // Without a registered override, a null-object feature set is used, so the memento
            // always receives a non-null value.
            var overrideFeatureSet = (overrideFeatureSetFromRegistryService != null)
                ? overrideFeatureSetFromRegistryService
                : new NullOverrideFeatureSet();

            // The instrument passes itself in, so the memento can reach back to its owning
            // instrument.
            return new InstrumentMemento(
                deviceManager,
                deviceInfos,
                channelQueueManager,
                driverAttributeFactory,
                DriverFactory.CreateNameValidator(),
                this,
                overrideFeatureSet);
        }

        /// <inheritdoc />
        protected override IRunModeInformation CreateRunModeInformation()
        {
            // Run-mode information reads from the instrument operations, so it depends on the
            // operations object the base class already holds.
            return new RunModeInformation(InstrumentOperations);
        }

        /// <inheritdoc />
        protected override IInstrumentOperations<InstrumentMemento, IDriverOperations> CreateInstrumentOperations(IDriverFactory driverFactory, IDriverOperations driverOperations, IInstrumentNotificationCollection notificationCollection)
        {
            // The shared work sequencer is handed to the operations so their driver work runs
            // through the same sequence as the rest of the instrument.
            return new InstrumentOperations(driverFactory, driverOperations, notificationCollection, WorkSequencer)
            {
                MonitorModeChangeObserver = this,
                ConnectionStatusChangeObserver = this,
                InstrumentDebugInformation = this,
            };
        }

        /// <inheritdoc />
        protected override ITestStandIntegrationOperations CreateTestStandIntegrationOperations(InstrumentMemento memento, IDriverOperations driverOperations)
        {
            // The integration layer works against the memento and the raw driver operations rather
            // than the higher-level instrument operations.
            return new TestStandIntegrationOperations(memento, driverOperations);
        }

        /// <inheritdoc />
        protected override IConfigurationLexicon CreateConfigurationLexicon()
        {
            // A fresh lexicon object is returned on each call.
            return new ConfigurationLexicon();
        }

        /// <inheritdoc />
        protected override bool TryGetCustomInstrumentErrorStrategy(Exception e, out IInstrumentErrorStrategy errorStrategy)
        {
            // Return an instance of debug instrument stratategy which will support debug session for us to proceed when
            // we get any error during init or any operation in design mode.
            errorStrategy = new DebugInstrumentErrorStrategy(
                DriverFactory.CreateDriverExceptionTranslator(),
                InstrumentOperations.DriverOperations,
                GetCustomExceptionTranslator());
            // Returns true for every exception without looking at e, so the debug strategy is
            // always chosen. It is built from the driver's exception translator, the current
            // driver operations and the custom translator, which is null here.
            return true;
        }

        /// <inheritdoc />
        protected override string GetDefaultFunctionForDevice(IDeviceCapabilities deviceCapabilities)
        {
            // Scope does not have a function property
            return string.Empty;
        }

        /// <inheritdoc />
        protected override IDeviceInformation GetDefaultDevice(IDeviceManager deviceManager)
        {
            // If the preferred device identifier is not null, always try to select the preferred device.
            // If the user prefers device AO4, use AO4 even if not connected. The Do not have a specific precedence list for devices.
            if (!string.IsNullOrEmpty(DeviceListInformation.DeviceIdentifiers.FirstOrDefault()?.Name))
            {
                // The preferred device is returned whether or not it is currently present in the
                // system.
                return deviceManager.GetDeviceInformation(DeviceListInformation.DeviceIdentificationInformations.First());
            }

            // The first identification whose device is InSystem wins. GetDeviceInformation is
            // called lazily and stops at that match. With none present, the first known
            // identification is used, and if the manager knows no devices at all, First throws
            // InvalidOperationException.
            var deviceIdInformation =
                deviceManager.DeviceIdentificationInformations
                    .Where(deviceIdInfo => deviceManager.GetDeviceInformation(deviceIdInfo).DevicePresence == DevicePresence.InSystem)
                    .FirstOrDefault() ?? deviceManager.DeviceIdentificationInformations.First();

            return deviceManager.GetDeviceInformation(deviceIdInformation);
        }

        /// <inheritdoc />
        protected override IEnumerable<IDeviceInformation> GetPreferredDevices(IDeviceManager deviceManager)
        {
            // Hints are enumerated several times below (Any, First, Count, Where), so each use
            // reads the hint sequence again.
            var hints = deviceManager.PreferredDevices;
            // With no hints, the method falls through to a single default device.
            if (hints.Any())
            {
                // We need to use ConfigurationAPI only when there are multiple devices selected.
                // If we have only one device, we do not need cross chassis support.
                var firstDevice = hints.First();
                // Camera-bus devices, or a multi-device selection whose first device already has a
                // non-CxP session, are narrowed to just the first hint.
                if (firstDevice.BusType == BusType.Camera || (hints.Count() > 1 && InstrumentOperations.DriverOperations.DeviceHasNonCxpSession(firstDevice.Name)))
                {
                    // A single-item sequence keeps the channel count and the memento tied to that
                    // one device.
                    return firstDevice.ToEnumerable();
                }

                // Check if all the devices are part of the external session. ConfigurationAPI will assume they are.
                var matchingExternalSession = GetDevicesMatchingExternalSession(hints);
                // A matching external session decides the device list when found. Otherwise the
                // hints are filtered to the first device's product: hints A and B of product X
                // plus C of product Y yield A and B.
                return matchingExternalSession ?? hints.Where(device => device.ProductIdentifier == firstDevice.ProductIdentifier);
            }

            // Wrapped in a list so callers always get a one-element sequence on this path.
            return new List<IDeviceInformation> { GetDefaultDevice(deviceManager) };
        }

        /// <summary>
        /// Returns the devices named by the first non-empty session resource name among the given
        /// devices, in the session's own order. It returns null when no device has a session or
        /// when any device named by the session is not among the given devices.
        /// </summary>
        private IReadOnlyList<IDeviceInformation> GetDevicesMatchingExternalSession(IEnumerable<IDeviceInformation> devices)
        {
            // Only the first device that reports a non-empty resource name is used. FirstOrDefault
            // yields null when none does.
            var resourceName = devices
                .Select(device => InstrumentOperations.DriverOperations.GetSessionResourceNameForDevice(device.Name))
                .FirstOrDefault(resourceName => !string.IsNullOrEmpty(resourceName));

            // Null tells GetPreferredDevices to fall back to filtering by product identifier.
            if (resourceName == null)
            {
                return null;
            }

            // The resource name is expanded into the device names it covers.
            var devicesFromResourceName = ChannelExpansionUtility.GetDevicesFromResourceName(resourceName);

            var matchingDevices = new List<IDeviceInformation>();
            foreach (var sessionDeviceName in devicesFromResourceName)
            {
                // Names are compared ignoring case under the current culture, so "Dev1" in the
                // resource name matches a device named "dev1".
                var matchingDevice = devices.FirstOrDefault(
                    device => string.Equals(device.Name, sessionDeviceName, StringComparison.CurrentCultureIgnoreCase));

                // One unmatched session device rejects the whole session rather than returning a
                // partial list.
                if (matchingDevice == null)
                {
                    return null;
                }
                
                // Entries are added per session name, so a name repeated in the resource name
                // would add the same device twice.
                matchingDevices.Add(matchingDevice);
            }

            // Non-null here, and empty only if the resource name expanded to no device names.
            return matchingDevices;
        }
        #endregion

        #region Exception Handling
        /// <inheritdoc />
        protected override IExceptionTranslator GetCustomExceptionTranslator()
        {
            // No custom translator is supplied; this null is what the debug error strategy
            // receives.
            return null;
        }
        #endregion

        #region ChannelData
        /// <summary>
        /// Returns the expression or source string for this channel.
        /// </summary>
        private static string GetChannelSourceString(BaseChannel channel)
        {
            // Hardware channels are tested first, then math, then FFT channels, and the first type
            // that matches decides the string.
            Verifier.VerifyArgumentIsNotNull(channel, nameof(channel));
            if (channel is IHardwareChannel)
            {
                // A hardware channel reports its configured source.
                return channel.Source.CurrentValue;
            }
            else if (channel is MathChannel)
            {
                // A math channel reports its expression indicator string.
                return ((MathChannel)channel).TierOneIndicatorString.CurrentValue;
            }
            else if (channel is FFTChannel)
            {
                // An FFT channel reports the time-domain source it transforms.
                return ((FFTChannel)channel).TimeDomainSource.CurrentValueAsString;
            }
            else
            {
                // Any other channel type gives an empty source string.
                return string.Empty;
            }
        }

        /// <summary>
        /// Create the waveform annotation to be added to the data items.
        /// </summary>
        private static KeyValuePair<AnnotationKey, string> CreateWaveformHeaderAnnotation(string waveformHeader)
        {
            // Throws on a null or empty header.
            Verifier.VerifyArgumentIsNotNullOrEmpty(waveformHeader, nameof(waveformHeader));
            // The parent name joins the oscilloscope label, the framework's group separator and
            // the header, so every scope item nests under one oscilloscope group.
            return new KeyValuePair<AnnotationKey, string>(
                AnnotationKey.ParentName,
                Strings.Oscilloscope + InstrumentFramework.Resources.Strings.DataCaptureGroupNameSeparator + waveformHeader);
        }

        /// <summary>
        /// Get the relative waveform that will be captured for data capture based on the acquisition mode.
        /// <remarks>
        /// When the acquisition type is PeakDetect we want to capture the listed waveform as blended rows for Min and Max.
        /// We set the data as the average of the minimum and maximum represented by the interval.
        /// This results in the min and max values being represented as the interval above and below the resulting data point.
        /// It is too messy on the plot to display two rows per channel when we are not so worried about the data here.
        /// </remarks>
        /// </summary>
        private static RelativeWaveform<double> GetRelativeWaveformForExport(RelativeWaveform<double> relativeWaveform, AcquisitionMode acquisitionMode)
        {
            // The argument is checked before the mode, so null throws even for non-peak-detect
            // modes.
            Verifier.VerifyArgumentIsNotNull(relativeWaveform, nameof(relativeWaveform));
            if (acquisitionMode != AcquisitionMode.PeakDetect)
            {
                // Non-peak-detect waveforms are exported unchanged as the same instance.
                return relativeWaveform;
            }

            // The raw waveform data is read as peak-detect entries, each carrying a minimum,
            // maximum and average.
            var peakDetectData = new PeakDetectDataCollection(relativeWaveform.GetData());
            var waveformData = new double[peakDetectData.Length];

            for (var i = 0; i < peakDetectData.Length; i++)
            {
                // Each exported point is the entry's average, so a minimum of 1.0 and a maximum of
                // 3.0 export as 2.0.
                waveformData[i] = peakDetectData[i].Average;
            }

            // Timing comes from the source waveform, so the averaged, minimum and maximum rows
            // share one time base.
            return CreateRelativeWaveformForPeakDetectExport(waveformData, relativeWaveform.StartTime, relativeWaveform.SampleInterval);
        }

        /// <summary>
        /// Builds a waveform from plain samples, carrying time on a spectrum's axis: the start time
        /// goes into StartFrequency and the spacing into FrequencyIncrement.
        /// </summary>
        private static RelativeWaveform<double> CreateRelativeWaveformForPeakDetectExport(double[] samples, double startTime, double sampleInterval)
        {
            Verifier.VerifyArgumentIsNotNull(samples, nameof(samples));
            var peakDetectWaveformData = Spectrum<double>.FromArray1D(samples);
            peakDetectWaveformData.StartFrequency = startTime;
            // The spacing is twice the source interval, so a 1e-6 s sample interval becomes 2e-6 s
            // between exported points.
            peakDetectWaveformData.FrequencyIncrement = sampleInterval * 2;

            return new RelativeWaveform<double>(peakDetectWaveformData, 0);
        }

        /// <summary>
        /// Create two waveforms one each for minimum and maximum and add it as relative waveform data items to the data items.
        /// </summary>
        private static void CreatePeakDetectWaveforms(IList<IDataItem> dataItems, string waveformSource, RelativeWaveform<double> relativeWaveform, AcquisitionMode acquisitionMode)
        {
            // All three arguments are checked before the mode test, so invalid input throws even
            // when nothing would be added.
            Verifier.VerifyArgumentIsNotNull(dataItems, nameof(dataItems));
            Verifier.VerifyArgumentIsNotNullOrEmpty(waveformSource, nameof(waveformSource));
            Verifier.VerifyArgumentIsNotNull(relativeWaveform, nameof(relativeWaveform));

            if (acquisitionMode != AcquisitionMode.PeakDetect)
            {
                // Only peak-detect acquisitions produce separate minimum and maximum rows.
                return;
            }

            // Reads the original waveform, not the averaged export built by
            // GetRelativeWaveformForExport.
            var peakDetectData = new PeakDetectDataCollection(relativeWaveform.GetData());

            var minimums = new double[peakDetectData.Length];
            var maximums = new double[peakDetectData.Length];
            // Minimum and maximum arrays are filled at the same index, so the two rows line up
            // point for point.
            for (var i = 0; i < peakDetectData.Length; i++)
            {
                minimums[i] = peakDetectData[i].Minimum;
                maximums[i] = peakDetectData[i].Maximum;
            }

            // Uses the same start time and doubled spacing as the averaged row, so all three rows
            // align in time.
            var minimumRelativeWaveform = CreateRelativeWaveformForPeakDetectExport(minimums, relativeWaveform.StartTime, relativeWaveform.SampleInterval);

            // The row name is the source name followed by a space and the localized minimums
            // label.
            var minimumsDataItem = new RelativeWaveformDataItem(waveformSource + " " + Strings.Minimums, minimumRelativeWaveform)
            {
                Format = DataCaptureUtilities.RawDoubleValueFormat
            };
            // Added to the caller's list, which CollectChannelData holds back until all channels
            // are done.
            dataItems.Add(minimumsDataItem);

            var maximumRelativeWaveform = CreateRelativeWaveformForPeakDetectExport(maximums, relativeWaveform.StartTime, relativeWaveform.SampleInterval);

            // The maximums row follows the same naming pattern with the maximums label.
            var maximumsDataItem = new RelativeWaveformDataItem(waveformSource + " " + Strings.Maximums, maximumRelativeWaveform)
            {
                Format = DataCaptureUtilities.RawDoubleValueFormat
            };
            dataItems.Add(maximumsDataItem);
        }

        /// <summary>
        /// Adds peak detect relative waveform data items to the data items.
        /// </summary>
        /// <param name="peakdetectWaveformDataItems">Peak detect data items waveforms</param>
        /// <param name="dataItems">Collection of data items.</param>
        /// <param name="scopeDataGroupIdentifier">DataGroupHeader for grouping wavefroms.</param>
        /// <param name="scopeMetaDataHeaderGroupIdentifier">DataGroupHeader for grouping wavefroms.</param>
        private void AddPeakDetectWaveformDataItems(IList<IDataItem> peakdetectWaveformDataItems, IList<IDataItem> dataItems, string scopeDataGroupIdentifier, string scopeMetaDataHeaderGroupIdentifier)
        {
            // The annotation pairs are built once and shared by every peak-detect item.
            Verifier.VerifyArgumentIsNotNull(dataItems, nameof(dataItems));
            Verifier.VerifyArgumentIsNotNull(peakdetectWaveformDataItems, nameof(peakdetectWaveformDataItems));
            // The header is the waveform capture header plus the peak-detect label, so these rows
            // form their own group under the oscilloscope parent.
            var scopePeakDetectWaveformHeaderAnnotation = CreateWaveformHeaderAnnotation(Strings.WaveformDataCaptureHeader + " " + Strings.PeakDetectData);
            // The data name and metadata group ids match the regular time-domain waveforms,
            // linking peak-detect rows to the same data and metadata grouping.
            var scopeWaveformDataGroupIdAnnotation = new KeyValuePair<AnnotationKey, string>(AnnotationKey.DataNameIdentifier, scopeDataGroupIdentifier);
            var scopeWaveformMetaDataGroupIdAnnotation = new KeyValuePair<AnnotationKey, string>(AnnotationKey.GroupName, scopeMetaDataHeaderGroupIdentifier);
            // Items are appended in the order they were produced, minimums before maximums for
            // each channel.
            foreach (var peakdetectWaveformDataItem in peakdetectWaveformDataItems)
            {
                peakdetectWaveformDataItem.Annotations.Add(scopePeakDetectWaveformHeaderAnnotation);
                peakdetectWaveformDataItem.Annotations.Add(scopeWaveformDataGroupIdAnnotation);
                peakdetectWaveformDataItem.Annotations.Add(scopeWaveformMetaDataGroupIdAnnotation);
                dataItems.Add(peakdetectWaveformDataItem);
            }
        }

        /// <summary>
        /// Add measurement data items to the data items.
        /// </summary>
        private void AddMeasurementDataItems(IDictionary<BaseChannel, List<Measurement>> measurementDataDictionary, IList<IDataItem> dataItems)
        {
            // All measurement items nest under a single oscilloscope-level measurements group.
            var scopeMeasurementsHeaderAnnotation = new KeyValuePair<AnnotationKey, string>(
            AnnotationKey.ParentName,
            Strings.Oscilloscope + InstrumentFramework.Resources.Strings.DataCaptureGroupNameSeparator + Strings.Measurements);
            // The localized measurements label doubles as the group id passed to every statistics
            // item.
            var scopeMeasurementsGroupId = Strings.Measurements;

            // The statistics header item goes in before any channel's rows.
            DataCaptureUtilities.CreateAndAddStatisticsHeadersDataItem(scopeMeasurementsHeaderAnnotation, dataItems, scopeMeasurementsGroupId);
            foreach (var channelMeasurementsPair in measurementDataDictionary)
            {
                var channel = channelMeasurementsPair.Key;
                // Each channel's source string labels its statistics rows; for an FFT channel this
                // is its time-domain source.
                var waveformSource = GetChannelSourceString(channel);
                foreach (var measurement in channelMeasurementsPair.Value)
                {
                    // One statistics item is added per measurement, using the duplicated
                    // measurement's name and statistics.
                    DataCaptureUtilities.CreateAndAddStatisticsDataItem(
                        channel,
                        waveformSource,
                        scopeMeasurementsHeaderAnnotation,
                        measurement.Name,
                        measurement.Statistics,
                        dataItems,
                        scopeMeasurementsGroupId);
                }
            }
        }

        /// <summary>
        /// Time-domain waveforms go in first, one per enabled channel. Peak-detect rows follow
        /// after all channels, then FFT spectra, then measurement statistics. Measurements from
        /// both channel kinds are gathered into one dictionary and written at the end.
        /// </summary>
        private void CollectChannelData(IList<IDataItem> dataItems)
        {
            // Keyed by channel, so each channel contributes at most one list of measurement
            // copies.
            var measurementDataDictionary = new Dictionary<BaseChannel, List<Measurement>>();
            var peakdetectWaveformDataItems = new List<IDataItem>();

            var scopeWaveformHeaderAnnotation = CreateWaveformHeaderAnnotation(Strings.WaveformDataCaptureHeader);
            var scopeWaveformDataGroupIdentifier = Strings.WaveformDataCaptureHeader;
            var scopeWaveformMetaDataHeaderGroupIdentifier = _scopeMetadataHeaderGroupIdForDataCapture;

            // Only channels that implement ITimeDomainChannel are visited here; FFT channels are
            // handled later through the memento's FFT list.
            foreach (var scopeChannel in Memento.Channels.OfType<ITimeDomainChannel>())
            {
                if (scopeChannel != null && scopeChannel.Enabled.CurrentValue)
                {
                    var channel = (BaseChannel)scopeChannel;
                    var waveformSource = GetChannelSourceString(channel);
                    // The waveform attribute is duplicated before its value is read, so the
                    // exported samples come from a copy rather than the live attribute.
                    var relativeWaveform = ((IRelativeWaveformAttribute<double>)scopeChannel.Waveform.Duplicate()).CurrentValue;
                    // The acquisition mode is read from the live attribute, not the duplicate.
                    var acquisitionMode = ((IRelativeWaveformAttribute<double>)scopeChannel.Waveform).AcquisitionMode;

                    // The item name combines the channel alias and source through the shared
                    // helper. For peak detect, the data is the averaged waveform rather than the
                    // raw entries.
                    var scopeWaveformDataItem = new RelativeWaveformDataItem(
                        DataCaptureUtilities.CreateUniqueChannelSourceName(channel.Alias.CurrentValue, waveformSource),
                        GetRelativeWaveformForExport(relativeWaveform, acquisitionMode))
                        {
                            Format = DataCaptureUtilities.RawDoubleValueFormat,
                        };

                    scopeWaveformDataItem.Annotations.Add(scopeWaveformHeaderAnnotation);
                    // The DataNameIdentifier groups all time-domain, peak-detect and FFT items
                    // under the waveform capture header.
                    scopeWaveformDataItem.Annotations.Add(new KeyValuePair<AnnotationKey, string>(
                        AnnotationKey.DataNameIdentifier,
                        scopeWaveformDataGroupIdentifier));

                    // The GroupName ties this item to the time-domain metadata group.
                    scopeWaveformDataItem.Annotations.Add(new KeyValuePair<AnnotationKey, string>(
                        AnnotationKey.GroupName,
                        scopeWaveformMetaDataHeaderGroupIdentifier));
                    // Same unique name as the main item, so the minimum and maximum rows start
                    // with this channel's waveform name.
                    var scopeWaveformSourceName = DataCaptureUtilities.CreateUniqueChannelSourceName(
                        channel.Alias.CurrentValue,
                        waveformSource);

                    // Capture Peak Detect acquisition mode data.
                    CreatePeakDetectWaveforms(peakdetectWaveformDataItems, scopeWaveformSourceName, relativeWaveform, acquisitionMode);

                    // Measuremnts should only be captured if they are enabled.
                    var measurements = ((IScopeChannel)scopeChannel).MeasurementCollection.Measurements.Where(measurement => measurement.Statistics.Enabled.CurrentValue);

                    if (measurements.Any())
                    {
                        var measurementList = new List<Measurement>();
                        foreach (var measurement in measurements)
                        {
                            // Each measurement is duplicated, so later changes to the live
                            // measurement do not affect what is exported.
                            var statisticalMeasurement = measurement.Duplicate();
                            measurementList.Add(statisticalMeasurement);
                        }

                        if (measurementList.Any())
                        {
                            // The indexer overwrites any earlier entry for the same channel.
                            measurementDataDictionary[channel] = measurementList;
                        }
                    }

                    // Each channel's waveform is added after its peak-detect rows are built, but
                    // those rows wait in a separate list until the loop ends.
                    dataItems.Add(scopeWaveformDataItem);
                }
            }

            // If we have any Peak Detect waveforms, then we want to add them to the dataItems collection now, before collecting
            // Measurement data.
            if (peakdetectWaveformDataItems.Any())
            {
                // The peak-detect rows reuse the time-domain data and metadata group ids.
                AddPeakDetectWaveformDataItems(
                   peakdetectWaveformDataItems,
                   dataItems,
                   scopeWaveformDataGroupIdentifier,
                   scopeWaveformMetaDataHeaderGroupIdentifier);
            }

            // FFT spectra use the same header and data group id as the time-domain waveforms but
            // their own metadata group id. Their measurements go into the same dictionary.
            CollectFFTChannelsDataAndMeasurements(dataItems, measurementDataDictionary, scopeWaveformHeaderAnnotation, scopeWaveformDataGroupIdentifier, _scopeFFTMetadataHeaderGroupIdForDataCapture);

            // The statistics header and rows are added only when at least one enabled channel has
            // an enabled measurement.
            if (measurementDataDictionary.Any())
            {
                AddMeasurementDataItems(measurementDataDictionary, dataItems);
            }
        }

        private void CollectFFTChannelsDataAndMeasurements(
            IList<IDataItem> dataItems,
            IDictionary<BaseChannel, List<Measurement>> measurementDataDictionary,
            KeyValuePair<AnnotationKey, string> headerAnnotation,
            string dataGroupIdentifier,
            string metaDataHeaderGroupId)
        {
            // Iterates the memento's FFT channels rather than filtering Memento.Channels by type.
            var fftChannels = Memento.GetFFTChannels();
            foreach (var fftScopeChannel in fftChannels)
            {
                if (fftScopeChannel.Enabled.CurrentValue)
                {
                    // Start and RBW come from the shared frequency-domain graph settings, so every
                    // FFT channel is exported with the same frequency start and spacing.
                    var frequencyDomainGraphSettings = Memento.FrequencyDomainGraphSettings;
                    // The spectrum attribute is duplicated before its value is read, as with the
                    // time-domain waveforms.
                    var spectrum = fftScopeChannel.Waveform.Duplicate();

                    // The name is the unique alias and time-domain source name, followed by a
                    // space and the current FFT units text.
                    var scopeFFTWaveformDataItem = new SpectrumDataItem(
                        DataCaptureUtilities.CreateUniqueChannelSourceName(((BaseChannel)fftScopeChannel).Alias.CurrentValue,
                            fftScopeChannel.TimeDomainSource.CurrentValueAsString) + " " + frequencyDomainGraphSettings.FFTUnits.CurrentValueAsString,
                        spectrum.CurrentValue,
                        frequencyDomainGraphSettings.Start.CurrentValue,
                        frequencyDomainGraphSettings.RBW.CurrentValue)
                    {
                        Format = DataCaptureUtilities.RawDoubleValueFormat
                    };

                    // The header for the Scope.
                    scopeFFTWaveformDataItem.Annotations.Add(headerAnnotation);

                    // Annotation to identify the data
                    scopeFFTWaveformDataItem.Annotations.Add(new KeyValuePair<AnnotationKey, string>(
                        AnnotationKey.DataNameIdentifier,
                        dataGroupIdentifier));

                    // The FFT metadata group id keeps spectrum metadata separate from time-domain
                    // metadata.
                    scopeFFTWaveformDataItem.Annotations.Add(new KeyValuePair<AnnotationKey, string>(
                        AnnotationKey.GroupName,
                        metaDataHeaderGroupId));
                    // Spectra are added right after the time-domain and peak-detect items, ahead
                    // of any measurements.
                    dataItems.Add(scopeFFTWaveformDataItem);

                    // For export speform, only export measurements which are enabled
                    var measurements = fftScopeChannel.MeasurementCollection.Measurements.Where(measurement => measurement.Statistics.Enabled.CurrentValue);
                    // As in the time-domain pass, only measurements with enabled statistics are
                    // duplicated and kept.
                    if (measurements.Any())
                    {
                        var measurementList = new List<Measurement>();
                        foreach (var mesurement in measurements)
                        {
                            var statisticalMeasurement = mesurement.Duplicate();
                            measurementList.Add(statisticalMeasurement);
                        }

                        if (measurementList.Any())
                        {
                            // FFT channels act as dictionary keys next to the time-domain
                            // channels, so AddMeasurementDataItems writes both kinds in one block.
                            measurementDataDictionary[fftScopeChannel] = measurementList;
                        }
                    }
                }
            }
        }

        #endregion
    }
}
