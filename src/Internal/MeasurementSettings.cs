/*
 * Holds the scope's measurement settings as framework attributes: the high/low method, the gating
 * mode with two custom gating positions, the reference-level unit, and high, mid and low reference
 * levels kept in both percent and volts. The constructor builds every attribute with its initial
 * range, default and formatter. ConfigureDefaults, ConfigureReferenceLevelRanges and
 * ExchangeConfiguration later rebuild the ranges of the level attributes from their neighbours'
 * current values, so high stays above mid and mid stays above low. The Active* properties pick the
 * percent or the volt set according to the chosen unit. Warnings about custom gating positions
 * outside the record are raised and cleared through an optional notification collection.
 */
using Newtonsoft.Json.Linq;
using NationalInstruments.InstrumentFramework.Converters;
using NationalInstruments.InstrumentFramework.Scope.Measurement;
using NationalInstruments.InstrumentFramework.Scope.Resources;
using System;
using System.Collections.Generic;
using System.Linq;

#nullable enable
namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Implements IConfigurationExchange through ExchangeConfiguration and IMeasurementSettings,
    /// whose two enum members are implemented explicitly further down to return plain current
    /// values.
    /// </summary>
    internal sealed class MeasurementSettings : IConfigurationExchange, IMeasurementSettings
    {
        /// <summary>
        /// These defaults are used when the enum attributes are created and are restored by
        /// ConfigureDefaults.
        /// </summary>
        private const HighLowMethod DefaultHighLowMethod = Scope.Measurement.HighLowMethod.AutoSelect;
        private const ReferenceLevelUnit DefaultReferenceLevelUnit = Scope.Measurement.ReferenceLevelUnit.Percentage;

        /// <summary>
        /// The percent defaults are high 90, mid 50 and low 10. The value 10 of
        /// DefaultLowReferenceLevelPercentage is also the base of every Math.Pow gap in this class.
        /// </summary>
        private const double DefaultHighReferenceLevelPercentage = 90;
        private const double DefaultMidReferenceLevelPercentage = 50;
        private const double DefaultLowReferenceLevelPercentage = 10;
        /// <summary>
        /// The volt defaults are symmetric about zero: 0.8, 0 and -0.8.
        /// </summary>
        private const double DefaultHighReferenceLevelVolts = .8;
        private const double DefaultMidReferenceLevelVolts = 0;

        private const double DefaultLowReferenceLevelVolts = -.8;

        /// <summary>
        /// Serves both as the formatter precision and as the negative exponent of the gap between
        /// neighbouring percent levels: 10^-4 = 0.0001.
        /// </summary>
        private const int ReferencePercentageNumberOfDigits = 4;
        private const double ReferencePercentageInterval = 1;

        /// <summary>
        /// Likewise for volts: 5 significant digits, and a gap of 10^-5 = 0.00001 V between
        /// neighbouring levels.
        /// </summary>
        private const int ReferenceVoltsNumberOfDigits = 5;

        /// <summary>
        /// Both custom gating positions start at 0. CoerceCustomGatingPositionValue also returns
        /// the Position1 default when no valid window can be computed.
        /// </summary>
        private const double DefaultCustomGatingPosition1Value = 0;
        private const double DefaultCustomGatingPosition2Value = 0;

        /// <summary>
        /// Fixed at construction from the filtered gating mode, so that ConfigureDefaults restores
        /// a mode that is still offered.
        /// </summary>
        private readonly Gating _defaultGating;
        /// <summary>
        /// Trigger time, record length and sample rate are read only by
        /// CoerceCustomGatingPositionValue to compute the allowed time window.
        /// </summary>
        private readonly IDoubleAttribute _triggerTimeAttribute;
        private readonly IIntegerAttribute _recordLengthAttribute;
        private readonly IDoubleAttribute _sampleRateAttribute;
        /// <summary>
        /// Optional. When it is null, every Notify and Clear method does nothing.
        /// </summary>
        private readonly IInstrumentNotificationCollection? _notificationCollection;

        // Notifications
        private readonly INotification _gatingPositionLessThanMinimumNotification;
        /// <summary>
        /// Both warnings are created only when a collection is passed, and stay null otherwise. The
        /// Notify and Clear methods reach them only through a non-null collection.
        /// </summary>
        private readonly INotification _gatingPositionGreaterThanMaximumNotification;

        /// <summary>
        /// Builds settings with no filtered gating mode, no acquisition attributes and no
        /// notification collection. All three gating modes are offered, gating defaults to Screen,
        /// and no warnings can be raised.
        /// </summary>
        public MeasurementSettings() : this(null, null, null, null, null) { }

        public MeasurementSettings(Gating? gatingModeToFilter, IDoubleAttribute triggerTimeAttribute, IIntegerAttribute recordLengthAttribute, IDoubleAttribute sampleRateAttribute, IInstrumentNotificationCollection? notificationCollection)
        {
            _triggerTimeAttribute = triggerTimeAttribute;
            _recordLengthAttribute = recordLengthAttribute;
            _sampleRateAttribute = sampleRateAttribute;
            _notificationCollection = notificationCollection;

            // The warnings are only created against a real collection; otherwise both fields
            // remain unassigned.
            if (notificationCollection is not null)
            {
                _gatingPositionLessThanMinimumNotification = NotificationFactory.AnnounceFromWarning(string.Empty,
                    Strings.CustomGatingPositionLessThanMinimumTimeWarning, notificationCollection);
                _gatingPositionGreaterThanMaximumNotification = NotificationFactory.AnnounceFromWarning(string.Empty,
                    Strings.CustomGatingPositionGreaterThanMaximumTimeWarning, notificationCollection);
            }

            // The default must be chosen before CreateGatingAttribute runs, because that method
            // receives it as the default and removes the filtered mode from the choices.
            _defaultGating = GetDefaultGating(gatingModeToFilter);
            HighLowMethod = CreateHighLowMethodAttribute();
            Gating = CreateGatingAttribute(_defaultGating, gatingModeToFilter);

            // One time formatter for the custom positions: five significant digits in engineering
            // notation, with the supported time prefixes. Position2 receives the result of its
            // Duplicate() call instead of the same instance.
            var timeFormatter = NumericValueFormatterFactory.CreateSignificantDigitsDoubleValueFormatter(
                UnitsFactory.CreateMetricUnits(Units.Second, [.. Constants.SupportedPrefixesForTimeAttributes]),
                5, 
                MetricValueFormat.EngineeringNotation);

            // The custom positions are unbounded and writable at any time. They are limited only
            // where a caller passes a value through CoerceCustomGatingPositionValue.
            CustomGatingPosition1 = AttributeFactory.CreateDoubleAttribute(AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.PersistedBetweenReadWriteSessions, new HelpSource("Scope.MeasurementSettings.Gating.Custom.Position1"),
                    double.NegativeInfinity, double.PositiveInfinity,
                    DefaultCustomGatingPosition1Value, timeFormatter);

            CustomGatingPosition2 = AttributeFactory.CreateDoubleAttribute(AttributeAccessBehavior.AlwaysReadWrite,
                UpdateBehavior.PersistedBetweenReadWriteSessions, new HelpSource("Scope.MeasurementSettings.Gating.Custom.Position2"),
                    double.NegativeInfinity, double.PositiveInfinity,
                    DefaultCustomGatingPosition2Value, timeFormatter.Duplicate());

            ReferenceLevelUnit = CreateReferenceLevelUnitAttribute();

            var percentageUnits = UnitsFactory.CreateMetricUnits(Units.Percent);
            var voltUnits = UnitsFactory.CreateMetricUnits(Units.Volt, [.. Constants.SupportedPrefixesForVoltageAttributes]);

            // The initial percent ranges follow the defaults with a 0.0001 gap: high 50.0001 to
            // 100, mid 10.0001 to 89.9999, and low 0 to 49.9999. Each steps by an interval of 1.
            HighReferenceLevelPercentage = AttributeFactory.CreateDoubleAttribute(AttributeAccessBehavior.InactiveSessionReadOnly,
                UpdateBehavior.PersistedBetweenReadWriteSessions, new HelpSource("Scope.MeasurementSettings.HighReferenceLevel"),
                    DefaultMidReferenceLevelPercentage + Math.Pow(DefaultLowReferenceLevelPercentage, -ReferencePercentageNumberOfDigits),
                    100, DefaultHighReferenceLevelPercentage, ReferencePercentageInterval,
                NumericValueFormatterFactory.CreateDigitsOfPrecisionDoubleValueFormatter(percentageUnits, ReferencePercentageNumberOfDigits));

            MidReferenceLevelPercentage = AttributeFactory.CreateDoubleAttribute(AttributeAccessBehavior.InactiveSessionReadOnly,
                UpdateBehavior.PersistedBetweenReadWriteSessions, new HelpSource("Scope.MeasurementSettings.MidReferenceLevel"),
                    DefaultLowReferenceLevelPercentage + Math.Pow(DefaultLowReferenceLevelPercentage, -ReferencePercentageNumberOfDigits),
                    DefaultHighReferenceLevelPercentage - Math.Pow(DefaultLowReferenceLevelPercentage, -ReferencePercentageNumberOfDigits),
                    DefaultMidReferenceLevelPercentage, ReferencePercentageInterval,
                    NumericValueFormatterFactory.CreateDigitsOfPrecisionDoubleValueFormatter(percentageUnits.Duplicate(), ReferencePercentageNumberOfDigits));

            LowReferenceLevelPercentage = AttributeFactory.CreateDoubleAttribute(AttributeAccessBehavior.InactiveSessionReadOnly,
                UpdateBehavior.PersistedBetweenReadWriteSessions, new HelpSource("Scope.MeasurementSettings.LowReferenceLevel"),
                    0, DefaultMidReferenceLevelPercentage - Math.Pow(DefaultLowReferenceLevelPercentage, -ReferencePercentageNumberOfDigits),
                    DefaultLowReferenceLevelPercentage, ReferencePercentageInterval,
                    NumericValueFormatterFactory.CreateDigitsOfPrecisionDoubleValueFormatter(percentageUnits.Duplicate(), ReferencePercentageNumberOfDigits));

            // The initial volt ranges are high from 0.00001 V upward without limit, mid from
            // -0.79999 to 0.79999, and low without a lower limit up to -0.00001. The intervals
            // come from GetPercentageIntervalForValue of a default value.
            HighReferenceLevelVolts = AttributeFactory.CreateDoubleAttribute(AttributeAccessBehavior.InactiveSessionReadOnly,
                UpdateBehavior.PersistedBetweenReadWriteSessions, new HelpSource("Scope.MeasurementSettings.HighReferenceLevel"),
                    0 + Math.Pow(DefaultLowReferenceLevelPercentage, -ReferenceVoltsNumberOfDigits),
                    double.PositiveInfinity,
                    DefaultHighReferenceLevelVolts, DoubleAttribute.GetPercentageIntervalForValue(DefaultHighReferenceLevelVolts),
                NumericValueFormatterFactory.CreateSignificantDigitsDoubleValueFormatter(voltUnits, ReferenceVoltsNumberOfDigits,
                    MetricValueFormat.EngineeringNotation));

            MidReferenceLevelVolts = AttributeFactory.CreateDoubleAttribute(AttributeAccessBehavior.InactiveSessionReadOnly,
                UpdateBehavior.PersistedBetweenReadWriteSessions, new HelpSource("Scope.MeasurementSettings.MidReferenceLevel"),
                    DefaultLowReferenceLevelVolts + Math.Pow(DefaultLowReferenceLevelPercentage, -ReferenceVoltsNumberOfDigits),
                    DefaultHighReferenceLevelVolts - Math.Pow(DefaultLowReferenceLevelPercentage, -ReferenceVoltsNumberOfDigits),
                    DefaultMidReferenceLevelVolts, DoubleAttribute.GetPercentageIntervalForValue(DefaultHighReferenceLevelVolts),
                NumericValueFormatterFactory.CreateSignificantDigitsDoubleValueFormatter(voltUnits.Duplicate(), ReferenceVoltsNumberOfDigits,
                    MetricValueFormat.EngineeringNotation));

            LowReferenceLevelVolts = AttributeFactory.CreateDoubleAttribute(AttributeAccessBehavior.InactiveSessionReadOnly,
                UpdateBehavior.PersistedBetweenReadWriteSessions, new HelpSource("Scope.MeasurementSettings.LowReferenceLevel"),
                    double.NegativeInfinity, 0 - Math.Pow(DefaultLowReferenceLevelPercentage, -ReferenceVoltsNumberOfDigits), DefaultLowReferenceLevelVolts,
                    DoubleAttribute.GetPercentageIntervalForValue(DefaultLowReferenceLevelVolts),
                NumericValueFormatterFactory.CreateSignificantDigitsDoubleValueFormatter(voltUnits.Duplicate(), ReferenceVoltsNumberOfDigits,
                    MetricValueFormat.EngineeringNotation));
        }

        public IEnumAttribute<HighLowMethod> HighLowMethod { get; private set; }

        public IEnumAttribute<Gating> Gating { get; private set; }

        public IDoubleAttribute CustomGatingPosition1 { get; }

        public IDoubleAttribute CustomGatingPosition2 { get; }

        public IEnumAttribute<ReferenceLevelUnit> ReferenceLevelUnit { get; private set; }

        public IDoubleAttribute HighReferenceLevelPercentage { get; private set; }

        public IDoubleAttribute MidReferenceLevelPercentage { get; private set; }

        public IDoubleAttribute LowReferenceLevelPercentage { get; private set; }

        public IDoubleAttribute HighReferenceLevelVolts { get; private set; }

        public IDoubleAttribute MidReferenceLevelVolts { get; private set; }

        public IDoubleAttribute LowReferenceLevelVolts { get; private set; }

        /// <summary>
        /// Reads the volt level when the unit is Volts and the percent level otherwise. With the
        /// defaults this gives 90 in Percentage and 0.8 in Volts; the mid and low properties follow
        /// the same rule.
        /// </summary>
        public double ActiveHighReferenceLevelValue =>
            ReferenceLevelUnit.CurrentValue == Scope.Measurement.ReferenceLevelUnit.Volts ? HighReferenceLevelVolts.CurrentValue : HighReferenceLevelPercentage.CurrentValue;

        public double ActiveMidReferenceLevelValue =>
            ReferenceLevelUnit.CurrentValue == Scope.Measurement.ReferenceLevelUnit.Volts ? MidReferenceLevelVolts.CurrentValue : MidReferenceLevelPercentage.CurrentValue;

        public double ActiveLowReferenceLevelValue =>
            ReferenceLevelUnit.CurrentValue == Scope.Measurement.ReferenceLevelUnit.Volts ? LowReferenceLevelVolts.CurrentValue : LowReferenceLevelPercentage.CurrentValue;

        /// <summary>
        /// The explicit interface members expose the current enum values rather than the attribute
        /// objects.
        /// </summary>
        HighLowMethod IMeasurementSettings.HighLowMethod { get => HighLowMethod.CurrentValue; }

        ReferenceLevelUnit IMeasurementSettings.ReferenceLevelUnit { get => this.ReferenceLevelUnit.CurrentValue; }

        /// <summary>
        /// Returns a new list holding all eleven attributes on each call, in the same order as the
        /// statistics-reset list.
        /// </summary>
        public IEnumerable<IAttribute> CollectSynchronizedMeasurementSettingsAttributes()
        {
            return new List<IAttribute>
            {
                HighLowMethod,
                Gating,
                CustomGatingPosition1,
                CustomGatingPosition2,
                ReferenceLevelUnit,
                HighReferenceLevelPercentage,
                MidReferenceLevelPercentage,
                LowReferenceLevelPercentage,
                HighReferenceLevelVolts,
                MidReferenceLevelVolts,
                LowReferenceLevelVolts,
            };
        }

        /// <summary>
        /// Restores every setting to its default and then clears both gating warnings.
        /// </summary>
        public void ConfigureDefaults()
        {
            HighLowMethod.CurrentValue = DefaultHighLowMethod;
            Gating.CurrentValue = _defaultGating;
            CustomGatingPosition1.CurrentValue = DefaultCustomGatingPosition1Value;
            CustomGatingPosition2.CurrentValue = DefaultCustomGatingPosition2Value;
            ReferenceLevelUnit.CurrentValue = DefaultReferenceLevelUnit;
            // The ranges are opened fully first, so no default is limited by a neighbour's old
            // value, and are rebuilt once all defaults are set.
            HighReferenceLevelPercentage.UpdateRange(0, 100, UnitsFactory.CreateMetricUnits(Units.Percent));
            MidReferenceLevelPercentage.UpdateRange(0, 100, UnitsFactory.CreateMetricUnits(Units.Percent));
            LowReferenceLevelPercentage.UpdateRange(0, 100, UnitsFactory.CreateMetricUnits(Units.Percent));
            HighReferenceLevelVolts.UpdateRange(double.NegativeInfinity, double.PositiveInfinity, UnitsFactory.CreateMetricUnits(Units.Volt));
            MidReferenceLevelVolts.UpdateRange(double.NegativeInfinity, double.PositiveInfinity, UnitsFactory.CreateMetricUnits(Units.Volt));
            LowReferenceLevelVolts.UpdateRange(double.NegativeInfinity, double.PositiveInfinity, UnitsFactory.CreateMetricUnits(Units.Volt));
            // For example, with an old mid of 95 the high range would start at 95.0001, and the
            // default 90 would not fit unless the range had first been opened.
            HighReferenceLevelPercentage.CurrentValue = DefaultHighReferenceLevelPercentage;
            MidReferenceLevelPercentage.CurrentValue = DefaultMidReferenceLevelPercentage;
            LowReferenceLevelPercentage.CurrentValue = DefaultLowReferenceLevelPercentage;
            HighReferenceLevelVolts.CurrentValue = DefaultHighReferenceLevelVolts;
            MidReferenceLevelVolts.CurrentValue = DefaultMidReferenceLevelVolts;
            LowReferenceLevelVolts.CurrentValue = DefaultLowReferenceLevelVolts;
            // Ranges are rebuilt from the new values: high 50.0001 to 100, mid 10.0001 to 89.9999,
            // low 0 to 49.9999. Volts are handled likewise around 0.8, 0 and -0.8, and the volt
            // intervals are then recomputed from the current values.
            UpdateReferenceLevelPercentageRanges();
            UpdateReferenceLevelVoltsRanges();
            UpdateReferenceLevelVoltsIntervals();

            ClearGatingPositionLessThanMinimumNotification();
            ClearGatingPositionGreaterThanMaximumNotification();
        }

        /// <summary>
        /// Adds the warning only when a collection exists and does not already hold it, so repeated
        /// calls leave a single entry. With a null collection the null-conditional yields null,
        /// which is not false, so nothing happens.
        /// </summary>
        public void NotifyGatingPositionLessThanMinimum()
        {
            if (_notificationCollection?.Contains(_gatingPositionLessThanMinimumNotification) is false)
            {
                _notificationCollection?.Add(_gatingPositionLessThanMinimumNotification);
            }
        }

        /// <summary>
        /// Same guard as the less-than-minimum case, applied to the greater-than-maximum warning.
        /// </summary>
        public void NotifyGatingPositionGreaterThanMaximum()
        {
            if (_notificationCollection?.Contains(_gatingPositionGreaterThanMaximumNotification) is false)
            {
                _notificationCollection?.Add(_gatingPositionGreaterThanMaximumNotification);
            }
        }

        /// <summary>
        /// Removes the warning only when it is present. A null collection makes the "is true" test
        /// fail, so the unguarded Remove is never reached through null.
        /// </summary>
        public void ClearGatingPositionLessThanMinimumNotification()
        {
            if (_notificationCollection?.Contains(_gatingPositionLessThanMinimumNotification) is true)
            {
                _notificationCollection.Remove(_gatingPositionLessThanMinimumNotification);
            }
        }

        public void ClearGatingPositionGreaterThanMaximumNotification()
        {
            if (_notificationCollection?.Contains(_gatingPositionGreaterThanMaximumNotification) is true)
            {
                _notificationCollection.Remove(_gatingPositionGreaterThanMaximumNotification);
            }
        }

        /// <summary>
        /// Rebuilds the ranges of a unit's levels only when one of that unit's three level
        /// attributes is in the changed list; matching uses Enumerable.Contains with default
        /// equality. Volt intervals are recomputed along with the volt ranges because they are
        /// derived from the current volt values.
        /// </summary>
        public void ConfigureReferenceLevelRanges(IEnumerable<IAttribute> changedDriverAttributes)
        {
            if (GetAttributesCausingPercentageChanges().Any(attribute => changedDriverAttributes.Contains(attribute)))
            {
                UpdateReferenceLevelPercentageRanges();
            }
            if (GetAttributesCausingVoltsChanges().Any(attribute => changedDriverAttributes.Contains(attribute)))
            {
                UpdateReferenceLevelVoltsRanges();
                UpdateReferenceLevelVoltsIntervals();
            }
        }

        /// <summary>
        /// Gating and ReferenceLevelUnit are the only settings listed as causing a layout change.
        /// </summary>
        public IEnumerable<IAttribute> GetAttributesCausingLayoutChange()
        {
            return new List<IAttribute>
            {
                this.Gating,
                this.ReferenceLevelUnit,
            };
        }

        /// <summary>
        /// Changing any of the eleven settings resets statistics, so this list matches the
        /// synchronized list.
        /// </summary>
        public IEnumerable<IAttribute> GetAttributesCausingStatisticsReset()
        {
            return
            [
                HighLowMethod,
                Gating,
                CustomGatingPosition1,
                CustomGatingPosition2,
                ReferenceLevelUnit,
                HighReferenceLevelPercentage,
                MidReferenceLevelPercentage,
                LowReferenceLevelPercentage,
                HighReferenceLevelVolts,
                MidReferenceLevelVolts,
                LowReferenceLevelVolts,
            ];
        }
        
        /// <summary>
        /// Reads or writes each of the eleven attributes under its own lexicon key, depending on
        /// export. The lexicon must be a ConfigurationLexicon, because the explicit cast throws
        /// InvalidCastException for any other implementation.
        /// </summary>
        public void ExchangeConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            var customLexicon = (ConfigurationLexicon)lexicon;
            lexicon.ExchangeConfiguration(container, customLexicon.MeasurementSettingHighLowMethod, HighLowMethod, export);
            lexicon.ExchangeConfiguration(container, customLexicon.MeasurementSettingGating, Gating, export);
            lexicon.ExchangeConfiguration(container, customLexicon.MeasurementSettingCustomGatingPosition1, CustomGatingPosition1, export);
            lexicon.ExchangeConfiguration(container, customLexicon.MeasurementSettingCustomGatingPosition2, CustomGatingPosition2, export);
            lexicon.ExchangeConfiguration(container, customLexicon.MeasurementSettingValues, ReferenceLevelUnit, export);
            lexicon.ExchangeConfiguration(container, customLexicon.MeasurementSettingHighReferenceLevelPercentage, HighReferenceLevelPercentage, export);
            lexicon.ExchangeConfiguration(container, customLexicon.MeasurementSettingMidReferenceLevelPercentage, MidReferenceLevelPercentage, export);
            lexicon.ExchangeConfiguration(container, customLexicon.MeasurementSettingLowReferenceLevelPercentage, LowReferenceLevelPercentage, export);
            lexicon.ExchangeConfiguration(container, customLexicon.MeasurementSettingHighReferenceLevelVolts, HighReferenceLevelVolts, export);
            lexicon.ExchangeConfiguration(container, customLexicon.MeasurementSettingMidReferenceLevelVolts, MidReferenceLevelVolts, export);
            lexicon.ExchangeConfiguration(container, customLexicon.MeasurementSettingLowReferenceLevelVolts, LowReferenceLevelVolts, export);

            // After an import the stored ranges still describe the old values, so they are rebuilt
            // from the imported levels. An export changes no value and skips this step.
            if (!export)
            {
                UpdateReferenceLevelPercentageRanges();
                UpdateReferenceLevelVoltsRanges();
                UpdateReferenceLevelVoltsIntervals();
            }
        }

        /// <summary>
        /// Clamps a custom gating position to the time span of the acquired record, centred on the
        /// negative of the trigger time.
        /// </summary>
        internal double CoerceCustomGatingPositionValue(double value)
        {
            // With one sample or fewer, or with no positive sample rate, there is no span, so the
            // Position1 default of 0 is returned.
            if ((_recordLengthAttribute.CurrentValue <= 1) || (_sampleRateAttribute.CurrentValue <= 0))
            {
                return DefaultCustomGatingPosition1Value;
            }

            // Half the record duration is (N - 1) / rate / 2. For 1001 samples at 1e6 S/s that is
            // 1000 / 1e6 / 2 = 0.0005 s. The integer record length is promoted because the divisor
            // is a double.
            var halfRecordLength = (_recordLengthAttribute.CurrentValue - 1) / _sampleRateAttribute.CurrentValue / 2;
            var triggerTime = _triggerTimeAttribute.CurrentValue;

            // Continuing the example with a trigger time of 0.0001 s, the window runs from -0.0006
            // to 0.0004 s, so a request of 0.001 returns 0.0004.
            var minTime = 0 - halfRecordLength - triggerTime;
            var maxTime = halfRecordLength - triggerTime;

            return Math.Clamp(value, minTime, maxTime);
        }

        /// <summary>
        /// All three methods are offered with localized labels, and AutoSelect is the default.
        /// </summary>
        private static IEnumAttribute<HighLowMethod> CreateHighLowMethodAttribute()
        {
            var highLowMethodDictionary = new Dictionary<HighLowMethod, string>
            {
                { Scope.Measurement.HighLowMethod.AutoSelect, Strings.AutoSelect },
                { Scope.Measurement.HighLowMethod.Histogram, Strings.Histogram },
                { Scope.Measurement.HighLowMethod.Peak, Strings.Peak },
            };

            return AttributeFactory.CreateEnumAttribute<HighLowMethod>(AttributeAccessBehavior.InactiveSessionReadOnly,
                UpdateBehavior.PersistedBetweenReadWriteSessions, new HelpSource("Scope.MeasurementSettings.HighLowMethod"), highLowMethodDictionary, DefaultHighLowMethod);
        }

        /// <summary>
        /// Removes the filtered mode from the choices. defaultGating must be one of the remaining
        /// keys, which GetDefaultGating ensures.
        /// </summary>
        private static IEnumAttribute<Gating> CreateGatingAttribute(Gating defaultGating, Gating? gatingModeToFilter)
        {
            var gatingDictionary = new Dictionary<Gating, string>
            {
                { Scope.Gating.Screen, Strings.Screen },
                { Scope.Gating.Record, Strings.Record },
                { Scope.Gating.Custom, Strings.CustomGatingLabel },
            };

            if (gatingModeToFilter.HasValue)
            {
                gatingDictionary.Remove(gatingModeToFilter.Value);
            }

            return AttributeFactory.CreateEnumAttribute<Gating>(AttributeAccessBehavior.InactiveSessionReadOnly,
                UpdateBehavior.PersistedBetweenReadWriteSessions, new HelpSource("Scope.MeasurementSettings.Gating"),
                gatingDictionary, defaultGating);
        }

        private static IEnumAttribute<ReferenceLevelUnit> CreateReferenceLevelUnitAttribute()
        {
            var referenceLevelUnitDictionary = new Dictionary<ReferenceLevelUnit, string>
            {
                { Scope.Measurement.ReferenceLevelUnit.Percentage, Strings.Percentage },
                { Scope.Measurement.ReferenceLevelUnit.Volts, Strings.Volts },
            };

            return AttributeFactory.CreateEnumAttribute<ReferenceLevelUnit>(AttributeAccessBehavior.InactiveSessionReadOnly,
                UpdateBehavior.PersistedBetweenReadWriteSessions, new HelpSource("Scope.MeasurementSettings.ReferenceLevelUnit"),
                referenceLevelUnitDictionary, DefaultReferenceLevelUnit);
        }

        /// <summary>
        /// Screen is the default unless Screen is the filtered mode, in which case Record is used.
        /// Filtering Record or Custom keeps Screen.
        /// </summary>
        private static Gating GetDefaultGating(Gating? gatingToFilter)
        {
            var defaultGating = Scope.Gating.Screen;

            if (gatingToFilter.HasValue)
            {
                defaultGating = gatingToFilter.Value == Scope.Gating.Screen ? Scope.Gating.Record : Scope.Gating.Screen;
            }

            return defaultGating;
        }

        /// <summary>
        /// The three percent levels whose change requires the percent ranges to be rebuilt.
        /// </summary>
        private IEnumerable<IAttribute> GetAttributesCausingPercentageChanges()
        {
            return
            [
                HighReferenceLevelPercentage,
                MidReferenceLevelPercentage,
                LowReferenceLevelPercentage,
            ];
        }

        /// <summary>
        /// The three volt levels whose change requires the volt ranges and intervals to be rebuilt.
        /// </summary>
        private IEnumerable<IAttribute> GetAttributesCausingVoltsChanges()
        {
            return
            [
                HighReferenceLevelVolts,
                MidReferenceLevelVolts,
                LowReferenceLevelVolts,
            ];
        }

        /// <summary>
        /// Each bound comes from the neighbours' current values with a 0.0001 gap, which keeps high
        /// &gt; mid &gt; low. For example, with high 80, mid 40 and low 20 the ranges become high
        /// 40.0001 to 100, mid 20.0001 to 79.9999, and low 0 to 39.9999.
        /// </summary>
        private void UpdateReferenceLevelPercentageRanges()
        {
            HighReferenceLevelPercentage.UpdateRange(MidReferenceLevelPercentage.CurrentValue + Math.Pow(DefaultLowReferenceLevelPercentage, -ReferencePercentageNumberOfDigits),
                100, UnitsFactory.CreateMetricUnits(Units.Percent));
            MidReferenceLevelPercentage.UpdateRange(LowReferenceLevelPercentage.CurrentValue + Math.Pow(DefaultLowReferenceLevelPercentage, -ReferencePercentageNumberOfDigits),
                HighReferenceLevelPercentage.CurrentValue - Math.Pow(DefaultLowReferenceLevelPercentage, -ReferencePercentageNumberOfDigits),
                UnitsFactory.CreateMetricUnits(Units.Percent));
            LowReferenceLevelPercentage.UpdateRange(0,
                MidReferenceLevelPercentage.CurrentValue - Math.Pow(DefaultLowReferenceLevelPercentage, -ReferencePercentageNumberOfDigits),
                UnitsFactory.CreateMetricUnits(Units.Percent));
        }

        /// <summary>
        /// The same rule in volts, with a 0.00001 V gap; high has no upper limit and low no lower
        /// limit. For example, with mid 0 and low -0.8, mid's minimum is -0.79999 and low's maximum
        /// is -0.00001.
        /// </summary>
        private void UpdateReferenceLevelVoltsRanges()
        {
            HighReferenceLevelVolts.UpdateRange(MidReferenceLevelVolts.CurrentValue + Math.Pow(DefaultLowReferenceLevelPercentage, -ReferenceVoltsNumberOfDigits),
                double.PositiveInfinity, UnitsFactory.CreateMetricUnits(Units.Volt));
            MidReferenceLevelVolts.UpdateRange(LowReferenceLevelVolts.CurrentValue + Math.Pow(DefaultLowReferenceLevelPercentage, -ReferenceVoltsNumberOfDigits),
                HighReferenceLevelVolts.CurrentValue - Math.Pow(DefaultLowReferenceLevelPercentage, -ReferenceVoltsNumberOfDigits),
                UnitsFactory.CreateMetricUnits(Units.Volt));
            LowReferenceLevelVolts.UpdateRange(double.NegativeInfinity,
                MidReferenceLevelVolts.CurrentValue - Math.Pow(DefaultLowReferenceLevelPercentage, -ReferenceVoltsNumberOfDigits), UnitsFactory.CreateMetricUnits(Units.Volt));
        }

        /// <summary>
        /// Recomputes each volt level's interval from its current value, as the constructor did
        /// from the defaults.
        /// </summary>
        private void UpdateReferenceLevelVoltsIntervals()
        {
            HighReferenceLevelVolts.UpdateIntervalBasedOnCurrentValue();
            MidReferenceLevelVolts.UpdateIntervalBasedOnCurrentValue();
            LowReferenceLevelVolts.UpdateIntervalBasedOnCurrentValue();
        }
    }
}
#nullable restore
