/*
 * Holds every scope trigger setting as an observable attribute and keeps each one's range,
 * supported values and default in step with the selected source and the device capabilities. The
 * constructor builds all attributes once. Callers then pick a trigger type and call
 * UpdateAttributeAvailability or ConfigureDefaults to decide which attributes are live. The
 * matching Configure*Trigger method pushes values to IDriverOperations, and the matching
 * Query*Trigger method reads them back through a BatchedAttributeSetter. Range and default lookups
 * key ChannelToTriggerSourceDictionary by the current analog source, and fall back to the
 * external-trigger impedance range or a device-wide default when no channel matches. Per-type
 * flags record whether defaults still apply, so only the first Configure call after
 * ConfigureDefaults recomputes values from the channel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Newtonsoft.Json.Linq;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Shell;
using NationalInstruments.TestStand.InstrumentControl;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Scope.Resources;
using NationalInstruments.InstrumentFramework.Scope.Internal;

namespace NationalInstruments.InstrumentFramework.Scope.Triggers.Internal
{
    // Object to configure and manage the state of the trigger
    internal sealed class TriggerConfiguration : ITriggerConfiguration, IProvideAttributesCausingPersistenceClear, IProvideAttributesCausingAveragingReset
    {
        /// <summary>
        /// Supplies the hardware channels, with their source, alias and pin/site data, and the
        /// active device names. Analog source lists, site checks and device-prefixed external and
        /// channel sources are all built from it.
        /// </summary>
        private readonly IChannelCollection _channelCollection;
        /// <summary>
        /// Drives the time limit, the fallback vertical range, external trigger support, coupling
        /// choices and impedance ranges. The constructor rejects a null value before anything reads
        /// it.
        /// </summary>
        private readonly IDeviceCapabilities _deviceCapabilities;
        /// <summary>
        /// Only its FileIsValid flag is read. While it is false, every hardware channel counts as
        /// being in the chosen site.
        /// </summary>
        private readonly IPinMapService _pinMapService;
        /// <summary>
        /// Chooses the digital source fallback when no terminals are reported. A simulated device
        /// then lists the capability's digital trigger sources; otherwise the only choice is a
        /// single empty entry.
        /// </summary>
        private readonly bool _forSimulatedDevice;
        /// <summary>
        /// Upper bound for glitch width and for both width thresholds. It is fixed once in the
        /// constructor from the maximum real-time sample rate and truncated to whole milliseconds.
        /// </summary>
        private readonly double _maxTimeInSeconds;
        /// <summary>
        /// Recomputed on every CreateOrUpdateAnalogSourceAttribute call as the first supported
        /// source, and applied by ConfigureDefaults.
        /// </summary>
        private string _defaultAnalogSource;
        /// <summary>
        /// Recomputed on every CreateOrUpdateDigitalSourceAttribute call. It holds the first
        /// device's PXI_Trig0 path when that terminal is offered, otherwise the first supported
        /// terminal.
        /// </summary>
        private string _defaultDigitalSource;
        /// <summary>
        /// First impedance in the capability's range table. When that table is empty, the fallback
        /// list is built from this field's current value, which before the first assignment is the
        /// enum's default value.
        /// </summary>
        private InputImpedance _defaultInputImpedance;
        /// <summary>
        /// Recomputed whenever the coupling attribute is rebuilt for a source, because channels and
        /// external inputs can support different couplings. ConfigureDefaults applies it, and a
        /// current coupling that is no longer enabled falls back to it.
        /// </summary>
        private TriggerCoupling _defaultCoupling;
        /// <summary>
        /// Set only by UpdateTimePerDiv and zero until then. Glitch width and the second width
        /// threshold default to one division of time, and their nudge step is one twentieth of it.
        /// </summary>
        private double _timePerDiv;
        /// <summary>
        /// Symmetric fallback range of plus and minus half the largest device range maximum. The
        /// level-like attributes use it at creation, and again whenever neither a channel nor an
        /// external-trigger range is found for the source.
        /// </summary>
        private double _verticalRangeMaxDefault;
        private double _verticalRangeMinDefault;
        /// <summary>
        /// One external source name per active device, rebuilt by GetSupportedAnalogSourcePairs
        /// when the device has an external trigger. Membership of the current source decides
        /// whether coupling uses the external capability list and whether the impedance attribute
        /// becomes available.
        /// </summary>
        private readonly IList<string> _externalTriggerSources = new List<string>();

        /// <summary>
        /// Last hysteresis value this class wrote into the attribute or read from the driver.
        /// ConfigureHysteresisTrigger compares the attribute against it to tell whether the user
        /// has edited the value. CreateHysteresisAttribute overwrites the initial -1 during
        /// construction.
        /// </summary>
        private double _previousHysteresis = -1;
        /// <summary>
        /// Each flag stays true while its trigger type still carries defaults. ConfigureDefaults
        /// sets all of them. The matching Configure*Trigger clears its flag after applying
        /// channel-based defaults once. Importing a configuration clears the flags of types whose
        /// attributes were available, so imported values are not replaced.
        /// </summary>
        private bool _isDefaultGlitchConfiguration = true;
        private bool _isDefaultHysteresisConfiguration = true;
        private bool _isDefaultRuntConfiguration = true;
        private bool _isDefaultWidthConfiguration = true;
        private bool _isDefaultWindowConfiguration = true;

        /// <summary>
        /// Enum defaults, used both as the initial values when the enum attributes are created and
        /// as the values ConfigureDefaults restores.
        /// </summary>
        private const TriggerEdge DefaultEdge = TriggerEdge.Rising;
        private const TriggerGlitchCondition DefaultGlitchCondition = TriggerGlitchCondition.GreaterThan;
        private const TriggerWidthCondition DefaultWidthCondition = TriggerWidthCondition.Within;
        private const TriggerWindowCondition DefaultWindowMode = TriggerWindowCondition.Entering;
        private const TriggerPolarity DefaultPolarity = TriggerPolarity.Positive;

        /// <summary>
        /// A bare analog source equal to ExternalTriggerString is rewritten to '&lt;first active
        /// device&gt;/TRIG' when the source list is refreshed. PXITrig0String forms
        /// '/&lt;device&gt;/PXI_Trig0', the preferred digital default.
        /// </summary>
        private const string ExternalTriggerString = "TRIG";
        private const string PXITrig0String = "PXI_Trig0";
        /// <summary>
        /// Level applied by ConfigureDefaults. It is coerced into the current source's range before
        /// it takes effect.
        /// </summary>
        private const double DefaultLevel = 0;
        /// <summary>
        /// These values are fractions of the current range span. Take a -5 V to 5 V range (span 10
        /// V) with a 50% point of 0 V: hysteresis is 0.05 × 10 = 0.5 V, runt thresholds are 0 ± 10
        /// × 0.1 / 2 = ±0.5 V, and window levels are also ±0.5 V. DefaultRuntThreshold also serves
        /// as the ±0.1 result when no channel matches the source.
        /// </summary>
        private const double DefaultHysteresisPercentage = 0.05;
        private const double DefaultRuntThreshold = 0.1;
        private const double DefaultWindowOrThresholdPercentage = 0.1;
        /// <summary>
        /// Lower bounds: hysteresis cannot go below zero, and every time attribute starts at zero
        /// seconds. WidthThresholdOne also defaults to this minimum.
        /// </summary>
        private const double HysteresisMinValue = 0;
        private const double MinTimeInSeconds = 0;

        /// <summary>
        /// Display text for each coupling, in the order used to build the coupling list. When
        /// capabilities list any coupling, all five entries appear and unsupported ones are
        /// disabled and hidden. The single-entry fallback also takes its text from here, so any
        /// coupling that can become the default needs an entry.
        /// </summary>
        private static readonly IReadOnlyDictionary<TriggerCoupling, string> _possibleCouplingEnumValuePairs = new Dictionary<TriggerCoupling, string>
        {
            { TriggerCoupling.AC, Strings.AC },
            { TriggerCoupling.DC, Strings.DC },
            { TriggerCoupling.HFReject, Strings.HFReject },
            { TriggerCoupling.LFReject, Strings.LFReject },
            { TriggerCoupling.ACPlusHFReject, Strings.ACPlusHFReject }
        };

        public TriggerConfiguration(IChannelCollection channelCollection,
            IDeviceCapabilities deviceCapabilities,
            IPinMapService pinMapService,
            bool forSimulatedDevice)
        {
            // Stored before the argument check because the source and site helpers called below
            // read it.
            _channelCollection = channelCollection;
            Verifier.VerifyArgumentIsNotNull(deviceCapabilities, "deviceCapabilities");
            // Divides 2^36 − 1 by the maximum real-time sample rate and truncates to milliseconds.
            // At 1e9 samples/s, 68719476735 / 1e9 = 68.719476735 s; × 1000 = 68719.476735, floored
            // to 68719, then / 1000 gives 68.719 s. A zero rate would make the quotient infinite.
            _maxTimeInSeconds = Math.Floor((Math.Pow(2, 36) - 1) / deviceCapabilities.TimingCapabilities.MaximumRealTimeSampleRate * 1000) / 1000;
            // Created empty. Until entries are registered, every channel lookup below misses and
            // the defaults take their no-channel branches.
            ChannelToTriggerSourceDictionary = new Dictionary<string, Scope.Internal.Channel>();
            _deviceCapabilities = deviceCapabilities;
            _pinMapService = pinMapService;
            _forSimulatedDevice = forSimulatedDevice;

            // Order matters here. The vertical fallback range must exist before Level and the
            // threshold attributes take it as their range. AnalogSource must exist before coupling
            // reads its value. Hysteresis is created before the impedance attribute, so its
            // default finds no range and is 0. Runt defaults become ±0.1, window defaults 0, and
            // glitch width and width threshold two become 0 because no time base has been set yet.
            UpdateVerticalRangeCapabilities();
            CreateOrUpdateAnalogSourceAttribute();
            // No terminal information exists at construction, so the digital list comes from the
            // simulated-device capability list or a single empty entry.
            CreateOrUpdateDigitalSourceAttribute(null);
            CreateEdgeAttribute();
            // The coupling set is chosen by whether the freshly created analog source is one of
            // the external sources.
            CreateOrUpdateCouplingAttribute(AnalogSource.CurrentValueAsString);
            CreateLevelAttribute();
            CreateGlitchConditionAttribute();
            CreateGlitchWidthAttribute();
            CreateHysteresisAttribute();
            CreateOrUpdateExternalTrigInputImpedanceAttribute();
            CreatePolarityAttribute();
            CreateRuntThresholdAttributes();
            CreateWidthConditionAttribute();
            CreateWidthThresholdAttributes();
            CreateWindowModeAttribute();
            CreateWindowLevelAttributes();
            // Holds the driver's trigger type name as text. Only the unsupported-trigger view
            // shows it, as a label, and UpdateAttributeAvailability keeps it available for every
            // trigger type.
            DriverTriggerTypeAsString = AttributeFactory.CreateStringAttribute(AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.ControlValueImmediately,
                new HelpSource("Scope.Trigger.DriverTriggerTypeAsString"),
                string.Empty);
        }

        #region ITriggerConfiguration

        /// <summary>
        /// Maps a trigger source string to its scope channel. Every range and 50% lookup in this
        /// class keys it by AnalogSource.CurrentValue, and a missing key sends those lookups to
        /// their fallbacks. This class adds no entries of its own; it only re-keys them when a
        /// device is renamed.
        /// </summary>
        public IDictionary<string, Scope.Internal.Channel> ChannelToTriggerSourceDictionary { get; }

        public IEnumAttribute<string> AnalogSource { get; private set; }

        public IEnumAttribute<string> DigitalSource { get; private set; }

        public IEnumAttribute<TriggerEdge> Edge { get; private set; }

        public IEnumAttribute<TriggerCoupling> Coupling { get; private set; }

        public IDoubleAttribute Level { get; private set; }

        public IEnumAttribute<TriggerGlitchCondition> GlitchCondition { get; private set; }

        public IDoubleAttribute GlitchWidth { get; private set; }

        public IDoubleAttribute Hysteresis { get; private set; }

        public IEnumAttribute<InputImpedance> ExternalTriggerInputImpedance { get; private set; }

        public IEnumAttribute<TriggerPolarity> Polarity { get; private set; }

        public IDoubleAttribute RuntThresholdOne { get; private set; }

        public IDoubleAttribute RuntThresholdTwo { get; private set; }

        public IEnumAttribute<TriggerWidthCondition> WidthCondition { get; private set; }

        public IDoubleAttribute WidthThresholdOne { get; private set; }

        public IDoubleAttribute WidthThresholdTwo { get; private set; }

        public IEnumAttribute<TriggerWindowCondition> WindowMode { get; private set; }

        public IDoubleAttribute WindowLevelOne { get; private set; }

        public IDoubleAttribute WindowLevelTwo { get; private set; }

        public IStringAttribute DriverTriggerTypeAsString { get; }

        /// <summary>
        /// This property was added to simplify attribute access using a common method.
        /// </summary>
        private IReadOnlyList<IAttribute> ListOfAllAttributes =>
            new IAttribute[]
            {
                AnalogSource,
                DigitalSource,
                Edge,
                Coupling,
                Level,
                GlitchCondition,
                GlitchWidth,
                Hysteresis,
                ExternalTriggerInputImpedance,
                Polarity,
                RuntThresholdOne,
                RuntThresholdTwo,
                WidthCondition,
                WidthThresholdOne,
                WidthThresholdTwo,
                WindowMode,
                WindowLevelOne,
                WindowLevelTwo,
                DriverTriggerTypeAsString
            };

        /// <summary>
        /// Returns a freshly built array of all 19 trigger attributes. The same set is reported for
        /// synchronization, persistence clearing and averaging reset, so a change to any trigger
        /// attribute counts for all three.
        /// </summary>
        public IEnumerable<IAttribute> CollectSynchronizedAttributes()
        {
            return ListOfAllAttributes;
        }

        public void ExchangeConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            // The cast requires the scope's ConfigurationLexicon and throws InvalidCastException
            // for any other implementation. Its properties name the key under which each attribute
            // is read or written, and export passes the same calls in the other direction.
            var scopeLexicon = (ConfigurationLexicon)lexicon;
            lexicon.ExchangeConfiguration(container, scopeLexicon.TriggerAnalogSource, AnalogSource, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.TriggerDigitalSource, DigitalSource, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.TriggerEdge, Edge, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.TriggerCoupling, Coupling, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.TriggerLevel, Level, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.TriggerPolarity, Polarity, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.TriggerGlitchCondition, GlitchCondition, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.TriggerGlitchWidth, GlitchWidth, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.TriggerHysteresis, Hysteresis, export);
            // After an import, the available attributes are those of the active trigger type (see
            // UpdateAttributeAvailability), so their values came from the configuration. Clearing
            // the default flag stops the next ConfigureGlitchTrigger or ConfigureHysteresisTrigger
            // from replacing them with computed defaults.
            if (!export)
            {
                if (GlitchCondition.Available)
                {
                    _isDefaultGlitchConfiguration = false;
                }
                if (Hysteresis.Available)
                {
                    _isDefaultHysteresisConfiguration = false;
                }
            }

            lexicon.ExchangeConfiguration(container, scopeLexicon.ExternalTriggerInputImpedance, ExternalTriggerInputImpedance, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.TriggerRuntThresholdOne, RuntThresholdOne, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.TriggerRuntThresholdTwo, RuntThresholdTwo, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.TriggerWidthCondition, WidthCondition, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.TriggerWidthThresholdOne, WidthThresholdOne, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.TriggerWidthThresholdTwo, WidthThresholdTwo, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.TriggerWindowMode, WindowMode, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.TriggerWindowLevelOne, WindowLevelOne, export);
            lexicon.ExchangeConfiguration(container, scopeLexicon.TriggerWindowLevelTwo, WindowLevelTwo, export);
            // Same rule for runt, width and window: one attribute per type is tested as its
            // representative. Export leaves every flag untouched.
            if (!export)
            {
                if (RuntThresholdOne.Available)
                {
                    _isDefaultRuntConfiguration = false;
                }
                if (WidthCondition.Available)
                {
                    _isDefaultWidthConfiguration = false;
                }
                if (WindowMode.Available)
                {
                    _isDefaultWindowConfiguration = false;
                }
            }
        }

        public void ConfigureDefaults(TriggerType currentTriggerType)
        {
            // Begin by updating the availability of all attributes to ensure that attributes not set below cannot be hidden.
            ChangeAvailabilityOfAllAttributes(true);

            // The analog source is set first so that the coupling list and every range computed
            // below use the default source.
            AnalogSource.CurrentValue = _defaultAnalogSource;

            DigitalSource.CurrentValue = _defaultDigitalSource;

            Edge.CurrentValue = DefaultEdge;

            // Coupling must be rebuilt for the default source before the default coupling is
            // applied, because an external source offers a different set. The rebuild also
            // recomputes _defaultCoupling, which the next line then assigns.
            CreateOrUpdateCouplingAttribute(AnalogSource.CurrentValueAsString);
            Coupling.CurrentValue = _defaultCoupling;

            // Level's range and step are rebuilt for the default source, and DefaultLevel is then
            // coerced into that range.
            UpdateLevelRangeAndValue(Level, DefaultLevel);

            ExternalTriggerInputImpedance.CurrentValue = _defaultInputImpedance;

            // Glitch width resets to one division of time, which is 0 s if UpdateTimePerDiv has
            // not been called yet.
            GlitchCondition.CurrentValue = DefaultGlitchCondition;
            GlitchWidth.CurrentValue = _timePerDiv;
            _isDefaultGlitchConfiguration = true;

            // The default is 5% of the default source's range span. The update also stores it in
            // _previousHysteresis, so ConfigureHysteresisTrigger later treats it as unedited.
            UpdateHysteresisRangeAndValue(GetDefaultHysteresis());
            _isDefaultHysteresisConfiguration = true;

            Polarity.CurrentValue = DefaultPolarity;
            // Runt and window levels are centred on the channel's 50% point. Both go through
            // UpdateLevelRangeAndValue, so they share Level's range and step for the same source.
            UpdateLevelRangeAndValue(RuntThresholdOne, GetDefaultRuntThresholdOne());
            UpdateLevelRangeAndValue(RuntThresholdTwo, GetDefaultRuntThresholdTwo());
            _isDefaultRuntConfiguration = true;

            WidthCondition.CurrentValue = DefaultWidthCondition;
            // Width thresholds default to 0 s and one division of time; at 1 ms/div that is 0 s
            // and 1 ms.
            WidthThresholdOne.CurrentValue = MinTimeInSeconds;
            WidthThresholdTwo.CurrentValue = _timePerDiv;
            _isDefaultWidthConfiguration = true;

            WindowMode.CurrentValue = DefaultWindowMode;
            UpdateLevelRangeAndValue(WindowLevelOne, GetDefaultWindowLevelOne());
            UpdateLevelRangeAndValue(WindowLevelTwo, GetDefaultWindowLevelTwo());
            _isDefaultWindowConfiguration = true;

            // Availability is narrowed only after every value was written while all attributes
            // were available.
            UpdateAttributeAvailability(currentTriggerType);
        }

        public double GetCenterTriggerLevel()
        {
            // Target of the 50% button: the current channel's FiftyPercent, or 0 when no channel
            // is registered for the source.
            return GetCurrentChannel()?.FiftyPercent ?? default;
        }

        public double GetDefaultHysteresis()
        {
            // Range span times 0.05. The range is the channel's range, or, without a channel, the
            // external-trigger range for the selected impedance. A 0 V to 10 V range gives 0.5 V.
            // With no range at all, the null span makes the result 0.
            var channel = GetCurrentChannel();
            var range = GetVerticalRange(channel);
            return (range?.MaximumValue - range?.MinimumValue) * DefaultHysteresisPercentage ?? default;
        }

        public double GetDefaultRuntThresholdOne()
        {
            // Null propagation applies: a missing channel makes the whole sum null and returns
            // +0.1, even when an external range exists. With a 50% point of 2 V on a 0–10 V range,
            // the result is 2 + 10 × 0.1 / 2 = 2.5 V.
            var channel = GetCurrentChannel();
            var range = GetVerticalRange(channel);
            return channel?.FiftyPercent + (range?.MaximumValue - range?.MinimumValue) * DefaultRuntThreshold / 2 ?? DefaultRuntThreshold;
        }

        public double GetDefaultRuntThresholdTwo()
        {
            // Mirror of threshold one below the 50% point: 2 − 0.5 = 1.5 V in the same example.
            // Without a channel it returns -0.1, so the two defaults never coincide.
            var channel = GetCurrentChannel();
            var range = GetVerticalRange(channel);
            return channel?.FiftyPercent - (range?.MaximumValue - range?.MinimumValue) * DefaultRuntThreshold / 2 ?? -DefaultRuntThreshold;
        }

        public double GetDefaultWindowLevelOne()
        {
            // Same shape as the runt thresholds, but the no-channel result is 0. Both window
            // levels therefore start equal at 0 when the source has no channel.
            var channel = GetCurrentChannel();
            var range = GetVerticalRange(channel);
            return channel?.FiftyPercent + (range?.MaximumValue - range?.MinimumValue) * DefaultWindowOrThresholdPercentage / 2 ?? default;
        }

        public double GetDefaultWindowLevelTwo()
        {
            var channel = GetCurrentChannel();
            var range = GetVerticalRange(channel);
            return channel?.FiftyPercent - (range?.MaximumValue - range?.MinimumValue) * DefaultWindowOrThresholdPercentage / 2 ?? default;
        }

        public void ConfigureAnalogEdgeTrigger(IDriverOperations driverOperations)
        {
            // Level's range is rebuilt from the current source first, so a level left over from
            // another source or offset is coerced before it is sent.
            UpdateLevelRangeAndValue(Level, Level.CurrentValue);
            // The coupling list is refreshed because the source may have switched between a
            // channel and an external input since the last call.
            CreateOrUpdateCouplingAttribute(AnalogSource.CurrentValueAsString);
            // When the source's channel has a pin, the channel for that pin at its chosen site
            // supplies the source attribute; otherwise AnalogSource is sent as is. Only this
            // analog edge path, and hysteresis through it, substitutes the source this way; the
            // other types send AnalogSource directly.
            var source = GetAnalogSourceChannelMatchingSelectedSiteOrCurrent()?.Source ?? AnalogSource;
            driverOperations.ConfigureTriggerSource(source.CurrentValue);
            driverOperations.ConfigureTriggerLevel(Level.CurrentValue);
            driverOperations.ConfigureTriggerEdge(Edge.CurrentValue);
            driverOperations.ConfigureTriggerCoupling(Coupling.CurrentValue);
            // Impedance is sent only while the attribute is available, which
            // UpdateAttributeAvailability allows only for external sources.
            if (ExternalTriggerInputImpedance.Available)
            {
                driverOperations.ConfigureExternalTriggerImpedance(ExternalTriggerInputImpedance.CurrentValue);
            }
        }

        /// <summary>
        /// Immediate triggers have no parameters of their own here, so nothing is sent to the
        /// driver.
        /// </summary>
        public void ConfigureImmediateTrigger(IDriverOperations driverOperations)
        {
        }

        public void ConfigureGlitchTrigger(IDriverOperations driverOperations)
        {
            UpdateLevelRangeAndValue(Level, Level.CurrentValue);
            CreateOrUpdateCouplingAttribute(AnalogSource.CurrentValueAsString);
            // First configure after defaults: width becomes one division of time, then the flag is
            // cleared so later user edits survive.
            if (_isDefaultGlitchConfiguration)
            {
                GlitchWidth.CurrentValue = _timePerDiv;
                _isDefaultGlitchConfiguration = false;
            }

            // The nudge step is one twentieth of a division; 1 ms/div gives 50 µs. It is
            // recomputed on every call, so it follows time base changes.
            GlitchWidth.Interval = _timePerDiv / 20d;
            driverOperations.ConfigureTriggerSource(AnalogSource.CurrentValue);
            driverOperations.ConfigureTriggerLevel(Level.CurrentValue);
            driverOperations.ConfigureTriggerGlitch(GlitchCondition.CurrentValue, Polarity.CurrentValue, GlitchWidth.CurrentValue);
            driverOperations.ConfigureTriggerCoupling(Coupling.CurrentValue);
            if (ExternalTriggerInputImpedance.Available)
            {
                driverOperations.ConfigureExternalTriggerImpedance(ExternalTriggerInputImpedance.CurrentValue);
            }
        }

        public void ConfigureHysteresisTrigger(IDriverOperations driverOperations)
        {
            // Runs the full analog edge setup first, which rebuilds Level's range and sends
            // source, level, edge, coupling and impedance. The hysteresis ceiling computed next
            // depends on the Level and Edge values settled there.
            ConfigureAnalogEdgeTrigger(driverOperations);
            // The value counts as untouched when the flag is still set and the attribute equals
            // the last value written or queried; the default is then recomputed for the current
            // range. Any difference means the user edited it. The flag is then cleared for good,
            // and the edited value is only re-coerced into the new range.
            if (_isDefaultHysteresisConfiguration && Hysteresis.CurrentValue == _previousHysteresis)
            {
                UpdateHysteresisRangeAndValue(GetDefaultHysteresis());
            }
            else
            {
                _isDefaultHysteresisConfiguration = false;
                UpdateHysteresisRangeAndValue(Hysteresis.CurrentValue);
            }
            driverOperations.ConfigureTriggerHysteresis(Hysteresis.CurrentValue);
        }

        public void ConfigureDigitalEdgeTrigger(IDriverOperations driverOperations)
        {
            // Digital edge sends only source and edge; level, coupling and impedance do not apply.
            driverOperations.ConfigureTriggerSource(DigitalSource.CurrentValue);
            driverOperations.ConfigureTriggerEdge(Edge.CurrentValue);
        }

        public void ConfigureRuntTrigger(IDriverOperations driverOperations)
        {
            CreateOrUpdateCouplingAttribute(AnalogSource.CurrentValueAsString);
            // On the first call after defaults, both thresholds are recomputed around the current
            // channel's 50% point. Later calls keep the entered values and only refit them to the
            // current range and step.
            if (_isDefaultRuntConfiguration)
            {
                UpdateLevelRangeAndValue(RuntThresholdOne, GetDefaultRuntThresholdOne());
                UpdateLevelRangeAndValue(RuntThresholdTwo, GetDefaultRuntThresholdTwo());
                _isDefaultRuntConfiguration = false;
            }
            else
            {
                UpdateLevelRangeAndValue(RuntThresholdOne, RuntThresholdOne.CurrentValue);
                UpdateLevelRangeAndValue(RuntThresholdTwo, RuntThresholdTwo.CurrentValue);
            }

            driverOperations.ConfigureTriggerSource(AnalogSource.CurrentValue);
            // The driver receives the pair in ascending order, while the attributes keep the order
            // the user entered. Thresholds of one = 0.5 and two = -0.5 are sent as (-0.5, 0.5).
            double thresholdOne = RuntThresholdOne.CurrentValue;
            double thresholdTwo = RuntThresholdTwo.CurrentValue;
            UpdateLevelOrThresholdOrder(ref thresholdOne, ref thresholdTwo);
            driverOperations.ConfigureTriggerRunt(Polarity.CurrentValue, thresholdOne, thresholdTwo);
            driverOperations.ConfigureTriggerCoupling(Coupling.CurrentValue);
            if (ExternalTriggerInputImpedance.Available)
            {
                driverOperations.ConfigureExternalTriggerImpedance(ExternalTriggerInputImpedance.CurrentValue);
            }
        }

        public void ConfigureWidthTrigger(IDriverOperations driverOperations)
        {
            UpdateLevelRangeAndValue(Level, Level.CurrentValue);
            CreateOrUpdateCouplingAttribute(AnalogSource.CurrentValueAsString);
            // First configure after defaults: thresholds become 0 s and one division of time.
            // Later calls leave user values alone.
            if (_isDefaultWidthConfiguration)
            {
                WidthThresholdOne.CurrentValue = MinTimeInSeconds;
                WidthThresholdTwo.CurrentValue = _timePerDiv;
                _isDefaultWidthConfiguration = false;
            }

            driverOperations.ConfigureTriggerSource(AnalogSource.CurrentValue);
            driverOperations.ConfigureTriggerLevel(Level.CurrentValue);
            // Both width thresholds get a step of one twentieth of a division, refreshed on every
            // call.
            WidthThresholdOne.Interval = _timePerDiv / 20d;
            WidthThresholdTwo.Interval = _timePerDiv / 20d;
            double thresholdOne = WidthThresholdOne.CurrentValue;
            double thresholdTwo = WidthThresholdTwo.CurrentValue;
            // Ascending order again: 2 ms and 1 ms are sent as (1 ms, 2 ms).
            UpdateLevelOrThresholdOrder(ref thresholdOne, ref thresholdTwo);
            driverOperations.ConfigureTriggerWidth(WidthCondition.CurrentValue, Polarity.CurrentValue, thresholdOne, thresholdTwo);
            driverOperations.ConfigureTriggerCoupling(Coupling.CurrentValue);
            if (ExternalTriggerInputImpedance.Available)
            {
                driverOperations.ConfigureExternalTriggerImpedance(ExternalTriggerInputImpedance.CurrentValue);
            }
        }

        public void ConfigureWindowTrigger(IDriverOperations driverOperations)
        {
            CreateOrUpdateCouplingAttribute(AnalogSource.CurrentValueAsString);
            // On the first call after defaults, both window levels are centred on the current
            // channel's 50% point. Afterwards they are only refitted to the current range.
            if (_isDefaultWindowConfiguration)
            {
                UpdateLevelRangeAndValue(WindowLevelOne, GetDefaultWindowLevelOne());
                UpdateLevelRangeAndValue(WindowLevelTwo, GetDefaultWindowLevelTwo());
                _isDefaultWindowConfiguration = false;
            }
            else
            {
                UpdateLevelRangeAndValue(WindowLevelOne, WindowLevelOne.CurrentValue);
                UpdateLevelRangeAndValue(WindowLevelTwo, WindowLevelTwo.CurrentValue);
            }

            driverOperations.ConfigureTriggerSource(AnalogSource.CurrentValue);
            double levelOne = WindowLevelOne.CurrentValue;
            double levelTwo = WindowLevelTwo.CurrentValue;
            // Window levels are also sent low first, whatever order the attributes hold.
            UpdateLevelOrThresholdOrder(ref levelOne, ref levelTwo);
            driverOperations.ConfigureTriggerWindow(WindowMode.CurrentValue, levelOne, levelTwo);
            driverOperations.ConfigureTriggerCoupling(Coupling.CurrentValue);
            if (ExternalTriggerInputImpedance.Available)
            {
                driverOperations.ConfigureExternalTriggerImpedance(ExternalTriggerInputImpedance.CurrentValue);
            }
        }

        /// <summary>
        /// Software triggers carry no parameters here, so nothing is sent.
        /// </summary>
        public void ConfigureSoftwareTrigger(IDriverOperations driverOperations)
        {
        }

        /// <summary>
        /// Swaps the two values so that lowLevel ≤ highLevel. Equal values, and any comparison
        /// involving NaN, leave the pair as given.
        /// </summary>
        private static void UpdateLevelOrThresholdOrder(ref double lowLevel, ref double highLevel)
        {
            if (lowLevel > highLevel)
            {
                var temp = lowLevel;
                lowLevel = highLevel;
                highLevel = temp;
            }
        }

        /// <summary>
        /// An unsupported trigger type has nothing this class can send.
        /// </summary>
        public void ConfigureUnsupportedTrigger(IDriverOperations driverOperations)
        {
        }

        public void QueryAnalogEdgeTrigger(IDriverOperations driverOperations, BatchedAttributeSetter attributeSetter)
        {
            // All driver values are read first, then queued as setters on the batch, marked as
            // user actions, rather than written straight into the attributes.
            driverOperations.QueryTriggerSource(out var analogSource);
            driverOperations.QueryTriggerLevel(out double level);
            driverOperations.QueryTriggerEdge(out TriggerEdge edge);
            driverOperations.QueryTriggerCoupling(out TriggerCoupling coupling);

            attributeSetter.AddSetter(analogSource, AnalogSource, isUserAction: true);
            attributeSetter.AddSetter(level, Level, isUserAction: true);
            attributeSetter.AddSetter(edge, Edge, isUserAction: true);
            attributeSetter.AddSetter(coupling, Coupling, isUserAction: true);
            // Impedance is read only while the attribute is available, matching what the configure
            // path sends.
            if (ExternalTriggerInputImpedance.Available)
            {
                driverOperations.QueryExternalTriggerImpedance(out InputImpedance impedance);
                attributeSetter.AddSetter(impedance, ExternalTriggerInputImpedance, isUserAction: true);
            }
        }

        /// <summary>
        /// Immediate triggers have no parameters to read back.
        /// </summary>
        public void QueryImmediateTrigger(IDriverOperations driverOperations, BatchedAttributeSetter attributeSetter)
        {
        }

        public void QueryGlitchTrigger(IDriverOperations driverOperations, BatchedAttributeSetter attributeSetter)
        {
            driverOperations.QueryTriggerSource(out var analogSource);
            driverOperations.QueryTriggerLevel(out double level);
            // One glitch query returns condition, polarity and width together.
            driverOperations.QueryTriggerGlitch(out TriggerGlitchCondition glitchCondition, out TriggerPolarity polarity, out double width);
            driverOperations.QueryTriggerCoupling(out TriggerCoupling coupling);

            attributeSetter.AddSetter(analogSource, AnalogSource, isUserAction: true);
            attributeSetter.AddSetter(level, Level, isUserAction: true);
            attributeSetter.AddSetter(glitchCondition, GlitchCondition, isUserAction: true);
            attributeSetter.AddSetter(polarity, Polarity, isUserAction: true);
            attributeSetter.AddSetter(width, GlitchWidth, isUserAction: true);
            attributeSetter.AddSetter(coupling, Coupling, isUserAction: true);
            if (ExternalTriggerInputImpedance.Available)
            {
                driverOperations.QueryExternalTriggerImpedance(out InputImpedance impedance);
                attributeSetter.AddSetter(impedance, ExternalTriggerInputImpedance, isUserAction: true);
            }
        }

        public void QueryHysteresisTrigger(IDriverOperations driverOperations, BatchedAttributeSetter attributeSetter)
        {
            // The analog edge query supplies source, level, edge, coupling and impedance. Only
            // hysteresis is read here.
            QueryAnalogEdgeTrigger(driverOperations, attributeSetter);
            driverOperations.QueryTriggerHysteresis(out double hysteresis);
            // Recording the driver's value lets ConfigureHysteresisTrigger treat it as unedited
            // unless the user changes it afterwards.
            _previousHysteresis = hysteresis;
            attributeSetter.AddSetter(hysteresis, Hysteresis, isUserAction: true);
        }

        public void QueryDigitalEdgeTrigger(IDriverOperations driverOperations, BatchedAttributeSetter attributeSetter)
        {
            driverOperations.QueryTriggerSource(out var source);
            // A terminal the driver reports but the list lacks is added first. The new dictionary
            // copies the current pairs plus the new one, and an action queued ahead of the setter
            // installs it, so the setter never targets a value missing from the list.
            if (!DigitalSource.SupportedEnumValueInformationPairs.ContainsKey(source))
            {
                var newSources = new Dictionary<string, IEnumValueInformation>(DigitalSource.SupportedEnumValueInformationPairs)
                {
                    [source] = new EnumValueInformation(source)
                };
                attributeSetter.AddAction(() => DigitalSource.UpdateSupportedEnumValueInformationPairs(newSources), isUserAction: true);
            }
            attributeSetter.AddSetter(source, DigitalSource, isUserAction: true);

            driverOperations.QueryTriggerEdge(out TriggerEdge edge);
            attributeSetter.AddSetter(edge, Edge, isUserAction: true);
        }

        public void QueryRuntTrigger(IDriverOperations driverOperations, BatchedAttributeSetter attributeSetter)
        {
            driverOperations.QueryTriggerSource(out var analogSource);
            driverOperations.QueryTriggerRunt(out TriggerPolarity polarity, out double threshold1, out double threshold2);
            driverOperations.QueryTriggerCoupling(out TriggerCoupling coupling);

            attributeSetter.AddSetter(analogSource, AnalogSource, isUserAction: true);
            attributeSetter.AddSetter(polarity, Polarity, isUserAction: true);
            // The driver returns the pair in ascending order, and this keeps each attribute on the
            // side it had. Say the attributes hold one = 0.5 and two = -0.5, and the driver
            // returns (-0.5, 0.5). Since one is not below two, one gets 0.5 and two gets -0.5.
            // Equal values take the swapped branch, which gives the same result.
            if (RuntThresholdOne.CurrentValue < RuntThresholdTwo.CurrentValue)
            {
                attributeSetter.AddSetter(threshold1, RuntThresholdOne, isUserAction: true);
                attributeSetter.AddSetter(threshold2, RuntThresholdTwo, isUserAction: true);
            }
            else
            {
                attributeSetter.AddSetter(threshold2, RuntThresholdOne, isUserAction: true);
                attributeSetter.AddSetter(threshold1, RuntThresholdTwo, isUserAction: true);
            }
            attributeSetter.AddSetter(coupling, Coupling, isUserAction: true);
            if (ExternalTriggerInputImpedance.Available)
            {
                driverOperations.QueryExternalTriggerImpedance(out InputImpedance impedance);
                attributeSetter.AddSetter(impedance, ExternalTriggerInputImpedance, isUserAction: true);
            }
        }

        public void QueryWidthTrigger(IDriverOperations driverOperations, BatchedAttributeSetter attributeSetter)
        {
            driverOperations.QueryTriggerSource(out var analogSource);
            driverOperations.QueryTriggerLevel(out double level);
            driverOperations.QueryTriggerWidth(out TriggerWidthCondition widthCondition, out TriggerPolarity polarity, out double threshold1, out double threshold2);
            driverOperations.QueryTriggerCoupling(out TriggerCoupling coupling);

            attributeSetter.AddSetter(analogSource, AnalogSource, isUserAction: true);
            attributeSetter.AddSetter(level, Level, isUserAction: true);
            attributeSetter.AddSetter(widthCondition, WidthCondition, isUserAction: true);
            attributeSetter.AddSetter(polarity, Polarity, isUserAction: true);
            // Same rule for the width thresholds: whichever attribute was the larger stays the
            // larger after the ascending driver values are applied.
            if (WidthThresholdOne.CurrentValue < WidthThresholdTwo.CurrentValue)
            {
                attributeSetter.AddSetter(threshold1, WidthThresholdOne, isUserAction: true);
                attributeSetter.AddSetter(threshold2, WidthThresholdTwo, isUserAction: true);
            }
            else
            {
                attributeSetter.AddSetter(threshold2, WidthThresholdOne, isUserAction: true);
                attributeSetter.AddSetter(threshold1, WidthThresholdTwo, isUserAction: true);
            }
            attributeSetter.AddSetter(coupling, Coupling, isUserAction: true);
            if (ExternalTriggerInputImpedance.Available)
            {
                driverOperations.QueryExternalTriggerImpedance(out InputImpedance impedance);
                attributeSetter.AddSetter(impedance, ExternalTriggerInputImpedance, isUserAction: true);
            }
        }

        public void QueryWindowTrigger(IDriverOperations driverOperations, BatchedAttributeSetter attributeSetter)
        {
            driverOperations.QueryTriggerSource(out var analogSource);
            driverOperations.QueryTriggerWindow(out TriggerWindowCondition windowMode, out double levelOne, out double levelTwo);
            driverOperations.QueryTriggerCoupling(out TriggerCoupling internalCoupling);

            attributeSetter.AddSetter(analogSource, AnalogSource, isUserAction: true);
            attributeSetter.AddSetter(windowMode, WindowMode, isUserAction: true);
            // Same rule for the window levels, restoring the user's order over the ascending
            // values the driver returns.
            if (WindowLevelOne.CurrentValue < WindowLevelTwo.CurrentValue)
            {
                attributeSetter.AddSetter(levelOne, WindowLevelOne, isUserAction: true);
                attributeSetter.AddSetter(levelTwo, WindowLevelTwo, isUserAction: true);
            }
            else
            {
                attributeSetter.AddSetter(levelTwo, WindowLevelOne, isUserAction: true);
                attributeSetter.AddSetter(levelOne, WindowLevelTwo, isUserAction: true);
            }
            attributeSetter.AddSetter(internalCoupling, Coupling, isUserAction: true);
            if (ExternalTriggerInputImpedance.Available)
            {
                driverOperations.QueryExternalTriggerImpedance(out InputImpedance impedance);
                attributeSetter.AddSetter(impedance, ExternalTriggerInputImpedance, isUserAction: true);
            }
        }

        /// <summary>
        /// Software triggers have no parameters to read back.
        /// </summary>
        public void QuerySoftwareTrigger(IDriverOperations driverOperations, BatchedAttributeSetter attributeSetter)
        {
        }

        public void QueryUnsupportedTrigger(IDriverOperations driverOperations, BatchedAttributeSetter attributeSetter)
        {
        }

        /// <summary>
        /// Tier-two controls for analog edge: source, level with auto-increment and nudge buttons,
        /// slope and coupling, followed by impedance only while that attribute is available.
        /// </summary>
        public IEnumerable<IViewModelAttribute> CreateAnalogEdgeTriggerTierTwoViewModelAttributes(IAttributeUpdateStrategy attributeUpdateStrategy, IGroupViewModelAttribute parent)
        {
            var viewModelAttributes = new List<IViewModelAttribute>
            {
                AnalogSource.CreateEnumViewModelAttribute(attributeUpdateStrategy, parent, Strings.Source),
                Level.CreateDoubleViewModelAttribute(attributeUpdateStrategy, parent, Strings.Level, NumericTextBoxInteractionModes.AutoIncrementOnCommit | NumericTextBoxInteractionModes.NudgeButtons),
                Edge.CreateEnumViewModelAttribute(attributeUpdateStrategy, parent, Strings.Slope),
                Coupling.CreateEnumViewModelAttribute(attributeUpdateStrategy, parent, Strings.Coupling)
            };
            if (ExternalTriggerInputImpedance.Available)
            {
                // With a single supported impedance this control is created read-only; see
                // CreateExternalTriggerInputImpedanceViewModelAttribute.
                var inputImpedance = CreateExternalTriggerInputImpedanceViewModelAttribute(attributeUpdateStrategy, parent);
                viewModelAttributes.Add(inputImpedance);
            }
            return viewModelAttributes;
        }

        /// <summary>
        /// Immediate triggers show no tier-two controls.
        /// </summary>
        public IEnumerable<IViewModelAttribute> CreateImmediateTriggerTierTwoViewModelAttributes(IAttributeUpdateStrategy attributeUpdateStrategy, IGroupViewModelAttribute parent)
        {
            return Enumerable.Empty<IViewModelAttribute>();
        }

        /// <summary>
        /// The glitch list adds condition, polarity and width between level and coupling, with the
        /// same conditional impedance at the end.
        /// </summary>
        public IEnumerable<IViewModelAttribute> CreateGlitchTriggerTierTwoViewModelAttributes(IAttributeUpdateStrategy attributeUpdateStrategy, IGroupViewModelAttribute parent)
        {
            var viewModelAttributes = new List<IViewModelAttribute>
            {
                AnalogSource.CreateEnumViewModelAttribute(attributeUpdateStrategy, parent, Strings.Source),
                Level.CreateDoubleViewModelAttribute(attributeUpdateStrategy, parent, Strings.Level, NumericTextBoxInteractionModes.AutoIncrementOnCommit | NumericTextBoxInteractionModes.NudgeButtons),
                GlitchCondition.CreateEnumViewModelAttribute(attributeUpdateStrategy, parent, Strings.GlitchCondition),
                Polarity.CreateEnumViewModelAttribute(attributeUpdateStrategy, parent, Strings.Polarity),
                GlitchWidth.CreateDoubleViewModelAttribute(attributeUpdateStrategy, parent, Strings.GlitchWidth, NumericTextBoxInteractionModes.AutoIncrementOnCommit | NumericTextBoxInteractionModes.NudgeButtons),
                Coupling.CreateEnumViewModelAttribute(attributeUpdateStrategy, parent, Strings.Coupling)
            };
            if (ExternalTriggerInputImpedance.Available)
            {
                var inputImpedance = CreateExternalTriggerInputImpedanceViewModelAttribute(attributeUpdateStrategy, parent);
                viewModelAttributes.Add(inputImpedance);
            }
            return viewModelAttributes;
        }

        public IEnumerable<IViewModelAttribute> CreateHysteresisTriggerTierTwoViewModelAttributes(IAttributeUpdateStrategy attributeUpdateStrategy, IGroupViewModelAttribute parent)
        {
            // Reuses the whole analog edge list, including any impedance control, and appends
            // hysteresis last.
            var viewModelAttributes = new List<IViewModelAttribute>(
                CreateAnalogEdgeTriggerTierTwoViewModelAttributes(attributeUpdateStrategy, parent));
            viewModelAttributes.Add(Hysteresis.CreateDoubleViewModelAttribute(attributeUpdateStrategy, parent, Strings.Hysteresis, NumericTextBoxInteractionModes.AutoIncrementOnCommit | NumericTextBoxInteractionModes.NudgeButtons));
            return viewModelAttributes;
        }

        public IEnumerable<IViewModelAttribute> CreateDigitalEdgeTriggerTierTwoViewModelAttributes(IAttributeUpdateStrategy attributeUpdateStrategy, IGroupViewModelAttribute parent)
        {
            // Digital edge shows only its source and slope, with no coupling or impedance.
            return new IEnumViewModelAttribute[]
            {
                DigitalSource.CreateEnumViewModelAttribute(attributeUpdateStrategy, parent, Strings.Source),
                Edge.CreateEnumViewModelAttribute(attributeUpdateStrategy, parent, Strings.Slope)
            };
        }

        /// <summary>
        /// Runt shows polarity and two thresholds but no level, because the thresholds replace it.
        /// </summary>
        public IEnumerable<IViewModelAttribute> CreateRuntTriggerTierTwoViewModelAttributes(IAttributeUpdateStrategy attributeUpdateStrategy, IGroupViewModelAttribute parent)
        {
            var viewModelAttributes = new List<IViewModelAttribute>
            {
                AnalogSource.CreateEnumViewModelAttribute(attributeUpdateStrategy, parent, Strings.Source),
                Polarity.CreateEnumViewModelAttribute(attributeUpdateStrategy, parent, Strings.Polarity),
                RuntThresholdOne.CreateDoubleViewModelAttribute(attributeUpdateStrategy, parent, Strings.ThresholdOne, NumericTextBoxInteractionModes.AutoIncrementOnCommit | NumericTextBoxInteractionModes.NudgeButtons),
                RuntThresholdTwo.CreateDoubleViewModelAttribute(attributeUpdateStrategy, parent, Strings.ThresholdTwo, NumericTextBoxInteractionModes.AutoIncrementOnCommit | NumericTextBoxInteractionModes.NudgeButtons),
                Coupling.CreateEnumViewModelAttribute(attributeUpdateStrategy, parent, Strings.Coupling)
            };
            if (ExternalTriggerInputImpedance.Available)
            {
                var inputImpedance = CreateExternalTriggerInputImpedanceViewModelAttribute(attributeUpdateStrategy, parent);
                viewModelAttributes.Add(inputImpedance);
            }
            return viewModelAttributes;
        }

        /// <summary>
        /// Width shows level, condition, polarity and the two time thresholds, plus the conditional
        /// impedance.
        /// </summary>
        public IEnumerable<IViewModelAttribute> CreateWidthTriggerTierTwoViewModelAttributes(IAttributeUpdateStrategy attributeUpdateStrategy, IGroupViewModelAttribute parent)
        {
            var viewModelAttributes = new List<IViewModelAttribute>
            {
                AnalogSource.CreateEnumViewModelAttribute(attributeUpdateStrategy, parent, Strings.Source),
                Level.CreateDoubleViewModelAttribute(attributeUpdateStrategy, parent, Strings.Level, NumericTextBoxInteractionModes.AutoIncrementOnCommit | NumericTextBoxInteractionModes.NudgeButtons),
                WidthCondition.CreateEnumViewModelAttribute(attributeUpdateStrategy, parent, Strings.WidthCondition),
                Polarity.CreateEnumViewModelAttribute(attributeUpdateStrategy, parent, Strings.Polarity),
                WidthThresholdOne.CreateDoubleViewModelAttribute(attributeUpdateStrategy, parent, Strings.WidthThresholdOne, NumericTextBoxInteractionModes.AutoIncrementOnCommit | NumericTextBoxInteractionModes.NudgeButtons),
                WidthThresholdTwo.CreateDoubleViewModelAttribute(attributeUpdateStrategy, parent, Strings.WidthThresholdTwo, NumericTextBoxInteractionModes.AutoIncrementOnCommit | NumericTextBoxInteractionModes.NudgeButtons),
                Coupling.CreateEnumViewModelAttribute(attributeUpdateStrategy, parent, Strings.Coupling)
            };
            if (ExternalTriggerInputImpedance.Available)
            {
                var inputImpedance = CreateExternalTriggerInputImpedanceViewModelAttribute(attributeUpdateStrategy, parent);
                viewModelAttributes.Add(inputImpedance);
            }
            return viewModelAttributes;
        }

        /// <summary>
        /// Window shows mode and two levels but no single level or polarity.
        /// </summary>
        public IEnumerable<IViewModelAttribute> CreateWindowTriggerTierTwoViewModelAttributes(IAttributeUpdateStrategy attributeUpdateStrategy, IGroupViewModelAttribute parent)
        {
            var viewModelAttributes = new List<IViewModelAttribute>
            {
                AnalogSource.CreateEnumViewModelAttribute(attributeUpdateStrategy, parent, Strings.Source),
                WindowMode.CreateEnumViewModelAttribute(attributeUpdateStrategy, parent, Strings.WindowMode),
                WindowLevelOne.CreateDoubleViewModelAttribute(attributeUpdateStrategy, parent, Strings.LevelOne, NumericTextBoxInteractionModes.AutoIncrementOnCommit | NumericTextBoxInteractionModes.NudgeButtons),
                WindowLevelTwo.CreateDoubleViewModelAttribute(attributeUpdateStrategy, parent, Strings.LevelTwo, NumericTextBoxInteractionModes.AutoIncrementOnCommit | NumericTextBoxInteractionModes.NudgeButtons),
                Coupling.CreateEnumViewModelAttribute(attributeUpdateStrategy, parent, Strings.Coupling)
            };
            if (ExternalTriggerInputImpedance.Available)
            {
                var inputImpedance = CreateExternalTriggerInputImpedanceViewModelAttribute(attributeUpdateStrategy, parent);
                viewModelAttributes.Add(inputImpedance);
            }
            return viewModelAttributes;
        }

        /// <summary>
        /// Software triggers show no tier-two controls.
        /// </summary>
        public IEnumerable<IViewModelAttribute> CreateSoftwareTriggerTierTwoViewModelAttributes(IAttributeUpdateStrategy attributeUpdateStrategy, IGroupViewModelAttribute parent)
        {
            return Enumerable.Empty<IViewModelAttribute>();
        }

        public IEnumerable<IViewModelAttribute> CreateUnsupportedTriggerTierTwoViewModelAttributes(IAttributeUpdateStrategy attributeUpdateStrategy, IGroupViewModelAttribute parent)
        {
            // Unsupported types show only the driver's trigger type text, as a label without a
            // caption.
            return new[] { DriverTriggerTypeAsString.CreateReadOnlyStringViewModelAttribute(attributeUpdateStrategy, parent, string.Empty, StringControlType.Label, ViewModelAttributeOptions.HideLabel) };
        }

        public void AddAnalogEdgeTriggerSettingsPanelViewModelAttributes(ISettingsPanelViewModelAttributeBuilder builder, TriggerSettings parent, IInstrument instrument)
        {
            // Every panel starts with the shared source-and-mode row. Analog panels pass
            // AnalogSource and the digital panel passes DigitalSource.
            AddSourceAndModeAttributes(AnalogSource, parent.TriggerMode, builder);

            using (builder.AddRow())
            {
                builder.AddItem(Edge.CreateEnumViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.Slope));
                builder.AddItem(Level.CreateDoubleViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.Level, NumericTextBoxInteractionModes.AutoIncrementOnCommit | NumericTextBoxInteractionModes.NudgeButtons));
                // The 50% button is built on demand through CustomVisualFactory for the given
                // instrument, filling the third cell of the row.
                builder.AddCustomItem(new CustomVisualFactory(() => CreateFiftyPercentButton(instrument)));
            }
        }

        /// <summary>
        /// Immediate triggers add nothing to the settings panel.
        /// </summary>
        public void AddImmediateTriggerSettingsPanelViewModelAttributes(ISettingsPanelViewModelAttributeBuilder builder, TriggerSettings parent, IInstrument instrument)
        {
        }

        public void AddGlitchTriggerSettingsPanelViewModelAttributes(ISettingsPanelViewModelAttributeBuilder builder, TriggerSettings parent, IInstrument instrument)
        {
            AddSourceAndModeAttributes(AnalogSource, parent.TriggerMode, builder);

            using (builder.AddRow())
            {
                builder.AddItem(Polarity.CreateEnumViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.Polarity));
                builder.AddItem(Level.CreateDoubleViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.Level, NumericTextBoxInteractionModes.AutoIncrementOnCommit | NumericTextBoxInteractionModes.NudgeButtons));
                builder.AddCustomItem(new CustomVisualFactory(() => CreateFiftyPercentButton(instrument)));
            }

            using (builder.AddRow())
            {
                builder.AddItem(GlitchCondition.CreateEnumViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.GlitchCondition));
                builder.AddItem(GlitchWidth.CreateDoubleViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.GlitchWidth, NumericTextBoxInteractionModes.AutoIncrementOnCommit | NumericTextBoxInteractionModes.NudgeButtons));
                // The null item pads the row to three cells, like the other rows.
                builder.AddItem(null);
            }
        }

        public void AddHysteresisTriggerSettingsPanelViewModelAttributes(ISettingsPanelViewModelAttributeBuilder builder, TriggerSettings parent, IInstrument instrument)
        {
            // The hysteresis panel is the full analog edge panel plus a row holding only the
            // hysteresis control and two empty cells.
            AddAnalogEdgeTriggerSettingsPanelViewModelAttributes(builder, parent, instrument);

            using (builder.AddRow())
            {
                builder.AddItem(Hysteresis.CreateDoubleViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.Hysteresis, NumericTextBoxInteractionModes.AutoIncrementOnCommit | NumericTextBoxInteractionModes.NudgeButtons));
                builder.AddItem(null);
                builder.AddItem(null);
            }
        }

        public void AddDigitalEdgeTriggerSettingsPanelViewModelAttributes(ISettingsPanelViewModelAttributeBuilder builder, TriggerSettings parent, IInstrument instrument)
        {
            // The digital panel uses DigitalSource in the source row and shows only slope in its
            // second row.
            AddSourceAndModeAttributes(DigitalSource, parent.TriggerMode, builder);

            using (builder.AddRow())
            {
                builder.AddItem(Edge.CreateEnumViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.Slope));
                builder.AddItem(null);
                builder.AddItem(null);
            }
        }

        public void AddRuntTriggerSettingsPanelViewModelAttributes(ISettingsPanelViewModelAttributeBuilder builder, TriggerSettings parent, IInstrument instrument)
        {
            // The runt panel has no level or 50% button; polarity and the two thresholds share one
            // row.
            AddSourceAndModeAttributes(AnalogSource, parent.TriggerMode, builder);

            using (builder.AddRow())
            {
                builder.AddItem(Polarity.CreateEnumViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.Polarity));
                builder.AddItem(RuntThresholdOne.CreateDoubleViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.ThresholdOne, NumericTextBoxInteractionModes.AutoIncrementOnCommit | NumericTextBoxInteractionModes.NudgeButtons));
                builder.AddItem(RuntThresholdTwo.CreateDoubleViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.ThresholdTwo, NumericTextBoxInteractionModes.AutoIncrementOnCommit | NumericTextBoxInteractionModes.NudgeButtons));
            }
        }

        public void AddWidthTriggerSettingsPanelViewModelAttributes(ISettingsPanelViewModelAttributeBuilder builder, TriggerSettings parent, IInstrument instrument)
        {
            // The width panel puts polarity, level and the 50% button in one row, and condition
            // with the two time thresholds in the next.
            AddSourceAndModeAttributes(AnalogSource, parent.TriggerMode, builder);

            using (builder.AddRow())
            {
                builder.AddItem(Polarity.CreateEnumViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.Polarity));
                builder.AddItem(Level.CreateDoubleViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.Level, NumericTextBoxInteractionModes.AutoIncrementOnCommit | NumericTextBoxInteractionModes.NudgeButtons));
                builder.AddCustomItem(new CustomVisualFactory(() => CreateFiftyPercentButton(instrument)));
            }

            using (builder.AddRow())
            {
                builder.AddItem(WidthCondition.CreateEnumViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.WidthCondition));
                builder.AddItem(WidthThresholdOne.CreateDoubleViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.WidthThresholdOne, NumericTextBoxInteractionModes.AutoIncrementOnCommit | NumericTextBoxInteractionModes.NudgeButtons));
                builder.AddItem(WidthThresholdTwo.CreateDoubleViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.WidthThresholdTwo, NumericTextBoxInteractionModes.AutoIncrementOnCommit | NumericTextBoxInteractionModes.NudgeButtons));
            }
        }

        public void AddWindowTriggerSettingsPanelViewModelAttributes(ISettingsPanelViewModelAttributeBuilder builder, TriggerSettings parent, IInstrument instrument)
        {
            // The window panel puts mode and both levels in one row after the source row.
            AddSourceAndModeAttributes(AnalogSource, parent.TriggerMode, builder);

            using (builder.AddRow())
            {
                builder.AddItem(WindowMode.CreateEnumViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.WindowMode));
                builder.AddItem(WindowLevelOne.CreateDoubleViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.LevelOne, NumericTextBoxInteractionModes.AutoIncrementOnCommit | NumericTextBoxInteractionModes.NudgeButtons));
                builder.AddItem(WindowLevelTwo.CreateDoubleViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.LevelTwo, NumericTextBoxInteractionModes.AutoIncrementOnCommit | NumericTextBoxInteractionModes.NudgeButtons));
            }
        }

        /// <summary>
        /// Software and unsupported types add nothing to the settings panel.
        /// </summary>
        public void AddSoftwareTriggerSettingsPanelViewModelAttributes(ISettingsPanelViewModelAttributeBuilder builder, TriggerSettings parent, IInstrument instrument)
        {
        }

        public void AddUnsupportedTriggerSettingsPanelViewModelAttributes(ISettingsPanelViewModelAttributeBuilder builder, TriggerSettings parent, IInstrument instrument)
        {
        }

        /// <summary>
        /// Export entries pair a display value with a full name. Numeric attributes use
        /// FormattedValueWithUnits and enums their string form; impedance is included only while
        /// available.
        /// </summary>
        public IEnumerable<IAttributeDisplayInformation> CollectAnalogEdgeTriggerAttributesForTestStandExport()
        {
            var analogEdgeTriggerAttributes = new List<IAttributeDisplayInformation>
            {
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(AnalogSource.CurrentValueAsString, Strings.TriggerSourceFullName),
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(Level.FormattedValueWithUnits, Strings.TriggerLevelFullName),
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(Edge.CurrentValueAsString, Strings.TriggerSlopeFullName),
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(Coupling.CurrentValueAsString, Strings.TriggerCouplingFullName)
            };
            if (ExternalTriggerInputImpedance.Available)
            {
                analogEdgeTriggerAttributes.Add(AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(ExternalTriggerInputImpedance.CurrentValueAsString, Strings.ExternalTriggerInputImpedanceFullName));
            }
            return analogEdgeTriggerAttributes;
        }

        /// <summary>
        /// Immediate triggers export no attributes.
        /// </summary>
        public IEnumerable<IAttributeDisplayInformation> CollectImmediateTriggerAttributesForTestStandExport()
        {
            return Enumerable.Empty<IAttributeDisplayInformation>();
        }

        public IEnumerable<IAttributeDisplayInformation> CollectGlitchTriggerAttributesForTestStandExport()
        {
            var glitchTriggerAttributes = new List<IAttributeDisplayInformation>
            {
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(AnalogSource.CurrentValueAsString, Strings.TriggerSourceFullName),
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(GlitchCondition.CurrentValueAsString, Strings.GlitchConditionFullName),
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(Polarity.CurrentValueAsString, Strings.TriggerPolarityFullName),
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(GlitchWidth.FormattedValueWithUnits, Strings.GlitchWidthFullName),
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(Level.FormattedValueWithUnits, Strings.TriggerLevelFullName),
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(Coupling.CurrentValueAsString, Strings.TriggerCouplingFullName)
            };
            if (ExternalTriggerInputImpedance.Available)
            {
                glitchTriggerAttributes.Add(AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(ExternalTriggerInputImpedance.CurrentValueAsString, Strings.ExternalTriggerInputImpedanceFullName));
            }
            return glitchTriggerAttributes;
        }

        public IEnumerable<IAttributeDisplayInformation> CollectHysteresisTriggerAttributesForTestStandExport()
        {
            // Hysteresis export is the analog edge list with the hysteresis value appended.
            var hysteresisTriggerAttributes = new List<IAttributeDisplayInformation>(
                CollectAnalogEdgeTriggerAttributesForTestStandExport());
            hysteresisTriggerAttributes.Add(AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(Hysteresis.FormattedValueWithUnits, Strings.Hysteresis));
            return hysteresisTriggerAttributes;
        }

        /// <summary>
        /// Digital edge exports only source and slope.
        /// </summary>
        public IEnumerable<IAttributeDisplayInformation> CollectDigitalEdgeTriggerAttributesForTestStandExport()
        {
            return new[]
            {
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(DigitalSource.CurrentValueAsString, Strings.TriggerSourceFullName),
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(Edge.CurrentValueAsString, Strings.TriggerSlopeFullName)
            };
        }

        public IEnumerable<IAttributeDisplayInformation> CollectRuntTriggerAttributesForTestStandExport()
        {
            // Runt export lists both thresholds as formatted voltages, in attribute order rather
            // than ascending order.
            var runtTriggerAttributes = new List<IAttributeDisplayInformation>
            {
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(AnalogSource.CurrentValueAsString, Strings.TriggerSourceFullName),
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(Polarity.CurrentValueAsString, Strings.TriggerPolarityFullName),
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(RuntThresholdOne.FormattedValueWithUnits, Strings.ThresholdOneFullName),
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(RuntThresholdTwo.FormattedValueWithUnits, Strings.ThresholdTwoFullName),
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(Coupling.CurrentValueAsString, Strings.TriggerCouplingFullName)
            };
            if (ExternalTriggerInputImpedance.Available)
            {
                runtTriggerAttributes.Add(AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(ExternalTriggerInputImpedance.CurrentValueAsString, Strings.ExternalTriggerInputImpedanceFullName));
            }
            return runtTriggerAttributes;
        }

        public IEnumerable<IAttributeDisplayInformation> CollectWidthTriggerAttributesForTestStandExport()
        {
            // Width export includes the level next to the two time thresholds, because the width
            // trigger also uses a level.
            var widthTriggerAttributes = new List<IAttributeDisplayInformation>
            {
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(AnalogSource.CurrentValueAsString, Strings.TriggerSourceFullName),
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(WidthCondition.CurrentValueAsString, Strings.WidthConditionFullName),
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(Polarity.CurrentValueAsString, Strings.TriggerPolarityFullName),
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(WidthThresholdOne.FormattedValueWithUnits, Strings.WidthThresholdOneFullName),
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(WidthThresholdTwo.FormattedValueWithUnits, Strings.WidthThresholdTwoFullName),
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(Level.FormattedValueWithUnits, Strings.TriggerLevelFullName),
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(Coupling.CurrentValueAsString, Strings.TriggerCouplingFullName)
            };
            if (ExternalTriggerInputImpedance.Available)
            {
                widthTriggerAttributes.Add(AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(ExternalTriggerInputImpedance.CurrentValueAsString, Strings.ExternalTriggerInputImpedanceFullName));
            }
            return widthTriggerAttributes;
        }

        public IEnumerable<IAttributeDisplayInformation> CollectWindowTriggerAttributesForTestStandExport()
        {
            // Window export lists mode and both levels with their units, plus coupling.
            var windowTriggerAttributes = new List<IAttributeDisplayInformation>
            {
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(AnalogSource.CurrentValueAsString, Strings.TriggerSourceFullName),
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(WindowMode.CurrentValueAsString, Strings.WindowMode),
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(WindowLevelOne.FormattedValueWithUnits, Strings.LevelOneFullName),
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(WindowLevelTwo.FormattedValueWithUnits, Strings.LevelTwoFullName),
                AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(Coupling.CurrentValueAsString, Strings.TriggerCouplingFullName)
            };
            if (ExternalTriggerInputImpedance.Available)
            {
                windowTriggerAttributes.Add(AttributeDisplayInformationFactory.CreateAttributeDisplayInformation(ExternalTriggerInputImpedance.CurrentValueAsString, Strings.InputImpedance));
            }
            return windowTriggerAttributes;
        }

        /// <summary>
        /// Software and unsupported types export nothing.
        /// </summary>
        public IEnumerable<IAttributeDisplayInformation> CollectSoftwareTriggerAttributesForTestStandExport()
        {
            return Enumerable.Empty<IAttributeDisplayInformation>();
        }

        public IEnumerable<IAttributeDisplayInformation> CollectUnsupportedTriggerAttributesForTestStandExport()
        {
            return Enumerable.Empty<IAttributeDisplayInformation>();
        }

        /// <summary>
        /// Persistence clearing and averaging reset both use the same full attribute list as
        /// synchronization.
        /// </summary>
        public IEnumerable<IAttribute> CollectAttributesCausingPersistenceClear()
        {
            return ListOfAllAttributes;
        }

        public IEnumerable<IAttribute> CollectAttributesCausingAveragingReset()
        {
            return ListOfAllAttributes;
        }

        /// <summary>
        /// Export fails only when the source matches a hardware channel outside the chosen site.
        /// Sources that match no hardware channel, such as external inputs, pass. Failure returns
        /// the error text; success returns an empty message.
        /// </summary>
        public (bool, string) CanExportAnalogTriggerToTestStand()
        {
            var currentSource = AnalogSource.CurrentValue;
            var source = _channelCollection.HardwareChannels.FirstOrDefault(x => x.Source.CurrentValue == currentSource);
            if (source != null && !IsChannelInChosenSite(source))
            {
                return (false, Strings.AnalogTriggerSourceNotInSiteExportError);
            }
            return (true, string.Empty);
        }

        /// <summary>
        /// Used for trigger types with nothing site-dependent to check.
        /// </summary>
        public (bool, string) CanAlwaysExportTriggerToTestStand()
        {
            return (true, string.Empty);
        }

        /// <summary>
        /// Unsupported types can never be exported, and carry an empty message.
        /// </summary>
        public (bool, string) CanExportUnsupportedTriggerToTestStand()
        {
            return (false, string.Empty);
        }

        #endregion ITriggerConfiguration

        #region Attribute Configuration

        /// <summary>
        /// Updates the availability of attributes depending on the trigger type.
        /// </summary>
        /// <param name="currentTriggerType">
        /// The current trigger type.
        /// </param>
        public void UpdateAttributeAvailability(TriggerType currentTriggerType)
        {
            // Hides everything, then re-marks the attributes of the given type. Types without a
            // case, such as immediate, software and unsupported, leave only
            // DriverTriggerTypeAsString available.
            ChangeAvailabilityOfAllAttributes(false);
            switch (currentTriggerType)
            {
                case TriggerType.AnalogEdge:
                    MarkAnalogEdgeAttributesAvailable();
                    break;
                case TriggerType.Glitch:
                    MarkGlitchAttributesAvailable();
                    break;
                // Hysteresis is the analog edge set plus the hysteresis attribute.
                case TriggerType.Hysteresis:
                    MarkAnalogEdgeAttributesAvailable();
                    Hysteresis.MarkAvailable();
                    break;
                case TriggerType.Digital:
                    MarkDigitalEdgeAttributesAvailable();
                    break;
                case TriggerType.Runt:
                    MarkRuntAttributesAvailable();
                    break;
                case TriggerType.Width:
                    MarkWidthAttributesAvailable();
                    break;
                case TriggerType.Window:
                    MarkWindowAttributesAvailable();
                    break;
            }
            // The driver trigger type text stays available whatever the type.
            DriverTriggerTypeAsString.MarkAvailable();
        }

        #endregion Attribute Configuration

        #region Attribute Creation

        public void CreateOrUpdateAnalogSourceAttribute()
        {
            // Supported pairs and the default are computed before the attribute is touched. The
            // not-in-site error entry can only be added if AnalogSource was already available at
            // this point, because the site helper returns null for an unavailable source.
            var supportedPairs = GetSupportedAnalogSourcePairs();
            _defaultAnalogSource = supportedPairs.Keys.FirstOrDefault();
            // First call, from the constructor: creates the attribute with the first supported
            // source as its value.
            if (AnalogSource is null)
            {
                var defaultValue = supportedPairs.FirstOrDefault().Key;
                AnalogSource = AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.MonitorModeReadOnly,
                    UpdateBehavior.IndicatorValueImmediately,
                    new HelpSource("Scope.Trigger.AnalogSource"),
                    supportedPairs, defaultValue);
            }
            else
            {
                // Availability is saved, the attribute is marked available for the update, and the
                // hidden state is restored afterwards, so refreshing the list never changes
                // availability.
                var wasAttributeAvailable = AnalogSource.Available;
                AnalogSource.MarkAvailable();
                var sourceValue = AnalogSource.CurrentValue;
                switch (sourceValue)
                {
                    // A bare 'TRIG' becomes '<first active device>/TRIG'. This case and the next
                    // need at least one active device, because First throws
                    // InvalidOperationException on an empty sequence.
                    case ExternalTriggerString:
                        AnalogSource.UpdateSupportedEnumValueInformationPairsAndValue(supportedPairs, _channelCollection.ActiveDevices.First() + '/' + ExternalTriggerString);
                        break;
                    // A channel-prefixed source with no device part keeps its second
                    // space-separated token, prefixed with the first device name and '/'. For
                    // example, '<prefix> 3' becomes '<device>/3'. The value needs a space after
                    // the prefix for index 1 to exist.
                    case string _ when sourceValue.Contains(Scope.Internal.Constants.ChannelSourceNamePrefix) && sourceValue.Contains('/') is false:
                        var deviceChannel = AnalogSource.CurrentValue.Split(' ')[1];
                        AnalogSource.UpdateSupportedEnumValueInformationPairsAndValue(supportedPairs, _channelCollection.ActiveDevices.First() + '/' + deviceChannel);
                        break;
                    // A source still offered keeps its value and only the list changes; any other
                    // source falls back to the first supported one.
                    case string _ when supportedPairs.ContainsKey(AnalogSource.CurrentValue):
                        AnalogSource.UpdateSupportedEnumValueInformationPairs(supportedPairs);
                        break;
                    default:
                        AnalogSource.UpdateSupportedEnumValueInformationPairsAndValue(supportedPairs, _defaultAnalogSource);
                        break;
                }

                if (wasAttributeAvailable is false)
                {
                    AnalogSource.MarkNotAvailable();
                }
            }
        }

        public void CreateOrUpdateDigitalSourceAttribute(ITerminalsInformation terminalsInformation)
        {
            var supportedPairs = GetSupportedDigitalSourcePairs(terminalsInformation);
            var pxiTrig0PathString = string.Empty;
            // Only the first active device is checked for a PXI_Trig0 terminal. With no device the
            // path stays empty, and the first supported key normally becomes the default.
            var device = _channelCollection.ActiveDevices.FirstOrDefault();
            if (device != null)
            {
                pxiTrig0PathString = "/" + device + "/" + PXITrig0String;
            }

            _defaultDigitalSource = supportedPairs.ContainsKey(pxiTrig0PathString) ? pxiTrig0PathString : supportedPairs.Keys.FirstOrDefault();
            if (DigitalSource is null)
            {
                DigitalSource = AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.MonitorModeReadOnly,
                    UpdateBehavior.IndicatorValueImmediately,
                    new HelpSource("Scope.Trigger.DigitalSource"),
                    supportedPairs,
                    _defaultDigitalSource);
            }
            else
            {
                // Keeps the current digital source when the new list still contains it, otherwise
                // resets to the recomputed default.
                if (supportedPairs.ContainsKey(DigitalSource.CurrentValue))
                {
                    DigitalSource.UpdateSupportedEnumValueInformationPairs(supportedPairs);
                }
                else
                {
                    DigitalSource.UpdateSupportedEnumValueInformationPairsAndValue(supportedPairs, _defaultDigitalSource);
                }
            }
        }

        /// <summary>
        /// Updates all trigger sources associated with the specified renamed device.
        /// </summary>
        /// <param name="oldDeviceName">The old name of the device.</param>
        /// <param name="newDeviceName">The new name of the device.</param>
        public void UpdateTriggerSourcesForRenamedDevice(string oldDeviceName, string newDeviceName)
        {
            UpdateTriggerSourceAttributeForRenamedDevice(AnalogSource, oldDeviceName, newDeviceName);
            UpdateTriggerSourceAttributeForRenamedDevice(DigitalSource, oldDeviceName, newDeviceName);
        }

        public void UpdateTimePerDiv(double newTimePerDiv)
        {
            // Only stores the value. Glitch and width attributes pick it up on their next
            // configure or ConfigureDefaults call.
            _timePerDiv = newTimePerDiv;
        }

        #endregion Attribute Creation

        #region Helper Methods

        private void UpdateTriggerSourceAttributeForRenamedDevice(IEnumAttribute<string> triggerSourceAttribute, string oldDeviceName, string newDeviceName)
        {
            // Dictionary keys are re-mapped only when the utility reports that the attribute
            // changed. ToList takes a snapshot, which is needed because the loop removes and adds
            // entries. Each channel keeps its entry under the renamed key.
            if (TriggerConfigurationUtilities.TryUpdateTriggerSourceAttributeForRenamedDevice(triggerSourceAttribute, oldDeviceName, newDeviceName))
            {
                foreach (var (triggerSource, channel) in ChannelToTriggerSourceDictionary.Where(pair => pair.Key.GetDeviceNameFromChannelSource() == oldDeviceName).ToList())
                {
                    ChannelToTriggerSourceDictionary.Remove(triggerSource);
                    ChannelToTriggerSourceDictionary.Add(TriggerConfigurationUtilities.UpdateTriggerSourceForNewName(triggerSource, oldDeviceName, newDeviceName), channel);
                }
            }
        }

        /// <summary>
        /// Marks each given attribute available; attributes not passed in keep their current state.
        /// </summary>
        private static void MarkAttributesAvailable(params IAttribute[] attributes)
        {
            for (int i = 0; i < attributes.Length; i++)
            {
                attributes[i].MarkAvailable();
            }
        }

        private static void AddSourceAndModeAttributes(IEnumAttribute<string> sourceAttribute, IEnumAttribute<TriggerMode> modeAttribute, ISettingsPanelViewModelAttributeBuilder builder)
        {
            // Source and mode share one row laid out with the trigger-source row template; the
            // source drop-down hides its label.
            using (builder.AddRow(ScopeSettingsPanelRowTemplates.TriggerSourceRowLayoutInformation))
            {
                builder.AddItem(sourceAttribute.CreateEnumViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.Source, EnumControlType.DropDown, ViewModelAttributeOptions.HideLabel));
                builder.AddItem(modeAttribute.CreateEnumViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.Mode));
            }
        }

        private ShellButton CreateFiftyPercentButton(IInstrument instrument)
        {
            // A click applies an update action through the instrument that sets Level to the
            // current 50% point. The command is enabled only when CanExecuteTriggerCommand allows
            // it. The style is looked up in ScopeResources as TriggerButtonStyle.
            var button = new ShellButton
            {
                Style = (Style)ScopeResources.Instance["TriggerButtonStyle"],
                Command = new NationalInstruments.RelayCommand(
                    obj => instrument.UpdateHardwareWithAction(Level.CreateUpdateAction(GetCenterTriggerLevel())),
                    obj => CanExecuteTriggerCommand(instrument))
            };
            HelpSourceExtensions.SetHelpSourceId(button, "Scope.TriggerSetFiftyPercent");
            return button;
        }

        private void MarkAnalogEdgeAttributesAvailable()
        {
            // Analog edge and hysteresis share this set. Impedance joins only when the selected
            // source is one of the external sources.
            MarkAttributesAvailable(AnalogSource, Level, Edge, Coupling);

            if (_externalTriggerSources.Contains(AnalogSource.CurrentValue))
            {
                ExternalTriggerInputImpedance.MarkAvailable();
            }
        }

        private void MarkDigitalEdgeAttributesAvailable()
        {
            // Digital edge needs only its source and edge.
            MarkAttributesAvailable(DigitalSource, Edge);
        }

        private void MarkGlitchAttributesAvailable()
        {
            // Glitch adds condition, polarity and width to the analog basics, with the same
            // external-source rule for impedance.
            MarkAttributesAvailable(AnalogSource, GlitchCondition, Polarity, GlitchWidth, Level, Coupling);

            if (_externalTriggerSources.Contains(AnalogSource.CurrentValue))
            {
                ExternalTriggerInputImpedance.MarkAvailable();
            }
        }

        private void MarkRuntAttributesAvailable()
        {
            // Runt uses polarity and two thresholds instead of Level, with the same
            // external-source rule for impedance.
            MarkAttributesAvailable(AnalogSource, Polarity, RuntThresholdOne, RuntThresholdTwo, Coupling);
            if (_externalTriggerSources.Contains(AnalogSource.CurrentValue))
            {
                ExternalTriggerInputImpedance.MarkAvailable();
            }
        }

        private void MarkWidthAttributesAvailable()
        {
            // Width uses Level as well as its condition, polarity and two time thresholds.
            MarkAttributesAvailable(AnalogSource, WidthCondition, Polarity, WidthThresholdOne, WidthThresholdTwo, Level, Coupling);

            if (_externalTriggerSources.Contains(AnalogSource.CurrentValue))
            {
                ExternalTriggerInputImpedance.MarkAvailable();
            }
        }

        private void MarkWindowAttributesAvailable()
        {
            // Window uses mode and two levels instead of Level.
            MarkAttributesAvailable(AnalogSource, WindowMode, WindowLevelOne, WindowLevelTwo, Coupling);

            if (_externalTriggerSources.Contains(AnalogSource.CurrentValue))
            {
                ExternalTriggerInputImpedance.MarkAvailable();
            }
        }

        private void ChangeAvailabilityOfAllAttributes(bool markAvailable)
        {
            // Iterates a freshly built array of all 19 attributes, so it acts on the current
            // attribute instances.
            foreach (var attribute in ListOfAllAttributes)
            {
                if (markAvailable)
                {
                    attribute.MarkAvailable();
                }
                else
                {
                    attribute.MarkNotAvailable();
                }
            }
        }

        private void UpdateLevelRangeAndValue(IDoubleAttribute levelAttribute, double newValue)
        {
            // Range and step come from the current source. The value is then coerced into the new
            // range, so a value from an earlier source or offset cannot stay outside it.
            GetCurrentSourceAndRange(out var minRange, out var maxRange, out double interval);
            levelAttribute.UpdateRange(minRange, maxRange, levelAttribute.Units);
            levelAttribute.Interval = interval;
            levelAttribute.CoerceAndUpdateValue(newValue);

            void GetCurrentSourceAndRange(out double min, out double max, out double intervalValue)
            {
                // TryGetValue leaves channel null when the source is not registered, which selects
                // the fallback branch below.
                ChannelToTriggerSourceDictionary.TryGetValue(AnalogSource.CurrentValue, out var channel);
                var range = GetVerticalRange(channel);

                // With a channel, the range is shifted by the channel's vertical offset and the
                // step is one twentieth of a vertical division. Take a -5 V to 5 V range, a 1 V
                // offset and 2 V/div: this gives -4 V to 6 V with a 0.1 V step.
                if (channel != null)
                {
                    var channelOffset = channel.VerticalOffset.CurrentValue;
                    min = channelOffset + range.MinimumValue;
                    max = channelOffset + range.MaximumValue;
                    intervalValue = channel.YUnitsPerDiv.CurrentValue / 20d;
                }
                else
                {
                    // Without a channel, an external-trigger impedance range is used unshifted,
                    // otherwise the symmetric device fallback. The step divides the span into 20
                    // steps for each of the scope's vertical divisions.
                    if (range != null)
                    {
                        min = range.MinimumValue;
                        max = range.MaximumValue;
                    }
                    else
                    {
                        min = _verticalRangeMinDefault;
                        max = _verticalRangeMaxDefault;
                    }

                    intervalValue = (max - min) / (20d * Scope.Internal.Constants.TimeDomainVerticalDivisions);
                }
            }
        }

        private void UpdateHysteresisRangeAndValue(double newHysteresis)
        {
            // The floor is fixed at HysteresisMinValue. Only the ceiling and step depend on the
            // source, edge and current level.
            GetCurrentSourceAndRange(out var maximumRangeValue, out double interval);
            Hysteresis.UpdateRange(HysteresisMinValue, maximumRangeValue, Hysteresis.Units);
            Hysteresis.Interval = interval;
            Hysteresis.CoerceAndUpdateValue(newHysteresis);
            // Storing the coerced value makes the freshly computed or refitted hysteresis the
            // unedited baseline for the next configure call.
            _previousHysteresis = Hysteresis.CurrentValue;

            void GetCurrentSourceAndRange(out double maximumRange, out double intervalValue)
            {
                ChannelToTriggerSourceDictionary.TryGetValue(AnalogSource.CurrentValue, out var channel);
                if (channel != null)
                {
                    var offset = channel.VerticalOffset.CurrentValue;
                    var analogRangeMaxValue = channel.VerticalRange.CurrentValue.MaximumValue;
                    // With a channel, the ceiling depends on slope: rising adds level minus offset
                    // to the range maximum, and falling subtracts level and adds offset. With a 5
                    // V maximum, a 1 V level and 0 V offset, rising gives 6 V and falling 4 V. Any
                    // other edge value throws ArgumentOutOfRangeException.
                    switch (Edge.CurrentValue)
                    {
                        case TriggerEdge.Rising:
                            maximumRange = analogRangeMaxValue + Level.CurrentValue - offset;
                            break;
                        case TriggerEdge.Falling:
                            maximumRange = analogRangeMaxValue - Level.CurrentValue + offset;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    intervalValue = channel.YUnitsPerDiv.CurrentValue / 20d;
                }
                else
                {
                    // Without a channel, Level's own maximum stands in for the range maximum. A 10
                    // V maximum with a 2 V level gives 12 V for rising and 8 V for falling. The
                    // step splits that ceiling into 20 steps per vertical division.
                    switch (Edge.CurrentValue)
                    {
                        case TriggerEdge.Rising:
                            maximumRange = Level.Maximum + Level.CurrentValue;
                            break;
                        case TriggerEdge.Falling:
                            maximumRange = Level.Maximum - Level.CurrentValue;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    intervalValue = (maximumRange - HysteresisMinValue) / (20d * Scope.Internal.Constants.TimeDomainVerticalDivisions);
                }
            }
        }

        private void UpdateVerticalRangeCapabilities()
        {
            // Half the largest maximum among the default ranges. Ranges with maxima 5 and 50 give
            // 25, so the fallback range is -25 to 25. Max throws InvalidOperationException if the
            // capability lists no ranges.
            _verticalRangeMaxDefault = _deviceCapabilities.DefaultVerticalCapabilities.Ranges.Select(range => range.MaximumValue).Max() / 2;
            _verticalRangeMinDefault = -_verticalRangeMaxDefault;
        }

        private void CreateEdgeAttribute()
        {
            var edgeValuePairs = new Dictionary<TriggerEdge, IEnumValueInformation>
            {
                { TriggerEdge.Falling, new EnumValueInformation(Strings.Falling) },
                { TriggerEdge.Rising, new EnumValueInformation(Strings.Rising) }
            };
            // Edge offers falling and rising and starts at DefaultEdge. Hysteresis ceilings accept
            // only these two values.
            Edge = AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.MonitorModeReadOnly,
                UpdateBehavior.IndicatorValueImmediately,
                new HelpSource("Scope.Trigger.Slope"), edgeValuePairs, DefaultEdge);
        }

        private void CreateOrUpdateCouplingAttribute(string source)
        {
            // The coupling choices depend on whether the given source is one of the external
            // sources.
            var supportedPairs = GetSupportedTriggerCouplingPairs(_externalTriggerSources.Contains(source));
            // The preferred value DC and the supported keys are handed to the shared utility to
            // pick the default.
            _defaultCoupling = Scope.Internal.Utilities.PreferredOrFirstValue(TriggerCoupling.DC, supportedPairs.Keys);
            if (Coupling is null)
            {
                Coupling = AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.MonitorModeReadOnly,
                    UpdateBehavior.IndicatorValueImmediately,
                    new HelpSource("Scope.Trigger.Coupling"),
                    supportedPairs, _defaultCoupling);
            }
            else
            {
                // The current coupling survives only if it is among the enabled entries; hidden
                // unsupported entries do not count.
                var currentCoupling = supportedPairs.Where(kvp => kvp.Value.Enabled).Select(kvp => kvp.Key).Contains(Coupling.CurrentValue) ? Coupling.CurrentValue : _defaultCoupling;
                Coupling.UpdateSupportedEnumValueInformationPairsAndValue(supportedPairs, currentCoupling);
            }
        }

        private void CreateLevelAttribute()
        {
            // Voltage formatter with four significant digits and the scope's voltage prefixes.
            // Level starts at 0 within the device fallback range until UpdateLevelRangeAndValue
            // refits it.
            var formatter = NumericValueFormatterFactory.CreateSignificantDigitsDoubleValueFormatter(
                UnitsFactory.CreateMetricUnits(Units.Voltage,
                Scope.Internal.Constants.SupportedPrefixesForVoltageAttributes.ToArray()),
                4,
                MetricValueFormat.Number);

            Level = AttributeFactory.CreateDoubleCoercibleAttribute(AttributeAccessBehavior.MonitorModeReadOnly, UpdateBehavior.IndicatorValueImmediately,
                new HelpSource("Scope.Trigger.Level"), _verticalRangeMinDefault, _verticalRangeMaxDefault, DefaultLevel, formatter);
        }

        private void CreateGlitchConditionAttribute()
        {
            var glitchConditionValuePairs = new Dictionary<TriggerGlitchCondition, IEnumValueInformation>
            {
                { TriggerGlitchCondition.GreaterThan, new EnumValueInformation(Strings.GreaterThan) },
                { TriggerGlitchCondition.LessThan, new EnumValueInformation(Strings.LessThan) }
            };
            GlitchCondition = AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.MonitorModeReadOnly,
                UpdateBehavior.IndicatorValueImmediately,
                new HelpSource("Scope.Trigger.GlitchCondition"), glitchConditionValuePairs, DefaultGlitchCondition);
        }

        private void CreateGlitchWidthAttribute()
        {
            var formatter = NumericValueFormatterFactory.CreateSignificantDigitsDoubleValueFormatter(
                UnitsFactory.CreateMetricUnits(Converters.Units.Time,
                Scope.Internal.Constants.SupportedPrefixesForTimeAttributes.ToArray()),
                5,
                MetricValueFormat.Number);

            // Glitch width ranges from 0 s to the sample-rate-derived maximum, and starts at
            // _timePerDiv, which is 0 during construction.
            GlitchWidth = AttributeFactory.CreateDoubleCoercibleAttribute(AttributeAccessBehavior.MonitorModeReadOnly,
                UpdateBehavior.IndicatorValueImmediately,
                new HelpSource("Scope.Trigger.GlitchWidth"),
                MinTimeInSeconds, _maxTimeInSeconds, _timePerDiv, formatter);
        }

        private void CreateHysteresisAttribute()
        {
            var formatter = NumericValueFormatterFactory.CreateSignificantDigitsDoubleValueFormatter(
                UnitsFactory.CreateMetricUnits(Units.Voltage,
                Scope.Internal.Constants.SupportedPrefixesForVoltageAttributes.ToArray()),
                5,
                MetricValueFormat.Number);

            // The initial ceiling is the device fallback maximum. UpdateHysteresisRangeAndValue
            // later sets the real ceiling from source, edge and level.
            Hysteresis = AttributeFactory.CreateDoubleCoercibleAttribute(AttributeAccessBehavior.MonitorModeReadOnly,
                UpdateBehavior.IndicatorValueImmediately,
                new HelpSource("Scope.Trigger.Hysteresis"),
                HysteresisMinValue, _verticalRangeMaxDefault, GetDefaultHysteresis(), formatter);
            // Seeds the unedited baseline, replacing the -1 start value.
            _previousHysteresis = Hysteresis.CurrentValue;
        }

        private void CreatePolarityAttribute()
        {
            var polarityPairs = new Dictionary<TriggerPolarity, IEnumValueInformation>
            {
                { TriggerPolarity.Positive, new EnumValueInformation(Strings.Positive) },
                { TriggerPolarity.Negative, new EnumValueInformation(Strings.Negative) },
                { TriggerPolarity.Either, new EnumValueInformation(Strings.Either) }
            };
            Polarity = AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.MonitorModeReadOnly,
                UpdateBehavior.IndicatorValueImmediately,
                new HelpSource("Scope.Trigger.TriggerPolarity"), polarityPairs, DefaultPolarity);
        }

        private void CreateRuntThresholdAttributes()
        {
            var formatter = NumericValueFormatterFactory.CreateSignificantDigitsDoubleValueFormatter(
                UnitsFactory.CreateMetricUnits(Converters.Units.Voltage,
                Scope.Internal.Constants.SupportedPrefixesForVoltageAttributes.ToArray()),
                4,
                MetricValueFormat.Number);

            // Both runt thresholds start in the device fallback range, with values from the
            // no-channel defaults.
            RuntThresholdOne = AttributeFactory.CreateDoubleCoercibleAttribute(AttributeAccessBehavior.MonitorModeReadOnly,
                UpdateBehavior.IndicatorValueImmediately,
                new HelpSource("Scope.Trigger.RuntThresholdOne"),
                _verticalRangeMinDefault, _verticalRangeMaxDefault, GetDefaultRuntThresholdOne(), formatter);
            // The second attribute gets formatter.Duplicate() rather than the instance given to
            // the first.
            RuntThresholdTwo = AttributeFactory.CreateDoubleCoercibleAttribute(AttributeAccessBehavior.MonitorModeReadOnly,
                UpdateBehavior.IndicatorValueImmediately,
                new HelpSource("Scope.Trigger.RuntThresholdTwo"),
                _verticalRangeMinDefault, _verticalRangeMaxDefault, GetDefaultRuntThresholdTwo(), formatter.Duplicate());
        }

        private void CreateWidthConditionAttribute()
        {
            var widthConditionPairs = new Dictionary<TriggerWidthCondition, IEnumValueInformation>
            {
                { TriggerWidthCondition.Within, new EnumValueInformation(Strings.Within) },
                { TriggerWidthCondition.Outside, new EnumValueInformation(Strings.Outside) }
            };
            WidthCondition = AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.MonitorModeReadOnly,
                UpdateBehavior.IndicatorValueImmediately,
                new HelpSource("Scope.Trigger.WidthCondition"), widthConditionPairs, DefaultWidthCondition);
        }

        private void CreateWidthThresholdAttributes()
        {
            var formatter = NumericValueFormatterFactory.CreateSignificantDigitsDoubleValueFormatter(
                UnitsFactory.CreateMetricUnits(Converters.Units.Time,
                Scope.Internal.Constants.SupportedPrefixesForTimeAttributes.ToArray()),
                5,
                MetricValueFormat.Number);

            // Width thresholds use a five-digit time formatter and share the glitch width limits
            // of 0 s to _maxTimeInSeconds.
            WidthThresholdOne = AttributeFactory.CreateDoubleCoercibleAttribute(AttributeAccessBehavior.MonitorModeReadOnly,
                UpdateBehavior.IndicatorValueImmediately,
                new HelpSource("Scope.Trigger.WidthThresholdOne"),
                MinTimeInSeconds, _maxTimeInSeconds, MinTimeInSeconds, formatter);
            // Threshold two starts at _timePerDiv and, like runt threshold two, takes a duplicated
            // formatter.
            WidthThresholdTwo = AttributeFactory.CreateDoubleCoercibleAttribute(AttributeAccessBehavior.MonitorModeReadOnly,
                UpdateBehavior.IndicatorValueImmediately,
                new HelpSource("Scope.Trigger.WidthThresholdTwo"),
                MinTimeInSeconds, _maxTimeInSeconds, _timePerDiv, formatter.Duplicate());
        }

        private void CreateWindowModeAttribute()
        {
            var windowModePairs = new Dictionary<TriggerWindowCondition, IEnumValueInformation>
            {
                { TriggerWindowCondition.Entering, new EnumValueInformation(Strings.Entering) },
                { TriggerWindowCondition.Leaving, new EnumValueInformation(Strings.Leaving) }
            };
            WindowMode = AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.MonitorModeReadOnly,
                UpdateBehavior.IndicatorValueImmediately,
                new HelpSource("Scope.Trigger.WindowMode"), windowModePairs, DefaultWindowMode);
        }

        private void CreateWindowLevelAttributes()
        {
            var formatter = NumericValueFormatterFactory.CreateSignificantDigitsDoubleValueFormatter(
                UnitsFactory.CreateMetricUnits(Converters.Units.Voltage,
                Scope.Internal.Constants.SupportedPrefixesForVoltageAttributes.ToArray()),
                4,
                MetricValueFormat.Number);

            // Window levels start from the no-channel defaults inside the device fallback range.
            WindowLevelOne = AttributeFactory.CreateDoubleCoercibleAttribute(AttributeAccessBehavior.MonitorModeReadOnly,
                UpdateBehavior.IndicatorValueImmediately,
                new HelpSource("Scope.Trigger.WindowLevelOne"),
                _verticalRangeMinDefault, _verticalRangeMaxDefault, GetDefaultWindowLevelOne(), formatter);
            WindowLevelTwo = AttributeFactory.CreateDoubleCoercibleAttribute(AttributeAccessBehavior.MonitorModeReadOnly,
                UpdateBehavior.IndicatorValueImmediately,
                new HelpSource("Scope.Trigger.WindowLevelTwo"),
                _verticalRangeMinDefault, _verticalRangeMaxDefault, GetDefaultWindowLevelTwo(), formatter.Duplicate());
        }

        private void CreateOrUpdateExternalTrigInputImpedanceAttribute()
        {
            var supportedInputImpedancePairs = GetSupportedExternalTriggerInputImpedancePairs();
            _defaultInputImpedance = supportedInputImpedancePairs.Keys.FirstOrDefault();
            // Same create-or-update pattern as the source attributes: keep the current impedance
            // if still supported, otherwise reset to the first supported one.
            if (ExternalTriggerInputImpedance is null)
            {
                ExternalTriggerInputImpedance = AttributeFactory.CreateEnumAttribute(AttributeAccessBehavior.MonitorModeReadOnly,
                    UpdateBehavior.IndicatorValueImmediately,
                    new HelpSource("Scope.Trigger.ExternalInputImpedance"),
                    supportedInputImpedancePairs, _defaultInputImpedance);
            }
            else
            {
                if (supportedInputImpedancePairs.ContainsKey(ExternalTriggerInputImpedance.CurrentValue))
                {
                    ExternalTriggerInputImpedance.UpdateSupportedEnumValueInformationPairs(supportedInputImpedancePairs);
                }
                else
                {
                    ExternalTriggerInputImpedance.UpdateSupportedEnumValueInformationPairsAndValue(supportedInputImpedancePairs, _defaultInputImpedance);
                }
            }
        }

        private IEnumViewModelAttribute CreateExternalTriggerInputImpedanceViewModelAttribute(IAttributeUpdateStrategy attributeUpdateStrategy, IGroupViewModelAttribute parent)
        {
            // With only one impedance offered there is nothing to choose, so the control is
            // read-only.
            if (ExternalTriggerInputImpedance.SupportedEnumValueInformationPairs.Count is 1)
            {
                return ExternalTriggerInputImpedance.CreateReadOnlyEnumViewModelAttribute(attributeUpdateStrategy, parent, Strings.InputImpedance);
            }
            else
            {
                return ExternalTriggerInputImpedance.CreateEnumViewModelAttribute(attributeUpdateStrategy, parent, Strings.InputImpedance);
            }
        }

        /// <summary>
        /// Retrieves the analog trigger source pairs supported by the hardware.
        /// </summary>
        /// <returns>The supported analog trigger source pairs</returns>
        private IDictionary<string, IEnumValueInformation> GetSupportedAnalogSourcePairs()
        {
            var supportedPairs = new Dictionary<string, IEnumValueInformation>();

            var hardwareChannels = _channelCollection.HardwareChannels;
            // Keys are channel source strings and display texts are channel aliases; only channels
            // in the chosen site are listed. Dictionary.Add throws ArgumentException if two listed
            // channels share a source string.
            foreach (var hardwareChannel in hardwareChannels.Where(IsChannelInChosenSite))
            {
                var enumValue = new EnumValueInformation(hardwareChannel.Alias.CurrentValue);
                supportedPairs.Add(hardwareChannel.Source.CurrentValue, enumValue);
            }

            if (_deviceCapabilities.TriggerCapabilities.HasExternalTrigger)
            {
                // External sources are rebuilt only when the device has an external trigger. Each
                // active device contributes a '<device>/' + Strings.External entry, which is also
                // recorded in _externalTriggerSources.
                _externalTriggerSources.Clear();
                foreach (var device in _channelCollection.ActiveDevices)
                {
                    var externalSource = device + '/' + Strings.External;
                    var externalTriggerPair = new EnumValueInformation(externalSource);
                    supportedPairs.Add(externalSource, externalTriggerPair);
                    _externalTriggerSources.Add(externalSource);
                }
            }

            // Maintains error state when loading configurations with a trigger source not in the selected pin site.
            var analogSourceChannel = GetAnalogSourceChannelMatchingSelectedSiteOrCurrent();
            // The entry is enabled and keyed by the channel's own source, so the saved selection
            // stays valid. Its text is built from the alias and its state is marked as an error.
            if (analogSourceChannel != null && !supportedPairs.ContainsKey(analogSourceChannel.Source.CurrentValue))
            {
                supportedPairs.Add(analogSourceChannel.Source.CurrentValue, new EnumValueInformation
                {
                    Enabled = true,
                    ValueAsString = string.Format(Strings.AnalogTriggerSourceNotInSiteFormat, analogSourceChannel.Alias.CurrentValue),
                    State = AttributeStateNotification.Error
                });
            }
            else if (!supportedPairs.Any())
            {
                // The result is never empty. With no sources, one empty-key entry is added,
                // showing the no-sources-in-site message only when hardware channels exist but
                // none is in the site.
                var valueNotificationMessage = hardwareChannels.Any() ? Strings.NoAnalogTriggerSourcesInSite : string.Empty;
                supportedPairs.Add(string.Empty, new EnumValueInformation(valueNotificationMessage));
            }

            return supportedPairs;
        }

        private bool IsChannelInChosenSite(IHardwareChannel hardwareChannel)
        {
            var pinSiteConfiguration = hardwareChannel.PinSiteConfiguration;
            // A channel counts as in the site when the pin map file is invalid, when it is mapped
            // to the selected site, or when its chosen site is -1.
            return !_pinMapService.FileIsValid || pinSiteConfiguration.MappedToCurrentlySelectedSite || pinSiteConfiguration.ChosenSite.CurrentValue == -1;
        }

        private IHardwareChannel GetAnalogSourceChannelMatchingSelectedSiteOrCurrent()
        {
            // Returns null while AnalogSource is not yet created, which is the case during
            // construction, or while it is unavailable. It also returns null for an empty source.
            if (AnalogSource is null || !AnalogSource.Available)
            {
                return null;
            }

            var currentSource = AnalogSource.CurrentValue;
            if (string.IsNullOrEmpty(currentSource))
            {
                return null;
            }

            // Finds the channel that owns the current source. Without a pin, that channel itself
            // is returned, which may be null.
            var analogSourceChannel = FindHardwareChannel(x => x.Source.CurrentValue == currentSource);
            var currentPin = analogSourceChannel?.PinSiteConfiguration.Pin.CurrentValue;
            if (string.IsNullOrEmpty(currentPin))
            {
                return analogSourceChannel;
            }

            // With a pin, looks for the channel whose pin and site equal this pin and this
            // channel's chosen site. Pin 'A' with chosen site 2 finds the channel configured as
            // pin 'A', site 2; if there is none, the source's own channel is returned.
            var chosenSite = analogSourceChannel.PinSiteConfiguration.ChosenSite.CurrentValue;
            var pinSiteChannel = FindHardwareChannel(x => GetChannelPinSite(x) == (currentPin, chosenSite));
            return pinSiteChannel ?? analogSourceChannel;
        }

        private IHardwareChannel FindHardwareChannel(Func<IHardwareChannel, bool> predicate)
            => _channelCollection.HardwareChannels.FirstOrDefault(predicate);

        private (string Pin, long Site) GetChannelPinSite(IHardwareChannel channel)
        {
            var pinSiteConfiguration = channel.PinSiteConfiguration;
            return (pinSiteConfiguration.Pin.CurrentValue, pinSiteConfiguration.Site.CurrentValue);
        }

        private IDictionary<string, IEnumValueInformation> GetSupportedDigitalSourcePairs(ITerminalsInformation terminalsInformation)
        {
            // Null terminal information or an empty terminal list falls back to the
            // simulated-device list or a single empty entry.
            var terminals = terminalsInformation?.GetAvailableTerminals() ?? Enumerable.Empty<string>();
            if (!terminals.Any())
            {
                terminals = _forSimulatedDevice ? _deviceCapabilities.TriggerCapabilities.DigitalTriggerSources
                    : string.Empty.ToEnumerable();
            }
            return EnumAttribute<string>.ConvertEnumStringsToInformationPairs(terminals);
        }

        private IDictionary<TriggerCoupling, IEnumValueInformation> GetSupportedTriggerCouplingPairs(bool isExternalTrigger)
        {
            // External sources use the external-trigger coupling list; channels use the
            // input-channel list.
            var possibleCouplings = isExternalTrigger ? _deviceCapabilities.TriggerCapabilities.ExternalTriggerCapabilities.TriggerCouplings
                : _deviceCapabilities.TriggerCapabilities.TriggerCouplingsForInputChannel;
            // When capabilities list any coupling, all five known couplings are returned, with
            // unsupported ones disabled and hidden, so the key set stays fixed. Otherwise a single
            // entry holding the current _defaultCoupling is returned.
            if (possibleCouplings.Any())
            {
                var supportedPairs = new Dictionary<TriggerCoupling, IEnumValueInformation>();
                foreach (TriggerCoupling coupling in _possibleCouplingEnumValuePairs.Keys)
                {
                    var isSupported = possibleCouplings.Contains(coupling);
                    supportedPairs.Add(coupling, new EnumValueInformation
                    {
                        Enabled = isSupported,
                        Hidden = !isSupported,
                        ValueAsString = _possibleCouplingEnumValuePairs[coupling]
                    });
                }
                return supportedPairs;
            }
            return new Dictionary<TriggerCoupling, IEnumValueInformation>()
            {
                { _defaultCoupling, new EnumValueInformation(_possibleCouplingEnumValuePairs[_defaultCoupling]) }
            };
        }

        private IDictionary<InputImpedance, IEnumValueInformation> GetSupportedExternalTriggerInputImpedancePairs()
        {
            // The keys of the per-impedance range table are the supported impedances. With none,
            // only the current default is offered.
            var supportedInputImpedances = _deviceCapabilities.TriggerCapabilities.ExternalTriggerCapabilities.RangeForInputImpedance.Keys;
            if (!supportedInputImpedances.Any())
            {
                supportedInputImpedances = _defaultInputImpedance.ToEnumerable();
            }
            return EnumAttribute<InputImpedance>.ConvertEnumStringsToInformationPairs(supportedInputImpedances, GetInputImpedanceString);
        }

        private string GetInputImpedanceString(InputImpedance impedance)
        {
            // Impedance values not listed here get empty display text.
            return impedance switch
            {
                InputImpedance.Plus50Ohms => Strings.Plus50Ohms,
                InputImpedance.Plus2250Ohms => Strings.Plus2250Ohms,
                InputImpedance.Plus100kOhms => Strings.Plus100kOhms,
                InputImpedance.Plus1MOhm => Strings.Plus1MOhm,
                _ => string.Empty
            };
        }

        private Scope.Internal.Channel GetCurrentChannel()
        {
            // Needs a non-null AnalogSource value, because Dictionary.TryGetValue throws
            // ArgumentNullException on a null key; a miss returns null.
            ChannelToTriggerSourceDictionary.TryGetValue(AnalogSource.CurrentValue, out var currentChannel);
            return currentChannel;
        }

        private bool CanExecuteTriggerCommand(IInstrument instrument)
        {
            // The command is disabled without an instrument memento, while the instrument is
            // waiting for sessions, and in monitor mode.
            if (instrument?.Memento is not IInstrumentMemento memento)
            {
                return false;
            }
            return !memento.MonitorMode.CurrentValue.IsWaitingForSessions(memento.DebugStatus.CurrentValue) && !memento.MonitorMode.CurrentValue.IsMonitorMode(memento.DebugStatus.CurrentValue);
        }

        private IVerticalRange GetVerticalRange(Scope.Internal.Channel channel)
        {
            // The channel's range is used first. Otherwise the external-trigger range for the
            // selected impedance is used, but only while that attribute exists and is available.
            // Otherwise the result is null, which callers turn into their fallbacks.
            if (channel != null)
                return channel.VerticalRange.CurrentValue;
            if (ExternalTriggerInputImpedance != null!
                && ExternalTriggerInputImpedance.Available
                && _deviceCapabilities.TriggerCapabilities.ExternalTriggerCapabilities.RangeForInputImpedance.TryGetValue(ExternalTriggerInputImpedance.CurrentValue, out var impedanceRange))
                return impedanceRange;
            return null;
        }

        #endregion Helper Methods
    }
}
