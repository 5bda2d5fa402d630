/*
 * Takes a snapshot of an instrument memento's measurement settings, acquisition mode and FFT
 * units, flattening them into doubles and strings, and writes them out as a configuration
 * container. The constructor reads each setting's CurrentValue once. It turns enum values into
 * fixed strings through the ToTestStandString overloads, each of which throws ArgumentException
 * for a value it does not list. As a result, construction fails if any of the five enum settings
 * holds an unlisted value. ToConfiguration emits one element per property, keyed by nameof, so
 * renaming a property changes the key in the output.
 */
using System;

using NationalInstruments.InstrumentFramework.TestStandIntegration;
using NationalInstruments.InstrumentFramework.Scope.Measurement;
using NationalInstruments.InstrumentFramework.Scope;
using NationalInstruments.InstrumentFramework.Converters;

namespace NationalInstruments.InstrumentFramework.Scope.Internal.TestStandIntegration
{
    internal record TestStandScopeMeasurementSettings
    {
        #region Public Members
        /// <summary>
        /// Values are copied out at construction, so later changes to the memento do not appear in
        /// this record.
        /// </summary>
        public TestStandScopeMeasurementSettings(InstrumentMemento instrumentMemento)
        {
            // Most fields come from the measurement-settings section; only acquisition mode and
            // FFT units are read from other sections below.
            var measurementSettings = instrumentMemento.MeasurementSettings;
            CustomGatingPosition1 = measurementSettings.CustomGatingPosition1.CurrentValue;
            CustomGatingPosition2 = measurementSettings.CustomGatingPosition2.CurrentValue;
            Gating = ToTestStandString(measurementSettings.Gating.CurrentValue);
            HighLowMethod = ToTestStandString(measurementSettings.HighLowMethod.CurrentValue);
            HighReferenceLevelPercentage = measurementSettings.HighReferenceLevelPercentage.CurrentValue;
            MidReferenceLevelPercentage = measurementSettings.MidReferenceLevelPercentage.CurrentValue;
            LowReferenceLevelPercentage = measurementSettings.LowReferenceLevelPercentage.CurrentValue;
            HighReferenceLevelVolts = measurementSettings.HighReferenceLevelVolts.CurrentValue;
            MidReferenceLevelVolts = measurementSettings.MidReferenceLevelVolts.CurrentValue;
            LowReferenceLevelVolts = measurementSettings.LowReferenceLevelVolts.CurrentValue;
            // Any ArgumentException from these conversions escapes the constructor, so no partly
            // filled record is ever returned.
            ReferenceLevelUnit = ToTestStandString(measurementSettings.ReferenceLevelUnit.CurrentValue);
            AcquisitionMode = ToTestStandString(instrumentMemento.AcquisitionSettings.AcquisitionMode.CurrentValue);
            FFTUnits = ToTestStandString(instrumentMemento.FrequencyDomainGraphSettings.FFTUnits.CurrentValue);
        }

        /// <summary>
        /// Elements come out in this fixed order; a string value carries the mapped text, for
        /// example a Gating element holding "Custom".
        /// </summary>
        public IConfigurationType ToConfiguration()
        {
            return new ConfigurationContainerValue(
                new ConfigurationElement(nameof(CustomGatingPosition1), new ConfigurationSingleValue(CustomGatingPosition1)),
                new ConfigurationElement(nameof(CustomGatingPosition2), new ConfigurationSingleValue(CustomGatingPosition2)),
                new ConfigurationElement(nameof(Gating), new ConfigurationSingleValue(Gating)),
                new ConfigurationElement(nameof(HighLowMethod), new ConfigurationSingleValue(HighLowMethod)),
                new ConfigurationElement(nameof(HighReferenceLevelPercentage), new ConfigurationSingleValue(HighReferenceLevelPercentage)),
                new ConfigurationElement(nameof(MidReferenceLevelPercentage), new ConfigurationSingleValue(MidReferenceLevelPercentage)),
                new ConfigurationElement(nameof(LowReferenceLevelPercentage), new ConfigurationSingleValue(LowReferenceLevelPercentage)),
                new ConfigurationElement(nameof(HighReferenceLevelVolts), new ConfigurationSingleValue(HighReferenceLevelVolts)),
                new ConfigurationElement(nameof(MidReferenceLevelVolts), new ConfigurationSingleValue(MidReferenceLevelVolts)),
                new ConfigurationElement(nameof(LowReferenceLevelVolts), new ConfigurationSingleValue(LowReferenceLevelVolts)),
                new ConfigurationElement(nameof(ReferenceLevelUnit), new ConfigurationSingleValue(ReferenceLevelUnit)),
                new ConfigurationElement(nameof(AcquisitionMode), new ConfigurationSingleValue(AcquisitionMode)),
                new ConfigurationElement(nameof(FFTUnits), new ConfigurationSingleValue(FFTUnits))
            );
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Case labels spell out the full namespace because, inside this record, the simple name
        /// Gating refers to the string property of that name rather than the enum type.
        /// </summary>
        private static string ToTestStandString(Gating gating)
        {
            switch (gating)
            {
                case NationalInstruments.InstrumentFramework.Scope.Gating.Custom: return "Custom";
                case NationalInstruments.InstrumentFramework.Scope.Gating.Record: return "Record";
                case NationalInstruments.InstrumentFramework.Scope.Gating.Screen: return "Screen";
                default:
                    // This is reached by any value outside the three listed members, such as an
                    // integer cast to the enum.
                    throw new ArgumentException($"Unknown Gating: {gating}");
            }
        }

        private static string ToTestStandString(HighLowMethod highLowMethod)
        {
            switch (highLowMethod)
            {
                // The strings here match the enum member names, but this is not true for every
                // overload, so ToString would not give the same output.
                case NationalInstruments.InstrumentFramework.Scope.Measurement.HighLowMethod.AutoSelect: return "AutoSelect";
                case NationalInstruments.InstrumentFramework.Scope.Measurement.HighLowMethod.Histogram: return "Histogram";
                case NationalInstruments.InstrumentFramework.Scope.Measurement.HighLowMethod.Peak: return "Peak";
                default:
                    throw new ArgumentException($"Unknown HighLowMethod: {highLowMethod}");
            }
        }

        private static string ToTestStandString(ReferenceLevelUnit referenceLevelUnit)
        {
            switch (referenceLevelUnit)
            {
                case NationalInstruments.InstrumentFramework.Scope.Measurement.ReferenceLevelUnit.Percentage: return "Percentage";
                case NationalInstruments.InstrumentFramework.Scope.Measurement.ReferenceLevelUnit.Volts: return "Volts";
                default:
                    throw new ArgumentException($"Unknown ReferenceLevelUnit: {referenceLevelUnit}");
            }
        }

        private static string ToTestStandString(AcquisitionMode acquisitionMode)
        {
            switch (acquisitionMode)
            {
                case NationalInstruments.InstrumentFramework.Scope.AcquisitionMode.Sample: return "Sample";
                case NationalInstruments.InstrumentFramework.Scope.AcquisitionMode.PeakDetect: return "PeakDetect";
                // Averaging maps to "Average", not to its own member name, so the output
                // vocabulary is the fixed text in these cases.
                case NationalInstruments.InstrumentFramework.Scope.AcquisitionMode.Averaging: return "Average";
                default:
                    throw new ArgumentException($"Unknown AcquisitionMode: {acquisitionMode}");
            }
        }

        private static string ToTestStandString(Units fftUnits)
        {
            switch (fftUnits)
            {
                // Several unit strings differ from their enum names; for example, VPeriod becomes
                // "VoltsPerRootHertz" and DbmPerHz becomes "DbmPerHertz".
                case Units.VRMS: return "VoltsRMS";
                case Units.VPeriod: return "VoltsPerRootHertz";
                case Units.DbV: return "DbV";
                case Units.DbFS: return "DbFS";
                case Units.Dbm: return "Dbm";
                case Units.DbmPerHz: return "DbmPerHertz";
                case Units.DbmV: return "DbmV";
                default:
                    throw new ArgumentException($"Unknown FFT Units: {fftUnits}");
            }
        }
        #endregion

        #region Properties/Fields
        /// <summary>
        /// Init-only, so values are set by the constructor or a with-expression and cannot change
        /// afterwards.
        /// </summary>
        public double CustomGatingPosition1 { get; init; }
        public double CustomGatingPosition2 { get; init; }
        public string Gating { get; init; }
        public string HighLowMethod { get; init; }
        public double HighReferenceLevelPercentage { get; init; }
        public double MidReferenceLevelPercentage { get; init; }
        public double LowReferenceLevelPercentage { get; init; }
        public double HighReferenceLevelVolts { get; init; }
        public double MidReferenceLevelVolts { get; init; }
        public double LowReferenceLevelVolts { get; init; }
        public string ReferenceLevelUnit { get; init; }
        public string AcquisitionMode { get; init; }
        public string FFTUnits { get; init; }
        #endregion
    }
}
