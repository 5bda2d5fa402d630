using NationalInstruments.InstrumentFramework.Debug;
using NationalInstruments.InstrumentFramework.Scope.Triggers;
using NationalInstruments.InstrumentFramework.Scope.Triggers.Internal;
using System;

namespace NationalInstruments.InstrumentFramework.Scope
{
    /// <summary>
    /// Performs all read and write operations involving supported hardware.
    /// </summary>
    public interface IDriverOperations : NationalInstruments.InstrumentFramework.IDriverOperations, NationalInstruments.InstrumentFramework.Debug.IDriverOperations, ISynchronizationOperations<Event>
    {
        /// <summary>
        /// Initializes the specified driver.
        /// </summary>
        /// <param name="deviceIdInfo">The device identifiers.</param>
        /// <param name="sessionType">The session Type.</param>
        void CreateSessionForDevice(
            DeviceIdentificationInformation deviceIdInfo,
            SessionType sessionType);

        /// <summary>
        /// Check if driver session with given identifiers available.
        /// </summary>
        /// <param name="deviceName">Device name to check</param>
        bool IsSessionAvailable(string deviceName);

        /// <summary>
        /// Automatically sets up the driver to match the input signal.
        /// </summary>
        void AutoSetup();

        /// <summary>Reads data from the device.</summary>
        /// <param name="channelNames">Comma-separated list of names of channels to read.</param>
        /// <param name="numberOfSamples">Number of samples to read on each channel.</param>
        /// <param name="desiredNumberOfSamplesForThumbnail">Desired number of points that should be read for thumbnails.</param>
        /// <param name="fetchedWaveforms">Output waveforms read back from the scope.</param>
        /// <param name="thumbnailWaveforms">Thumbnail waveforms read back from the scope, if any.</param>
        /// <param name="wasAutoTriggered">Indicates whether the acquisition was auto-triggered.</param>
        void Read(
            string channelNames,
            long numberOfSamples,
            long desiredNumberOfSamplesForThumbnail,
            out NationalInstruments.InstrumentFramework.Scope.IFetchedWaveform[] fetchedWaveforms,
            out NationalInstruments.InstrumentFramework.Scope.IFetchedWaveform[] thumbnailWaveforms,
            out bool wasAutoTriggered);

        /// <summary>
        /// Returns the vertical capabilities of the specified channel.
        /// </summary>
        /// <param name="channelName"> Physical name of the channel to query vertical capabilities of.</param>
        /// <returns>Vertical capabilities of the specified channel.</returns>
        NationalInstruments.InstrumentFramework.Scope.IVerticalCapabilities QueryVerticalCapabilities(string channelName);

        /// <summary>
        /// Returns the vertical capabilities of the specified channel based on the given impedance and coupling.
        /// </summary>
        /// <param name="inputImpedance">Input impedance of the channel to query vertical capabilities for.</param>
        /// <param name="coupling">Coupling of the channel to query vertica lcapabilities for.</param>
        /// <returns>Vertical capabilities of the specified channel with the given impedance and coupling.</returns>
        NationalInstruments.InstrumentFramework.Scope.IVerticalCapabilities GetVerticalCapabilitiesForConfiguration(
          InputImpedance inputImpedance,
          ChannelCoupling coupling);

        /// <summary>Gets the vertical settings for the specified channel.</summary>
        /// <param name="channelName">Name of the channel to query vertically.</param>
        /// <param name="impedance">Impedance to set.</param>
        /// <param name="bandwidth">Bandwidth to set.</param>
        /// <param name="verticalRange">Range to set.</param>
        /// <param name="verticalOffset">Offset to set.</param>
        /// <param name="verticalCoupling">Coupling to set.</param>
        /// <param name="probeAttenuation">Probe attenuation to set.</param>
        /// <param name="enabled">Whether to set the enable status.</param>
        void QueryVertical(
            string channelName,
            out NationalInstruments.InstrumentFramework.Scope.InputImpedance impedance,
            out double bandwidth,
            out NationalInstruments.InstrumentFramework.Scope.IVerticalRange verticalRange,
            out double verticalOffset,
            out NationalInstruments.InstrumentFramework.Scope.ChannelCoupling verticalCoupling,
            out double probeAttenuation,
            out bool enabled);

        /// <summary> Configures the vertical settings for the specified channel.</summary>
        /// <param name="channelName">Name of the channel to configure vertically.</param>
        /// <param name="impedance">Impedance to set.</param>
        /// <param name="bandwidth">Bandwidth to set.</param>
        /// <param name="verticalRange">Range to set.</param>
        /// <param name="verticalOffset">Offset to set.</param>
        /// <param name="verticalCoupling">Coupling to set.</param>
        /// <param name="probeAttenuation">Probe attenuation to set.</param>
        /// <param name="enabled">Whether to set the enable status.</param>
        void ConfigureVertical(
            string channelName,
            NationalInstruments.InstrumentFramework.Scope.InputImpedance impedance,
            double bandwidth,
            NationalInstruments.InstrumentFramework.Scope.IVerticalRange verticalRange,
            double verticalOffset,
            NationalInstruments.InstrumentFramework.Scope.ChannelCoupling verticalCoupling,
            double probeAttenuation,
            bool enabled);

        /// <summary>Gets the timing configuration.</summary>
        /// <param name="desiredSampleRate">Desired sample rate in Hz.</param>
        /// <param name="actualSampleRate">Actual sample rate in Hz.</param>
        /// <param name="desiredRecordLength">Desired record length.</param>
        /// <param name="actualRecordLength">Actual record length.</param>
        /// <param name="acquisitionMode">Indicates whether the driver should acquire a single record or multiple records within one acquisition.</param>
        /// <param name="samplingMode">Sampling mode to use when capturing a waveform.</param>
        void QueryTiming(
            out double desiredSampleRate,
            out double actualSampleRate,
            out int desiredRecordLength,
            out int actualRecordLength,
            out AcquisitionMode acquisitionMode,
            out SamplingMode samplingMode);

        /// <summary>Gets the RIS configuration.</summary>
        /// <param name="risAverages">Indicates whether the driver should use a number of RIS averages.</param>
        void QueryRIS(
            out long risAverages);

        /// <summary>Configures the timing settings.</summary>
        /// <param name="desiredSampleRate">Desired sample rate in Hz.</param>
        /// <param name="desiredRecordLength">Desired record length.</param>
        /// <param name="acquisitionMode">Indicates whether the driver should acquire a single record or multiple records within one acquisition.</param>
        /// <param name="samplingMode">Sampling mode to use when capturing a waveform.</param>
        void ConfigureTiming(
            double desiredSampleRate,
            int desiredRecordLength,
            NationalInstruments.InstrumentFramework.Scope.AcquisitionMode acquisitionMode,
            NationalInstruments.InstrumentFramework.Scope.SamplingMode samplingMode);

        /// <summary>Configures the RIS settings.</summary>
        /// <param name="risAverages">Indicates whether the driver should use a number of RIS averages.</param>
        void ConfigureRIS(
            long risAverages);

        /// <summary>Gets whether auto-triggering is enabled.</summary>
        /// <param name="autoTriggerEnabled">Whether to enable auto-triggering.</param>
        void QueryAutoTrigger(
            out bool autoTriggerEnabled);

        /// <summary>
        /// Queries the specified trigger type.
        /// </summary>
        /// <param name="triggerType">Trigger type to query.</param>
        void QueryTriggerType(
            out TriggerType triggerType);

        /// <summary>
        /// Queries the specified trigger source.
        /// </summary>
        /// <param name="triggerSource">Trigger source to query.</param>
        void QueryTriggerSource(
            out String triggerSource);

        /// <summary>
        /// Queries the trigger level.
        /// </summary>
        /// <param name="level">Level at which to trigger acquisition.</param>
        void QueryTriggerLevel(
            out double level);

        /// <summary>
        /// Queries the glitch settings.
        /// </summary>
        /// <param name="glitchCondition">Whether to trigger on a glitch that is narrower or wider than a set width.</param>
        /// <param name="glitchPolarity">Triggering polarity of the glitch.</param>
        /// <param name="glitchWidth">Triggering width of the glitch in seconds.</param>
        void QueryTriggerGlitch(
            out TriggerGlitchCondition glitchCondition,
            out TriggerPolarity glitchPolarity,
            out double glitchWidth);

        /// <summary>
        /// Queries the trigger hysteresis level.
        /// </summary>
        /// <param name="hysteresis">Hysteresis that specifies over what range of values the device invalidates a previously detected trigger.</param>
        void QueryTriggerHysteresis(
            out double hysteresis);

        /// <summary>
        /// Queries the trigger edge.
        /// </summary>
        /// <param name="edge">Edge to trigger on.</param>
        void QueryTriggerEdge(
            out TriggerEdge edge);

        /// <summary>
        /// Queries the trigger coupling.
        /// </summary>
        /// <param name="triggerCoupling">Coupling to set </param>
        void QueryTriggerCoupling(
            out NationalInstruments.InstrumentFramework.Scope.Triggers.TriggerCoupling triggerCoupling);

        /// <summary>
        /// Queries the external trigger impedance.
        /// </summary>
        /// <param name="impedance">Impedance to set.</param>
        void QueryExternalTriggerImpedance(
            out InputImpedance impedance);

        /// <summary>
        /// Queries the trigger reference clock source.
        /// </summary>
        /// <returns>Sample clock source.</returns>
        String QueryReferenceClockSource();

        /// <summary>
        /// Queries whether the hardware driver has enough data for multiple records.
        /// </summary>
        /// <returns>True if the hardware driver will record multiple records; false otherwise.</returns>
        bool QueryIsAcquisitionMultiRecord();

        /// <summary>
        /// Gets the trigger delay time in seconds.
        /// </summary>
        /// <param name="delayTime">The post trigger delay time in seconds.</param>
        void QueryTriggerDelayTime(out double delayTime);

        /// <summary>
        /// Queries the runt threshold configuration.
        /// </summary>
        /// <param name="runtPolarity">Polarity of the runt pulse used to trigger the oscilloscope.</param>
        /// <param name="runtLowThreshold">Low threshold in Volts for the runt pulse that may trigger the scope.</param>
        /// <param name="runtHighThreshold">High threshold in Volts for the runt pulse that may trigger the scope.</param>
        void QueryTriggerRunt(out TriggerPolarity runtPolarity,
            out double runtLowThreshold,
            out double runtHighThreshold);

        /// <summary>
        /// Queries the width trigger type configuration.
        /// </summary>
        /// <param name="widthCondition">Condition of the width used to trigger the oscilloscope.</param>
        /// <param name="widthPolarity">Polarity of the width used to trigger the oscilloscope.</param>
        /// <param name="widthLowThreshold">Low Threshold of the width used to trigger the oscilloscope.</param>
        /// <param name="widthHighThreshold">High Threshold of the width used to trigger the oscilloscope.</param>
        void QueryTriggerWidth(out TriggerWidthCondition widthCondition, out TriggerPolarity widthPolarity, out double widthLowThreshold, out double widthHighThreshold);

        /// <summary>
        /// Queries the window trigger configuration.
        /// </summary>
        /// <param name="windowMode">High and low window configuration that may trigger the oscilloscope.</param>
        /// <param name="windowLowLevel">Lower trigger level used in hysteresis triggering mode.</param>
        /// <param name="windowHighLevel">Upper trigger level used in hysteresis triggering mode.</param>
        void QueryTriggerWindow(out TriggerWindowCondition windowMode, out double windowLowLevel, out double windowHighLevel);
        
        /// <summary>
        /// Gets the position at which the acquisition is at the middle of the (acquisition time - pre-trigger time) percent about the delay.
        /// </summary>
        /// <param name="referencePosition">The position of the reference point as a percentage of the total acquisition </param>
        void QueryReferencePosition(out double referencePosition);

        /// <summary>
        /// Configures whether auto-triggering is enabled.
        /// </summary>
        /// <param name="autoTriggerEnabled">Whether to enable auto-triggering.</param>
        void ConfigureAutoTrigger(bool autoTriggerEnabled);

        /// <summary>
        /// Configures the specified trigger type.
        /// </summary>
        /// <param name="triggerType">Trigger type to configure.</param>
        void ConfigureTriggerType(TriggerType triggerType);

        /// <summary>
        /// Configures the specified trigger source.
        /// </summary>
        /// <param name="triggerSource">Trigger source to configure.</param>
        void ConfigureTriggerSource(String triggerSource);

        /// <summary>
        /// Sets the trigger level.
        /// </summary>
        /// <param name="level">Level at which to trigger acquisition.</param>
        void ConfigureTriggerLevel(double level);

        /// <summary>
        /// Sets the glitch settings.
        /// </summary>
        /// <param name="glitchCondition">Whether to trigger on a glitch that is narrower or wider than a set width.</param>
        /// <param name="glitchPolarity">Triggering polarity of the glitch.</param>
        /// <param name="glitchWidth">Triggering width of the glitch in seconds.</param>
        void ConfigureTriggerGlitch(TriggerGlitchCondition glitchCondition, TriggerPolarity glitchPolarity, double glitchWidth);

        /// <summary>
        /// Configures the trigger hysteresis level.
        /// </summary>
        /// <param name="hysteresis">Hysteresis that specifies over what range of values the device invalidates a previously detected trigger.</param>
        void ConfigureTriggerHysteresis(double hysteresis);

        /// <summary>
        /// Sets the trigger edge.
        /// </summary>
        /// <param name="edge">Edge to trigger on.</param>
        void ConfigureTriggerEdge(TriggerEdge edge);

        /// <summary>
        /// Sets the trigger coupling.
        /// </summary>
        /// <param name="triggerCoupling">Coupling to set.</param>
        void ConfigureTriggerCoupling(NationalInstruments.InstrumentFramework.Scope.Triggers.TriggerCoupling triggerCoupling);

        /// <summary>
        /// Sets the external trigger impedance.
        /// </summary>
        /// <param name="impedance">Impedance to set.</param>
        void ConfigureExternalTriggerImpedance(InputImpedance impedance);

        /// <summary>
        /// Sets the input sample clock source.
        /// </summary>
        /// <param name="inputClockSource">Input clock source to set.</param>
        void ConfigureReferenceClockSource(String inputClockSource);

        /// <summary>
        /// Sets the post trigger delay time.
        /// </summary>
        /// <param name="delayTime">Post trigger delay time in seconds to set.</param>
        void ConfigureTriggerDelayTime(double delayTime);

        /// <summary>
        /// Configures the Runt Threshold.
        /// </summary>
        /// <param name="runtPolarity">Polarity of the runt pulse used to trigger the oscilloscope.</param>
        /// <param name="runtLowThreshold">Low threshold in Volts for the runt pulse that may trigger the scope.</param>
        /// <param name="runtHighThreshold">High threshold in Volts for the runt pulse that may trigger the scope.</param>
        void ConfigureTriggerRunt(TriggerPolarity runtPolarity, double runtLowThreshold, double runtHighThreshold);

        /// <summary>
        /// Configures the width trigger type.
        /// </summary>
        /// <param name="widthCondition">Condition of the width used to trigger the oscilloscope.</param>
        /// <param name="widthPolarity">Polarity of the width used to trigger the oscilloscope.</param>
        /// <param name="widthLowThreshold">Low Threshold of the width used to trigger the oscilloscope.</param>
        /// <param name="widthHighThreshold">High Threshold of the width used to trigger the oscilloscope.</param>
        void ConfigureTriggerWidth(TriggerWidthCondition widthCondition, TriggerPolarity widthPolarity, double widthLowThreshold, double widthHighThreshold);

        /// <summary>
        /// Configures the window trigger.
        /// </summary>
        /// <param name="windowMode">High and low window configuration that may trigger the oscilloscope.</param>
        /// <param name="windowLowLevel">Lower trigger level used in hysteresis triggering mode.</param>
        /// <param name="windowHighLevel">Upper trigger level used in hysteresis triggering mode.</param>
        void ConfigureTriggerWindow(TriggerWindowCondition windowMode, double windowLowLevel, double windowHighLevel);

        /// <summary>
        /// Sets the position at which the Reference Position is relative to (-pre-trigger).
        /// </summary>
        /// <param name="referencePosition">Reference position to set.</param>
        void ConfigureReferencePosition(double referencePosition);

        /// <summary>
        /// Configure the device with default fetch settings.
        /// </summary>
        void ConfigureDefaultFetchSettings();

        /// <summary>
        /// Use software to generate trigger and complete acquisition with trigger.
        /// </summary>
        void ForceTrigger();

        /// <summary>
        /// Validate an existing session for the current device and use the shared session if found.
        /// </summary>
        void ValidateExistingSession();

        /// <summary>
        /// Sets up the device to start the Probe compensation signal on the specified channels.
        /// </summary>
        void StartProbeCompensationSignal();

        /// <summary>
        /// Sets up the device to stop the Probe compensation signal on the specified channels.
        /// </summary>
        void StopProbeCompensationSignal();

        /// <summary>
        /// Determines whether this device has a non-CXP session.
        /// </summary>
        /// <param name="deviceName">The device name.</param>
        /// <returns>Indicate whether the device has a non-CXP session or not.</returns>
        bool DeviceHasNonCxpSession(string deviceName);

        /// <summary>
        /// Gets the session resource name for device name.
        /// </summary>
        /// <param name="deviceName">The device Name.</param>
        /// <returns>The resource name.</returns>
        string GetSessionResourceNameForDevice(string deviceName);
    }
}
