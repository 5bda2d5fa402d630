namespace NationalInstruments.InstrumentFramework.TestStandIntegration
{
    /// <summary>
    /// Provides constants specific to the TestStand file when exporting and importing data files.
    /// </summary>
    internal static class TestStandFileDefinition
    {
        /// <summary>
        /// The name of this application.
        /// </summary>
        public const string InstrumentStudioApplicationName = "InstrumentStudio";

        /// <summary>
        /// Stores the file name extension.
        /// </summary>
        public const string ConfigurationFileExtension = ".instudioTask";

        /// <summary>
        /// Stores the pin-aware configuration file extension.
        /// </summary>
        public const string PinAwareConfigurationFileExtension = ".measconfig";

        /// <summary>
        /// The test stand plugin identifier of the configuration export and import operations performed for the .instudioTask file.
        /// </summary>
        public const string ConfigurationPluginIdentifier = "{B6E2A126-04EB-4D58-998D-5C56B28D02F3}";

        /// <summary>
        /// The test stand plugin identifier of the configuration export and import operations performed for the .measconfig file.
        /// </summary>
        public const string PinAwareConfigurationPluginIdentifier = "{0F5FF741-996D-4375-B943-7E751C9F058C}";

        /// <summary>
        /// Top-level key representing the name of the application.
        /// </summary>
        public const string ApplicationNameKey = "ApplicationName";

        /// <summary>
        /// Top-level key representing the version of the application.
        /// </summary>
        public const string ApplicationVersionKey = "ApplicationVersion";

        /// <summary>
        /// Top-level key representing version information.
        /// </summary>
        public const string VersionInformationKey = "VersionInformation";

        /// <summary>
        /// Key representing the version.
        /// </summary>
        public const string VersionKey = "Version";

        /// <summary>
        /// Key representing the oldest compatible version.
        /// </summary>
        public const string OldestCompatibleVersionKey = "OldestCompatibleVersion";

        /// <summary>
        /// Key representing the time built.
        /// </summary>
        public const string TimestampKey = "Timestamp";

        /// <summary>
        /// Key representing the plugin identifier.
        /// </summary>
        public const string PluginIdentifierKey = "PluginIdentifier";

        /// <summary>
        /// Key representing the file name.
        /// </summary>
        public const string FileNameKey = "FileName";

        /// <summary>
        /// Key representing the file extension.
        /// </summary>
        public const string FileExtensionKey = "FileExtension";

        /// <summary>
        /// Key representing the contents of a file.
        /// </summary>
        public const string FileContentKey = "File";

        /// <summary>
        /// Key representing the count of potential sessions.
        /// </summary>
        public const string PotentialSessionsCountKey = "PotentialSessionsCount";

        /// <summary>
        /// Key representing and array of potential sessions.
        /// </summary>
        public const string PotentialSessionsKey = "PotentialSessions";

        /// <summary>
        /// Key representing an instrument identifier.
        /// </summary>
        public const string InstrumentIdentifierKey = "InstrumentIdentifier";

        /// <summary>
        /// Key representing an instrument type.
        /// </summary>
        public const string InstrumentTypeKey = "InstrumentType";

        /// <summary>
        /// Key representing an instrument driver name.
        /// </summary>
        public const string DriverNameKey = "DriverName";

        /// <summary>
        /// Key representing an instrument driver version.
        /// </summary>
        public const string DriverVersionKey = "DriverVersion";

        /// <summary>
        /// Key representing a resource name.
        /// </summary>
        public const string ResourceNameKey = "ResourceName";

        /// <summary>
        /// Key representing a runtime registry location.
        /// </summary>
        public const string RuntimeRegistryLocationKey = "RuntimeRegistryLocation";

        /// <summary>
        /// Key representing a generic location.
        /// </summary>
        public const string LocationKey = "Location";

        /// <summary>
        /// Key representing a generic model name.
        /// </summary>
        public const string ModelNameKey = "ModelName";

        /// <summary>
        /// Key representing all session channels.
        /// </summary>
        public const string SessionChannelsKey = "SessionChannels";

        /// <summary>
        /// Key representing only enabled channels.
        /// </summary>
        public const string EnabledChannelsKey = "EnabledChannels";

        /// <summary>
        /// Key representing the driver option string.
        /// </summary>
        public const string DriverOptionStringKey = "DriverOptionString";

        /// <summary>
        /// The original driver option string with an additional simulate option added.
        /// </summary>
        public const string SimulatedSessionDriverOptionStringFormat = "Simulate=1, DriverSetup={0}";

        /// <summary>
        /// Key representing the configurations of the driver for each session.
        /// </summary>
        public const string DriverConfigurationKey = "DriverConfiguration";

        /// <summary>
        /// Key representing the list of driver attributes (either session or instrument).
        /// </summary>
        public const string AttributeListKey = "AttributeList";

        /// <summary>
        /// Key representing an attribute's full name.
        /// </summary>
        public const string AttributeFullNameKey = "FullName";

        /// <summary>
        /// Key representing an attribute's value.
        /// </summary>
        public const string AttributeFormattedCurrentValueKey = "FormattedCurrentValue";

        /// <summary>
        /// Key representing an attribute is channel based.
        /// </summary>
        public const string AttributeIsChannelBasedKey = "IsChannelBased";

        /// <summary>
        /// Key representing a channel of an attribute.
        /// </summary>
        public const string AttributeChannelKey = "Channel";

        /// <summary>
        /// Value of <see cref="PotentialSessionsKey"/> used to represent an unknown chassis number for simulation.
        /// </summary>
        public const string UnknownChassisNumber = "0";

        /// <summary>
        /// Value of <see cref="PotentialSessionsKey"/> used to represent an unknown chassis slot for simulation.
        /// </summary>
        public const string UnknownChassisSlot = "0";

        /// <summary>
        /// The project name for round trip to instrument studio.
        /// </summary>
        public const string InstrumentStudioRoundTripProjectName = "EditConfigurationFromTestStand";

        /// <summary>
        /// Driver name for the DMM instrument.
        /// </summary>
        public const string DriverNameDmm = "NI-DMM";

        /// <summary>
        /// Driver name for the Scope instrument.
        /// </summary>
        public const string DriverNameScope = "NI-SCOPE";

        /// <summary>
        /// Driver name for the DCPower instrument.
        /// </summary>
        public const string DriverNameDcPower = "NI-DCPower";

        /// <summary>
        /// Driver name for the FGEN instrument.
        /// </summary>
        public const string DriverNameFgen = "NI-FGEN";

        /// <summary>
        /// Driver name for the RFSigGen instrument.
        /// </summary>
        public const string DriverNameRFSigGen = "NI-RFSG";

        /// <summary>
        /// Driver name for the RMX 410X instrument.
        /// </summary>
        public const string DriverNameRmx410x = "NI-RMXPowerSupply";

        /// <summary>
        /// Driver name for the RMX 400X instrument.
        /// </summary>
        public const string DriverNameRmx400x = "NI-RMXElectronicLoad";

        /// <summary>
        /// Indicates whether the custom panel is a session custom panel.
        /// </summary>
        public const string IsCustomPanelKey = "IsCustomPanel";

        /// <summary>
        /// Description of the custom panel.
        /// </summary>
        public const string CustomPluginDescriptionKey = "Description";

        /// <summary>
        /// Long description of the custom panel.
        /// </summary>
        public const string CustomPluginLongDescriptionKey = "LongDescription";

        /// <summary>
        /// Name of the custom panel.
        /// </summary>
        public const string CustomPluginPanelNameKey = "PanelName";

        /// <summary>
        /// Runtime configuration for the custom panel.
        /// </summary>
        public const string CustomPluginPanelRuntimeConfigurationKey = "PanelRuntimeConfiguration";

        /// <summary>
        /// The instrument identifier integer for a scope instrument.
        /// This integer corresponds to the position of scope in the TestStand DriverAPI enumeration.
        /// </summary>
        public const int InstrumentIdentifierScope = 1;

        /// <summary>
        /// The instrument identifier integer for a DC Power instrument.
        /// This integer corresponds to the position of DC Power in the TestStand DriverAPI enumeration.
        /// </summary>
        public const int InstrumentIdentifierDcPower = 2;

        /// <summary>
        /// The instrument identifier integer for a DMM instrument.
        /// This integer corresponds to the position of DMM in the TestStand DriverAPI enumeration.
        /// </summary>
        public const int InstrumentIdentifierDmm = 3;

        /// <summary>
        /// The instrument identifier integer for a FGEN instrument.
        /// This integer corresponds to the position of FGEN in the TestStand DriverAPI enumeration.
        /// </summary>
        public const int InstrumentIdentifierFgen = 4;

        /// <summary>
        /// The instrument identifier integer for a RMX 410x instrument.
        /// This integer corresponds to the position of RMX in the TestStand DriverAPI enumeration.
        /// </summary>
        public const int InstrumentIdentifierRmx410x = 99999;  // TS added at the location 99999

        /// <summary>
        /// The instrument identifier integer for a RMX 400x instrument.
        /// This integer corresponds to the position of RMX in the TestStand DriverAPI enumeration.
        /// </summary>
        public const int InstrumentIdentifierRmx400x = 6;

        /// <summary>
        /// The instrument identifier integer for a custom panel instrument.
        /// </summary>
        public const int InstrumentIdentifierCustomPanel = 314;

        /// <summary>
        /// Represents the separator used between export items.
        /// </summary>
        public const string ExportItemSeparator = ", ";

        /// <summary>
        /// Key representing a channel string.
        /// </summary>
        public const string ChannelStringKey = "ChannelString";

        /// <summary>
        /// Key representing a description of a session.
        /// </summary>
        public const string SessionDescriptionKey = "SessionDescription";

        /// <summary>
        /// Key representing if a session is a CXP session.
        /// </summary>
        public const string IsCxpSessionKey = "IsCxpSession";

        /// <summary>
        /// Key representing a driver session plugin identifier.
        /// </summary>
        public const string DriverSessionPluginIdentifierKey = "DriverSessionPluginIdentifier";

        /// <summary>
        /// Key representing a session identifier.
        /// </summary>
        public const string SessionIdentifierKey = "SessionIdentifier";

        /// <summary>
        /// Key representing a collection of attributes.
        /// </summary>
        public const string AttributesKey = "Attributes";

        /// <summary>
        /// Key representing a driver attribute Id.
        /// </summary>
        public const string DriverAttributeIdKey = "Id";

        /// <summary>
        /// Key representing a driver attribute Name.
        /// </summary>
        public const string DriverAttributeNameKey = "Name";

        /// <summary>
        /// Key representing a driver attribute Value.
        /// </summary>
        public const string DriverAttributeValueKey = "Value";

        /// <summary>
        /// Key representing indicating if a attribute contains pin names.
        /// </summary>
        public const string ValueContainsPinNameKey = "ValueContainsPinName";

        /// <summary>
        /// Key representing a pin information object containing pin names.
        /// </summary>
        public const string PinNamesKey = "PinNames";

        /// <summary>
        /// Key representing a collection of pins.
        /// </summary>
        public const string PinsKey = "Pins";

        /// <summary>
        /// Key representing a collection of sessions.
        /// </summary>
        public const string SessionsKey = "Sessions";

        /// <summary>
        /// Key representing a collection of driver configurations.
        /// </summary>
        public const string DriverConfigurationsKey = "DriverConfigurations";

        /// <summary>
        /// Key representing the JSON for the driver configurations.
        /// </summary>
        public const string DriverConfigurationJsonKey = "DriverConfigurationsJson";

        /// <summary>
        /// Key representing the format version of the driver configurations.
        /// </summary>
        public const string DriverFormatVersionKey = "DriverFormatVersion";

        /// <summary>
        /// Key representing the oldest compatible format version of the driver configurations.
        /// </summary>
        public const string DriverOldestCompatibleFormatVersionKey = "DriverOldestCompatibleFormatVersion";

        /// <summary>
        /// Key for the scope measurements.
        /// </summary>
        public const string ScopeMeasurementSettingsKey = "MeasurementSettings";

        /// <summary>
        /// Key representing a collection of scope measurements.
        /// </summary>
        public const string ScopeMeasurementsKey = "Measurements";

        /// <summary>
        /// Key representing a collection of FFT channels
        /// </summary>
        public const string ScopeFFTChannelsKey = "FFTChannels";

        /// <summary>
        /// Key representing a collection of MATH channels.
        /// </summary>
        public const string ScopeMathChannelsKey = "MathChannels";

        #region FFTChannel Setting Keys

        /// <summary>
        /// Key for the FFT channel name.
        /// </summary>
        public const string FFTChannel_NameKey = "Name";

        /// <summary>
        /// Key for the FFT channel source.
        /// </summary>
        public const string FFTChannel_SourceKey = "Source";

        /// <summary>
        /// Key for the FFT channel window.
        /// </summary>
        public const string FFTChannel_WindowKey = "Window";

        /// <summary>
        /// Key for the FFT channel averaging.
        /// </summary>
        public const string FFTChannel_AveragingKey = "Averaging";

        /// <summary>
        /// Key for the FFT channel number of averages.
        /// </summary>
        public const string FFTChannel_NumberOfAveragesKey = "NumberOfAverages";

        /// <summary>
        /// Key for the FFT channel volts per division.
        /// </summary>
        public const string FFTChannel_VoltsPerDivisionKey = "VoltsPerDivision";

        #endregion

        #region MathChannel Setting Keys

        /// <summary>
        /// Key for the MATH channel name.
        /// </summary>
        public const string MathChannel_NameKey = "Name";

        /// <summary>
        /// Key for the MATH channel operation.
        /// </summary>
        public const string MathChannel_OperationKey = "Operation";

        /// <summary>
        /// Key for the MATH channel vertical position.
        /// </summary>
        public const string MathChannel_VerticalPositionKey = "VerticalPosition";

        /// <summary>
        /// Key for the MATH channel volts per division.
        /// </summary>
        public const string MathChannel_VoltsPerDivision = "VoltsPerDivision";

        /// <summary>
        /// Key for the MATH channel source A in subtraction and division operators.
        /// </summary>
        public const string MathChannel_SourceA = "SourceA";

        /// <summary>
        /// Key for the MATH channel source B in subtraction and division operators.
        /// </summary>
        public const string MathChannel_SourceB = "SourceB";
        #endregion

        #region Scope Measurement Setting Keys
        /// <summary>
        /// Key for the measurement name.
        /// </summary>
        public const string Scope_Measurement_NameKey = "Name";

        /// <summary>
        /// Key for the measurement source.
        /// </summary>
        public const string Scope_Measurement_SourceKey = "Source";

        /// <summary>
        /// Key for the other measurement source.
        /// </summary>
        public const string Scope_Measurement_OtherSourceKey = "OtherSource";

        /// <summary>
        /// The Key representing all channel source names for FFT channel or MATH channel.
        /// </summary>
        public const string Scope_Measurement_SourceNamesKey = "Names";

        /// <summary>
        /// The key representing the source pin type as string.
        /// </summary>
        public const string Scope_Measurement_SourceTypeKey = "Type";

        /// <summary>
        /// Key for the high low method.
        /// </summary>
        public const string Scope_MeasurementSettings_HighLowMethodKey = "HighLowMethod";

        /// <summary>
        /// Key for the high reference level percentage.
        /// </summary>
        public const string Scope_MeasurementSettings_HighReferenceLevelPercentageKey = "HighReferenceLevelPercentage";

        /// <summary>
        /// Key for the mid reference level percentage.
        /// </summary>
        public const string Scope_MeasurementSettings_MidReferenceLevelPercentageKey = "MidReferenceLevelPercentage";

        /// <summary>
        /// Key for the low reference level percentage.
        /// </summary>
        public const string Scope_MeasurementSettings_LowReferenceLevelPercentageKey = "LowReferenceLevelPercentage";

        /// <summary>
        /// Key for the high reference level volts.
        /// </summary>
        public const string Scope_MeasurementSettings_HighReferenceLevelVoltsKey = "HighReferenceLevelVolts";

        /// <summary>
        /// Key for the mid reference level volts.
        /// </summary>
        public const string Scope_MeasurementSettings_MidReferenceLevelVoltsKey = "MidReferenceLevelVolts";

        /// <summary>
        /// Key for the low reference level volts.
        /// </summary>
        public const string Scope_MeasurementSettings_LowReferenceLevelVoltsKey = "LowReferenceLevelVolts";

        /// <summary>
        /// Key for the reference level unit.
        /// </summary>
        public const string Scope_MeasurementSettings_ReferenceLevelUnitKey = "ReferenceLevelUnit";

        /// <summary>
        /// Key for the main gating.
        /// </summary>
        public const string Scope_MeasurementSettings_GatingKey = "Gating";

        /// <summary>
        /// Key for the custom gating position 1.
        /// </summary>
        public const string Scope_MeasurementSettings_CustomGatingPosition1Key = "CustomGatingPosition1";

        /// <summary>
        /// Key for the 2nd custom gating position 2.
        /// </summary>
        public const string Scope_MeasurementSettings_CustomGatingPosition2Key = "CustomGatingPosition2";

        /// <summary>
        /// Key for the acquisition mode.
        /// </summary>
        public const string Scope_MeasurementSettings_AcquisitionModeKey = "AcquisitionMode";

        /// <summary>
        /// Key for the FFT units.
        /// </summary>
        public const string Scope_MeasurementSettings_FFTUnitsKey = "FFTUnits";
        #endregion

        #region Scope Measurement Setting Values

        /// <summary>
        /// Name of the pin that represents a pin in measurements.
        /// </summary>
        public const string Scope_MeasurementSource_PinType = "Pin";

        /// <summary>
        /// Name of FFT channel that represents a MFFT channel in measurements.
        /// </summary>
        public const string Scope_MeasurementSource_FFTChannelType = "FFTChannel";

        /// <summary>
        /// Name of MATH channel that represents a MATH channel in measurements.
        /// </summary>
        public const string Scope_MeasurementSource_MathChannelType = "MathChannel";

        /// <summary>
        /// Possible values of FFTWindow.
        /// </summary>
        public const string FFTWindow_Rectangular = "Rectangular";
        /// <summary>
        /// Possible values of FFTWindow.
        /// </summary>
        public const string FFTWindow_Hanning = "Hanning";
        /// <summary>
        /// Possible values of FFTWindow.
        /// </summary>
        public const string FFTWindow_Hamming = "Hamming";
        /// <summary>
        /// Possible values of FFTWindow.
        /// </summary>
        public const string FFTWindow_BlackmanHarris = "BlackmanHarris";
        /// <summary>
        /// Possible values of FFTWindow.
        /// </summary>
        public const string FFTWindow_ExactBlackman = "ExactBlackman";
        /// <summary>
        /// Possible values of FFTWindow.
        /// </summary>
        public const string FFTWindow_Blackman = "Blackman";
        /// <summary>
        /// Possible values of FFTWindow.
        /// </summary>
        public const string FFTWindow_FlatTop = "FlatTop";
        /// <summary>
        /// Possible values of FFTWindow.
        /// </summary>
        public const string FFTWindow_FourTermBHarris = "FourTermBHarris";
        /// <summary>
        /// Possible values of FFTWindow.
        /// </summary>
        public const string FFTWindow_SevenTermBHarris = "SevenTermBHarris";
        /// <summary>
        /// Possible values of FFTWindow.
        /// </summary>
        public const string FFTWindow_LowSidelobe = "LowSidelobe";

        /// <summary>
        /// Possible values of FFTAveraging.
        /// </summary>
        public const string FFTAveraging_ModeDisabled = "Disabled";
        /// <summary>
        /// Possible values of FFTAveraging.
        /// </summary>
        public const string FFTAveraging_ModeMax = "Max";
        /// <summary>
        /// Possible values of FFTAveraging.
        /// </summary>
        public const string FFTAveraging_ModeRMS = "RMS";

        /// <summary>
        /// Possible values of Math channel operation.
        /// </summary>
        public const string MathOperation_Addition = "Addition";
        /// <summary>
        /// Possible values of Math channel operation.
        /// </summary>
        public const string MathOperation_Subtraction = "Subtraction";
        /// <summary>
        /// Possible values of Math channel operation.
        /// </summary>
        public const string MathOperation_Multiplication = "Multiplication";
        /// <summary>
        /// Possible values of Math channel operation.
        /// </summary>
        public const string MathOperation_Division = "Division";
        /// <summary>
        /// Possible values of Math channel operation.
        /// </summary>
        public const string MathOperation_AdditionOverTwo = "AdditionOverTwo";
        /// <summary>
        /// Possible values of Math channel operation.
        /// </summary>
        public const string MathOperation_SubtractionOverTwo = "SubtractionOverTwo";

        /// <summary>
        /// Possible values of gating.
        /// </summary>
        public const string MeasurementSettings_GatingScreen = "Screen";
        /// <summary>
        /// Possible values of gating.
        /// </summary>
        public const string MeasurementSettings_GatingRecord = "Record";
        /// <summary>
        /// Possible values of gating.
        /// </summary>
        public const string MeasurementSettings_GatingCustom = "Custom";

        /// <summary>
        /// Possible values of high low method.
        /// </summary>
        public const string MeasurementSettings_HighLowMethodAutoSelect = "AutoSelect";
        /// <summary>
        /// Possible values of high low method.
        /// </summary>
        public const string MeasurementSettings_HighLowMethodHistogram = "Histogram";
        /// <summary>
        /// Possible values of high low method.
        /// </summary>
        public const string MeasurementSettings_HighLowMethodPeak = "Peak";

        /// <summary>
        /// Possible values of reference level unit.
        /// </summary>
        public const string MeasurementSettings_ReferenceLevelUnitPercentage = "Percentage";
        /// <summary>
        /// Possible values of reference level unit.
        /// </summary>
        public const string MeasurementSettings_ReferenceLevelUnitVolts = "Volts";

        /// <summary>
        /// Possible values of acquisition mode.
        /// </summary>
        public const string MeasurementSettings_AcquisitionMode_Sample = "Sample";
        /// <summary>
        /// Possible values of acquisition mode.
        /// </summary>
        public const string MeasurementSettings_AcquisitionMode_PeakDetect = "PeakDetect";
        /// <summary>
        /// Possible values of acquisition mode.
        /// </summary>
        public const string MeasurementSettings_AcquisitionMode_Average = "Average";

        /// <summary>
        /// Possible values of FFT units.
        /// </summary>
        public const string MeasurementSettings_FFTUnits_VoltsRMS = "VoltsRMS";
        /// <summary>
        /// Possible values of FFT units.
        /// </summary>
        public const string MeasurementSettings_FFTUnits_DbV = "DbV";
        /// <summary>
        /// Possible values of FFT units.
        /// </summary>
        public const string MeasurementSettings_FFTUnits_DbmV = "DbmV";
        /// <summary>
        /// Possible values of FFT units.
        /// </summary>
        public const string MeasurementSettings_FFTUnits_Dbm = "Dbm";
        /// <summary>
        /// Possible values of FFT units.
        /// </summary>
        public const string MeasurementSettings_FFTUnits_VoltsDbFS = "DbFS";
        /// <summary>
        /// Possible values of FFT units.
        /// </summary>
        public const string MeasurementSettings_FFTUnits_VoltsPerRootHertz = "VoltsPerRootHertz";
        /// <summary>
        /// Possible values of FFT units.
        /// </summary>
        public const string MeasurementSettings_FFTUnits_DbmPerHertz = "DbmPerHertz";

        #endregion

        #region FGEN Layout keys

        /// <summary>
        /// Represents a collection of arbitrary waveforms for an FGEN session.
        /// </summary>
        public const string Fgen_ArbitraryWaveformsKey = "ArbitraryWaveforms";

        /// <summary>
        /// Represents the arbitrary waveform handle.
        /// </summary>
        public const string Fgen_ArbitraryWaveform_HandleKey = "Handle";

        /// <summary>
        /// Represents the file name of an imported custom waveform.
        /// </summary>
        public const string Fgen_ArbitraryWaveform_FileNameKey = "FileName";

        /// <summary>
        /// Represents the byte oder of the file of an imported custom waveform.
        /// </summary>
        public const string Fgen_ArbitraryWaveform_ByteOrderKey = "ByteOrder";

        /// <summary>
        /// Represents the file type of the file of an imported custom waveform.
        /// </summary>
        public const string Fgen_ArbitraryWaveform_FileTypeKey = "FileType";

        #endregion
    }
}
