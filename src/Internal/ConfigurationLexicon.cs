using Newtonsoft.Json.Linq;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Maps each saved setting to the string key under which it is written to and read from the
    /// JSON configuration. The key strings are part of the saved file format, so changing one stops
    /// older saved configurations from restoring that setting.
    /// </summary>
    internal sealed class ConfigurationLexicon : BaseConfigurationLexicon
    {
        /// <summary>
        /// Doubles as the instrument category name returned by InstrumentCategory, so changing it
        /// renames the category and the saved data it keys.
        /// </summary>
        private const string InstrumentCategoryKey = "Oscilloscope";
        /// <summary>
        /// Each constant below is the literal JSON key; the public property of the same name
        /// exposes it to callers so the strings stay in one place.
        /// </summary>
        private const string VoltsPerDivKey = "Volts Per Division";
        private const string VerticalOffsetKey = "Vertical Offset";
        private const string VerticalPositionKey = "Vertical Position";
        private const string VerticalCouplingKey = "Vertical Coupling";
        private const string InputImpedanceKey = "Input Impedance";
        private const string BandwidthKey = "Bandwidth";
        /// <summary>
        /// Unlike most keys here this one has no spaces, so keys must be copied exactly rather than
        /// derived from property names.
        /// </summary>
        private const string DesiredInterpolationModeKey = "DesiredInterpolationMode";
        private const string SelectedProbeAttenuationKey = "Selected Probe Attenuation";
        private const string ProbeAttenuationKey = "Probe Attenuation";
        private const string TimePerDivKey = "Time Per Division";
        private const string DataDisplayModeKey = "Data Display Mode";
        private const string FetchedAcquisitionTimeKey = "Fetched Acquisition Time";
        private const string TimingSettingsManualOverrideKey = "Timing Settings Manual Override";
        private const string UseManualSampleRateKey = "Use Manual Sample Rate";
        private const string UseManualRecordLengthKey = "Use Manual Record Length";
        private const string UseManualRBWKey = "Use Manual RBW";
        private const string ManualSampleRateKey = "Manual Sample Rate";
        private const string ManualRecordLengthKey = "Manual Record Length";
        private const string MainGraphCenterTimeKey = "Main Graph Center Time";
        private const string ExternalReferenceClockSourceKey = "External Reference Clock Source";
        private const string TriggerTimingKey = "Trigger Timing";
        private const string DelayModeKey = "Delay Mode";
        private const string TriggerTimeKey = "Trigger Time";
        private const string DeviceNameKey = "Device Name";
        private const string SelectedChannelNameKey = "Selected Channel Name";       
        private const string SelectedFFTChannelNameKey = "Selected FFT Channel Name";
        /// <summary>
        /// TimeDisplay and FrequencyDisplay have no spaces, while the container keys further down
        /// use spaces, so the two sets are distinct keys.
        /// </summary>
        private const string TimeDisplayKey = "TimeDisplay";
        private const string FrequencyDisplayKey = "FrequencyDisplay";
        private const string FrequencyDomainGraphSettingsKey = "FrequencyDomainGraphSettings";

        /// <summary>
        /// Key of the collection that holds the math channels; the Source A and Source B keys name
        /// the inputs of one math channel within it.
        /// </summary>
        private const string MathChannelsKey = "Math Channels";
        private const string SourceAKey = "Source A";
        private const string SourceBKey = "Source B";
        private const string MathOperationKey = "Math Operation";
        private const string MathIndexKey = "Math Index";

        private const string ManualTimingSettingsKey = "Manual Timing Settings";

        /// <summary>
        /// Key of the FFT channel collection; FFT Source names the input channel of one FFT
        /// channel.
        /// </summary>
        private const string FFTChannelsKey = "FFT Channels";
        private const string FFTSourceKey = "FFT Source";

        /// <summary>
        /// Key of the trigger settings object; the trigger keys that follow name its members.
        /// </summary>
        private const string TriggerKey = "Trigger";

        private const string TriggerModeKey = "Trigger Mode";
        private const string TriggerTypeKey = "Trigger Type";
        private const string TriggerAnalogSourceKey = "Trigger Analog Source";
        private const string TriggerDigitalSourceKey = "Trigger Digital Source";
        private const string TriggerCouplingKey = "Trigger Coupling";
        private const string TriggerEdgeKey = "Trigger Edge";
        private const string TriggerLevelKey = "Trigger Level";
        private const string TriggerGlitchConditionKey = "Trigger Glitch Condition";
        private const string TriggerGlitchWidthKey = "Trigger Glitch Width";
        private const string TriggerHysteresisKey = "Trigger Hysteresis";
        private const string ExternalTriggerInputImpedanceKey = "External Trigger Input Impedance";
        private const string TriggerPolarityKey = "Trigger Polarity";
        /// <summary>
        /// Threshold One and Threshold Two are separate keys, so a saved pair stays tied to its
        /// upper and lower role.
        /// </summary>
        private const string TriggerRuntThresholdOneKey = "Trigger Runt Threshold One";
        private const string TriggerRuntThresholdTwoKey = "Trigger Runt Threshold Two";
        private const string TriggerWidthConditionKey = "Trigger Width Condition";
        private const string TriggerWidthThresholdOneKey = "Trigger Width Threshold One";
        private const string TriggerWidthThresholdTwoKey = "Trigger Width Threshold Two";
        private const string TriggerWindowModeKey = "Trigger Window Mode";
        private const string TriggerWindowLevelOneKey = "Trigger Window Level One";
        private const string TriggerWindowLevelTwoKey = "Trigger Window Level Two";

        /// <summary>
        /// Key of the measurement settings object that groups the reference levels, gating and
        /// high-low method below.
        /// </summary>
        private const string MeasurementSettingsKey = "Measurement Settings";
        private const string MeasurementSettingHighLowMethodKey = "High Low Method";
        private const string MeasurementSettingGatingKey = "Gating";
        /// <summary>
        /// These two keys have no spaces, unlike most measurement setting keys, and must be matched
        /// exactly when reading saved data.
        /// </summary>
        private const string MeasurementSettingCustomGatingPosition1Key = "CustomGatingPosition1";
        private const string MeasurementSettingCustomGatingPosition2Key = "CustomGatingPosition2";
        /// <summary>
        /// Values is a short generic key and is meaningful only inside the measurement settings
        /// object, which keeps it apart from keys elsewhere in the configuration.
        /// </summary>
        private const string MeasurementSettingValuesKey = "Values";
        private const string MeasurementSettingHighReferenceLevelPercentageKey = "High Reference Level Percentage";
        private const string MeasurementSettingMidReferenceLevelPercentageKey = "Mid Reference Level Percentage";
        private const string MeasurementSettingLowReferenceLevelPercentageKey = "Low Reference Level Percentage";
        private const string MeasurementSettingHighReferenceLevelVoltsKey = "High Reference Level Volts";
        private const string MeasurementSettingMidReferenceLevelVoltsKey = "Mid Reference Level Volts";
        private const string MeasurementSettingLowReferenceLevelVoltsKey = "Low Reference Level Volts";

        /// <summary>
        /// Key of the measurement list; Enabled and OtherChannelName are keys of one entry in that
        /// list.
        /// </summary>
        private const string MeasurementsKey = "Measurements";
        /// <summary>
        /// Enabled is a generic key that only has meaning inside a measurement entry.
        /// </summary>
        private const string MeasurementEnabledKey = "Enabled";
        private const string MeasurementOtherChannelNameKey = "OtherChannelName";

        /// <summary>
        /// Stored as Acquisition, without the Settings suffix that the property name carries.
        /// </summary>
        private const string AcquisitionSettingsKey = "Acquisition";
        private const string AcquisitionSettingsSamplingModeKey = "Sampling Mode";
        private const string AcquisitionSettingsRISAveragesKey = "RIS Averages";
        private const string AcquisitionSettingsAcquisitionModeKey = "Acquisition Mode";
        private const string AcquisitionSettingsAveragingModeKey = "Averaging Mode";
        /// <summary>
        /// Stored as Probe Compensation even though the property is named EnableProbeCompensation;
        /// the header checkbox saves and restores its value under this key.
        /// </summary>
        private const string EnableProbeCompensationKey = "Probe Compensation";

        /// <summary>
        /// Keys for the display containers, which are stored apart from the TimeDisplay and
        /// FrequencyDisplay state keys.
        /// </summary>
        private const string TimeDisplayContainerKey = "Time Display Container";
        private const string MeasurementsDisplayContainerKey = "Measurements Display Container";
        private const string FrequencyDisplayContainerKey = "Frequency Display Container";
        private const string MarkersDisplayContainerKey = "Markers Display Container";

        /// <summary>
        /// Key for a channel's drawing order in the graph, saved so layering is restored along with
        /// the other settings.
        /// </summary>
        private const string ChannelZIndexKey = "Channel ZIndex";

        /// <summary>
        /// Gets the name associated with this instrument category.
        /// </summary>
        public override string InstrumentCategory
        {
            // Returns the same string as the category key, so the category name and the stored key
            // cannot drift apart.
            get { return InstrumentCategoryKey; }
        }
        
        /// <summary>
        /// Gets the key used to reference the vertical scale of a channel in a tier two view window.
        /// </summary>
        public string VoltsPerDiv
        {
            get { return VoltsPerDivKey; }
        }

        /// <summary>
        /// Gets the key used to reference the vertical offset of a channel in the main graph.
        /// </summary>
        public string VerticalOffset
        {
            get { return VerticalOffsetKey; }
        }

        /// <summary>
        /// Gets the key used to reference the vertical offset of a channel in the waveform graph thumbnail.
        /// </summary>
        public string VerticalPosition
        {
            get { return VerticalPositionKey; }
        }
        
        /// <summary>
        /// Gets the key used to reference the vertical coupling setting of a channel.
        /// </summary>
        public string VerticalCoupling
        {
            get { return VerticalCouplingKey; }
        }

        /// <summary>
        /// Gets the key used to reference the input impedance setting of a channel.
        /// </summary>
        public string InputImpedance
        {
            get { return InputImpedanceKey; }
        }

        /// <summary>
        /// Gets the key used to reference the bandwidth setting of a channel.
        /// </summary>
        public string Bandwidth
        {
            get { return BandwidthKey; }
        }

        /// <summary>
        /// Gets the key used to reference the desired interpolation mode setting of a channel.
        /// </summary>
        public string DesiredInterpolationMode
        {
            get { return DesiredInterpolationModeKey; }
        }

        /// <summary>
        /// Gets the key used to reference the probe attenuation setting of a channel .
        /// </summary>
        public string SelectedProbeAttenuation
        {
            get { return SelectedProbeAttenuationKey; }
        }

        /// <summary>
        /// Gets the key used to reference probe attenuation setting of a channel.
        /// </summary>
        public string ProbeAttenuation
        {
            get { return ProbeAttenuationKey; }
        }

        /// <summary>
        /// Gets the key used to reference the time per division of the main graph.
        /// </summary>
        public string TimePerDiv
        {
            get { return TimePerDivKey; }
        }
      
        /// <summary>
        /// Gets the key used to reference the sample mode used when displaying acquired data.
        /// </summary>
        public string DataDisplayMode
        {
            get { return DataDisplayModeKey; }
        }
      
        /// <summary>
        /// Gets the key used to reference the acquisition time fetched from the device.
        /// </summary>
        public string FetchedAcquisitionTime
        {
            get { return FetchedAcquisitionTimeKey; }
        }

        /// <summary>
        /// Gets the key used to reference the timing settings of the device override.
        /// </summary>
        public string TimingSettingsManualOverride
        {
            get { return TimingSettingsManualOverrideKey; }
        }

        /// <summary>
        /// Gets the key used to reference the manual override mode of the device sample rate.
        /// </summary>
        public string UseManualSampleRate
        {
            get { return UseManualSampleRateKey; }
        }

        /// <summary>
        /// Gets the key used to reference the manual override mode of the device record length.
        /// </summary>
        public string UseManualRecordLength
        {
            get { return UseManualRecordLengthKey; }
        }
        
        /// <summary>
        /// Gets the key used to reference the manual override mode of the device RBW.
        /// </summary>
        public string UseManualRBW
        {
            get { return UseManualRBWKey; }
        }
        
        /// <summary>
        /// Gets the key used to reference the manual sample rate of the device.
        /// </summary>
        public string ManualSampleRate
        {
            get { return ManualSampleRateKey; }
        }

        /// <summary>
        /// Gets the key used to reference the manual record length of the device.
        /// </summary>
        public string ManualRecordLength
        {
            get { return ManualRecordLengthKey; }
        }

        /// <summary>
        /// Gets the key used to reference the center time of the main graph.
        /// </summary>
        public string MainGraphCenterTime
        {
            get { return MainGraphCenterTimeKey; }
        }

        /// <summary>
        /// Gets the key used to reference the selected external reference freqency source name..
        /// </summary>
        public string ExternalReferenceClockSource
        {
            get { return ExternalReferenceClockSourceKey; }
        }

        /// <summary>
        /// Gets the key used to reference the trigger timing setting.
        /// </summary>
        public string TriggerTiming
        {
            get { return TriggerTimingKey; }
        }

        /// <summary>
        /// Gets the key used to reference the delay mode of the trigger.
        /// </summary>
        public string DelayMode
        {
            get { return DelayModeKey; }
        }

        /// <summary>
        /// Gets the key used to reference the trigger delay.
        /// </summary>
        public string TriggerTime
        {
            get { return TriggerTimeKey; }
        }

        /// <summary>
        /// Gets the key used to reference the device's name.
        /// </summary>
        public string DeviceName
        {
            get { return DeviceNameKey; }
        }

        /// <summary>
        /// Gets the key used to reference the channel for display.
        /// </summary>
        public string SelectedChannelName
        {
            get { return SelectedChannelNameKey; }
        }
        
        /// <summary>
        /// Gets the key used to reference the channel to apply FFT operation.
        /// </summary>
        public string SelectedFFTChannelName
        {
            get { return SelectedFFTChannelNameKey; }
        }

        /// <summary>
        /// Gets the key used to reference the time display state.
        /// </summary>
        public string TimeDisplay
        {
            get { return TimeDisplayKey; }
        }
        
        /// <summary>
        /// Gets the key used to reference the frequency display state.
        /// </summary>
        public string FrequencyDisplay
        {
            get { return FrequencyDisplayKey; }
        }

        /// <summary>
        /// Gets the key used to reference the frequency domain graph settings object.
        /// </summary>
        public string FrequencyDomainGraphSettings
        {
            get { return FrequencyDomainGraphSettingsKey; }
        }

        /// <summary>
        /// Gets the key used to retrieve the math channels in the solution.
        /// </summary>
        public string MathChannels
        {
            get { return MathChannelsKey; }
        }

        /// <summary>
        /// Gets the key used to retreive the name of the source A channel.
        /// </summary>
        public string SourceA
        {
            get { return SourceAKey; }
        }

        /// <summary>
        /// Gets the key used to retreive the name of the source B channel.
        /// </summary>
        public string SourceB
        {
            get { return SourceBKey; }
        }

        /// <summary>
        /// Gets the key used to retrieve the operation of a math channel.
        /// </summary>
        public string MathOperation
        {
            get { return MathOperationKey; }
        }

        /// <summary>
        /// Gets the key used to retrieve the number of a math channel.
        /// </summary>
        public string MathIndex
        {
            get { return MathIndexKey; }
        }

        /// <summary>
        /// Gets the key used to retrieve the manual settings.
        /// </summary>
        public string ManualTimingSettings
        {
            get { return ManualTimingSettingsKey; }
        }

        /// <summary>
        /// Gets the key used to retrieve the FFT channels in the solution.
        /// </summary>
        public string FFTChannels
        {
            get { return FFTChannelsKey; }
        }
      
        /// <summary>
        /// Gets the key used to retreive the name of the source channel of the FFT.
        /// </summary>
        public string FFTSource
        {
            get { return FFTSourceKey; }
        }

        /// <summary>
        /// Gets the key used to reference the trigger settings.
        /// </summary>
        public string Trigger
        {
            get { return TriggerKey; }
        }

        /// <summary>
        /// Gets the key used to reference the trigger mode.
        /// </summary>
        public string TriggerMode
        {
            get { return TriggerModeKey; }
        }

        /// <summary>
        /// Gets the key used to reference the trigger type.
        /// </summary>
        public string TriggerType
        {
            get { return TriggerTypeKey; }
        }

        /// <summary>
        /// Gets the key used to reference the trigger analog source.
        /// </summary>
        public string TriggerAnalogSource
        {
            get { return TriggerAnalogSourceKey; }
        }

        /// <summary>
        /// Gets the key used to reference the trigger digital source.
        /// </summary>
        public string TriggerDigitalSource
        {
            get { return TriggerDigitalSourceKey; }
        }

        /// <summary>
        /// Gets the key used to reference the trigger coupling.
        /// </summary>
        public string TriggerCoupling
        {
            get { return TriggerCouplingKey; }
        }

        /// <summary>
        /// Gets the key used to reference the trigger edge.
        /// </summary>
        public string TriggerEdge
        {
            get { return TriggerEdgeKey; }
        }

        /// <summary>
        /// Gets the key used to reference the trigger level.
        /// </summary>
        public string TriggerLevel
        {
            get { return TriggerLevelKey; }
        }

        /// <summary>
        /// Gets the key used to reference the trigger glitch condition.
        /// </summary>
        public string TriggerGlitchCondition
        {
            get { return TriggerGlitchConditionKey; }
        }

        /// <summary>
        /// Gets the key used to reference the trigger glitch width.
        /// </summary>
        public string TriggerGlitchWidth
        {
            get { return TriggerGlitchWidthKey; }
        }

        /// <summary>
        /// Gets the key used to reference the trigger hysterisis.
        /// </summary>
        public string TriggerHysteresis
        {
            get { return TriggerHysteresisKey; }
        }

        /// <summary>
        /// Gets the key used to reference the external trigger input impedance.
        /// </summary>
        public string ExternalTriggerInputImpedance
        {
            get { return ExternalTriggerInputImpedanceKey; }
        }

        /// <summary>
        /// Gets the key used to reference the trigger polarity.
        /// </summary>
        public string TriggerPolarity
        {
            get { return TriggerPolarityKey; }
        }

        /// <summary>
        /// Gets the key used to reference the upper threshold of the trigger runt.
        /// </summary>
        public string TriggerRuntThresholdOne
        {
            get { return TriggerRuntThresholdOneKey; }
        }

        /// <summary>
        /// Gets the key used to reference the lower threshold of the trigger runt.
        /// </summary>
        public string TriggerRuntThresholdTwo
        {
            get { return TriggerRuntThresholdTwoKey; }
        }

        /// <summary>
        /// Gets the key used to reference the trigger width condition.
        /// </summary>
        public string TriggerWidthCondition
        {
            get { return TriggerWidthConditionKey; }
        }

        /// <summary>
        /// Gets the key used to reference the upper threshold of the width trigger.
        /// </summary>
        public string TriggerWidthThresholdOne
        {
            get { return TriggerWidthThresholdOneKey; }
        }

        /// <summary>
        /// Gets the key used to reference the lower threshold of the width trigger.
        /// </summary>
        public string TriggerWidthThresholdTwo
        {
            get { return TriggerWidthThresholdTwoKey; }
        }

        /// <summary>
        /// Gets the key used to reference the trigger window mode.
        /// </summary>
        public string TriggerWindowMode
        {
            get { return TriggerWindowModeKey; }
        }

        /// <summary>
        /// Gets the key used to reference the first window level of the trigger window.
        /// </summary>
        public string TriggerWindowLevelOne
        {
            get { return TriggerWindowLevelOneKey; }
        }        

        /// <summary>
        /// Gets the key used to reference the second  window level of the trigger window.
        /// </summary>
        public string TriggerWindowLevelTwo
        {
            get { return TriggerWindowLevelTwoKey; }
        }        

        /// <summary>
        /// Gets the key used to reference the measurement setting.
        /// </summary>
        public string MeasurementSettings
        {
            get { return MeasurementSettingsKey; }
        }

        /// <summary>
        /// Gets the key used to reference the measurement high-low method.
        /// </summary>
        public string MeasurementSettingHighLowMethod
        {
            get { return MeasurementSettingHighLowMethodKey; }
        }

        /// <summary>
        /// Gets the key used to reference the measurement gating.
        /// </summary>
        public string MeasurementSettingGating
        {
            get { return MeasurementSettingGatingKey; }
        }

        /// <summary>
        /// Gets the key used to reference the measurement gating marker.
        /// </summary>
        public string MeasurementSettingCustomGatingPosition1
        {
            get { return MeasurementSettingCustomGatingPosition1Key; }
        }

        /// <summary>
        /// Gets the key used to reference the measurement gating marker.
        /// </summary>
        public string MeasurementSettingCustomGatingPosition2
        {
            get { return MeasurementSettingCustomGatingPosition2Key; }
        }

        /// <summary>
        /// Gets the key used to reference the measurement custom gating values.
        /// </summary>
        public string MeasurementSettingValues
        {
            get { return MeasurementSettingValuesKey; }
        }

        /// <summary>
        /// Gets the key used to reference the measurement high-reference level percentage.
        /// </summary>
        public string MeasurementSettingHighReferenceLevelPercentage
        {
            get { return MeasurementSettingHighReferenceLevelPercentageKey; }
        }

        /// <summary>
        /// Gets the key used to reference the measurement mid-reference level percentage.
        /// </summary>
        public string MeasurementSettingMidReferenceLevelPercentage
        {
            get { return MeasurementSettingMidReferenceLevelPercentageKey; }
        }

        /// <summary>
        /// Gets the key used to reference the measurement low-reference level percentage.
        /// </summary>
        public string MeasurementSettingLowReferenceLevelPercentage
        {
            get { return MeasurementSettingLowReferenceLevelPercentageKey; }
        }
        
        /// <summary>
        /// Gets the key used to reference the measurement high-reference level.
        /// </summary>
        public string MeasurementSettingHighReferenceLevelVolts
        {
            get { return MeasurementSettingHighReferenceLevelVoltsKey; }
        }

        /// <summary>
        /// Gets the key used to reference the measurement mid-reference level.
        /// </summary>
        public string MeasurementSettingMidReferenceLevelVolts
        {
            get { return MeasurementSettingMidReferenceLevelVoltsKey; }
        }

        /// <summary>
        /// Gets the key used to reference the measurement low-reference level.
        /// </summary>
        public string MeasurementSettingLowReferenceLevelVolts
        {
            get { return MeasurementSettingLowReferenceLevelVoltsKey; }
        }
        
        /// <summary>
        /// Gets the key used to reference the measurements.
        /// </summary>
        public string Measurements
        {
            get { return MeasurementsKey; }
        }

        /// <summary>
        /// Gets the key used to reference the measurement enabled state.
        /// </summary>
        public string MeasurementEnabled
        {
            get {return MeasurementEnabledKey;}
        }

        /// <summary>
        /// Key of the name of a second channel that a measurement uses.
        /// </summary>
        public string MeasurementOtherChannelName
        {
            get {return MeasurementOtherChannelNameKey;}
        }
  
        /// <summary>
        /// Key of the acquisition settings object; the sampling mode, RIS averages, acquisition
        /// mode and averaging mode keys below are read within it.
        /// </summary>
        public string AcquisitionSettings
        {
            get { return AcquisitionSettingsKey; }
        }
        
        public string AcquisitionSettingsSamplingMode
        {
            get { return AcquisitionSettingsSamplingModeKey; }
        }

        public string AcquisitionSettingsRISAverages
        {
            get { return AcquisitionSettingsRISAveragesKey; }
        }

        public string AcquisitionSettingsAcquisitionMode
        {
            get { return AcquisitionSettingsAcquisitionModeKey; }
        }

        public string AcquisitionSettingsAveragingMode
        {
            get { return AcquisitionSettingsAveragingModeKey; }
        }
        
        /// <summary>
        /// Key under which the probe compensation checkbox state is saved.
        /// </summary>
        public string EnableProbeCompensation
        {
            get { return EnableProbeCompensationKey; }
        }

        /// <summary>
        /// Key for the time display container; the three that follow cover the measurements,
        /// frequency and markers containers.
        /// </summary>
        public string TimeDisplayContainer
        {
            get { return TimeDisplayContainerKey; }
        }

        public string MeasurementsDisplayContainer
        {
            get { return MeasurementsDisplayContainerKey; }
        }

        public string FrequencyDisplayContainer
        {
            get { return FrequencyDisplayContainerKey; }
        }

        public string MarkersDisplayContainer
        {
            get { return MarkersDisplayContainerKey; }
        }

        /// <summary>
        /// Key for a channel's Z index.
        /// </summary>
        public string ChannelZIndex
        {
            get { return ChannelZIndexKey; }
        }

        /// <summary>
        /// Returns the state value for the 'function' key. If the 'function' key does not exist, returns the empty string.
        /// </summary>
        /// <param name="container"> The container to be parsed</param>
        /// <returns> The value mapped to the 'function' key or the empty string </returns>
        public override string GetFunction(JContainer container)
        {
            // Indexes the container twice, once for the null test and once for the value. A
            // missing ActiveFunction key yields the empty string rather than an exception, so
            // callers must treat the empty string as no active function.
            return container[ActiveFunction] is not null ? container[ActiveFunction].ToString() : string.Empty;
        }
    }
}
