/*
 * Keeps one Measurement per scope measurement type for an FFT spectrum and feeds every new
 * spectrum into their running statistics. The dictionary built at construction owns the
 * Measurement instances, and the ordered list exposed as Measurements is filled from it, so both
 * hold the same objects. Update first checks whether the amplitude units changed; if they did, it
 * relabels the measurements and resets statistics. It then computes every waveform measurement in
 * FFT mode with the frequency interval as the x step and adds each value to that measurement's
 * statistics. Duplicate builds a new collection from each measurement's Duplicate result and
 * shares the settings object with the original.
 */
using System.Collections.Generic;
using NationalInstruments.InstrumentFramework.Scope.Measurement;
using NationalInstruments.InstrumentFramework.Scope.Resources;
using NationalInstruments.Semiconductor.Specifications;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Utilities;
using NationalInstruments.InstrumentFramework.Converters;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Collection of measurements to support FFT Measurements.
    /// </summary>
    internal sealed class FFTChannelMeasurementCollection : BaseMeasurementCollection
    {
        /// <summary>
        /// Significant digits shown for every amplitude-style measurement created in
        /// CreateMeasurementDictionary.
        /// </summary>
        private const int AmplitudeNumberOfDigits = 6;
        private const int PercentNumberOfDigits = 2;

        /// <summary>
        /// Used together with AmplitudeNumberOfDigits, so each of the ten measurements is displayed
        /// with 6 significant digits.
        /// </summary>
        private static readonly DoubleFormattingMode _amplitudeFormattingMode = DoubleFormattingMode.CustomSignificantDigits;

        /// <summary>
        /// Owns the Measurement instances; its keys are exactly the ten types added in
        /// CreateMeasurementDictionary, and Update walks these keys.
        /// </summary>
        private readonly IDictionary<ScopeMeasurementType, Measurement> _measurementForMeasurementType;
        /// <summary>
        /// Display-ordered view over the same instances held in the dictionary; it is built from
        /// the dictionary, so it must be created after it.
        /// </summary>
        private readonly IList<Measurement> _measurements;
        private readonly MeasurementSettings _measurementSettings;
        /// <summary>
        /// Defines the order of Measurements as exposed to callers; every entry must be a
        /// dictionary key, or CreateMeasurementList throws KeyNotFoundException.
        /// </summary>
        private readonly List<ScopeMeasurementType> _measurementOrdering = new List<ScopeMeasurementType>()
        {
            ScopeMeasurementType.Amplitude,
            ScopeMeasurementType.PeakToPeak,
            ScopeMeasurementType.VHigh,
            ScopeMeasurementType.VLow,
            ScopeMeasurementType.Maximum,
            ScopeMeasurementType.Minimum,
            ScopeMeasurementType.HighReference,
            ScopeMeasurementType.MidReference,
            ScopeMeasurementType.LowReference,
            ScopeMeasurementType.Rms
        };
        /// <summary>
        /// Types whose units are replaced when the units change; it currently lists the same ten
        /// types as the ordering, so a units change relabels every measurement.
        /// </summary>
        private readonly List<ScopeMeasurementType> _voltageMeasurements = new List<ScopeMeasurementType>()
        {
            ScopeMeasurementType.Amplitude,
            ScopeMeasurementType.PeakToPeak,
            ScopeMeasurementType.VHigh,
            ScopeMeasurementType.VLow,
            ScopeMeasurementType.Maximum,
            ScopeMeasurementType.Minimum,
            ScopeMeasurementType.HighReference,
            ScopeMeasurementType.MidReference,
            ScopeMeasurementType.LowReference,
            ScopeMeasurementType.Rms
        };

        /// <summary>
        /// Units the measurements are currently labelled in; UpdateUnitsIfNecessary compares each
        /// incoming value against this.
        /// </summary>
        private Units _units;

        /// <summary>
        /// Initializes a new instance of the <see cref="FFTChannelMeasurementCollection"/> class.
        /// </summary>
        /// <param name="measurementSettings">Measurement settings.</param>
        /// <param name="units">The units used for peak amplitude (e.g. Volts or dbVrms).</param>
        public FFTChannelMeasurementCollection(MeasurementSettings measurementSettings, Units units)
        {
            // The dictionary has to exist before CreateMeasurementList runs, because the list is
            // filled by looking types up in it.
            _measurementForMeasurementType = CreateMeasurementDictionary(units);
            _measurements = CreateMeasurementList();
            _measurementSettings = measurementSettings;
            _units = units;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FFTChannelMeasurementCollection"/> class.
        /// </summary>
        /// <param name="clone">The FFTMeasurementCollection to clone.</param>
        private FFTChannelMeasurementCollection(FFTChannelMeasurementCollection clone)
        {
            // Each entry is replaced by the Duplicate result of the clone's measurement, and the
            // list below is rebuilt from these new entries rather than taken from the clone's
            // list.
            _measurementForMeasurementType = new Dictionary<ScopeMeasurementType, Measurement>();
            foreach (ScopeMeasurementType measurementType in clone._measurementForMeasurementType.Keys)
            {
                _measurementForMeasurementType.Add(measurementType, clone._measurementForMeasurementType[measurementType].Duplicate());
            }

            _measurements = CreateMeasurementList();
            // The settings object is shared by reference with the clone, not duplicated.
            _measurementSettings = clone._measurementSettings;
            _units = clone._units;
        }

        /// <summary>
        /// Gets the Measurements contained in this Collection.
        /// </summary>
        public override IList<Measurement> Measurements => _measurements;

        /// <summary>
        /// Updates the values of all measurements.
        /// </summary>
        /// <param name="waveformData">The new Waveform.</param>
        /// <param name="frequencyInterval">A single waveform's frequency interval.</param>
        /// <param name="units">The units used for peak amplitude (e.g. Volts or dbVrms).</param>
        public void Update(double[] waveformData, double frequencyInterval, Units units)
        {
            // Runs before any statistics are updated, so a value in new units is never added to
            // statistics gathered in the old units.
            UpdateUnitsIfNecessary(units);

            // The x offset is 0 and the x step is the bin width; for example, a 1 MS/s sample rate
            // over 1000 samples gives a frequencyInterval of 1000 Hz per bin.
            var waveform = WaveformMeasurementsFactory.GetWaveformMeasurements(WaveformTypes.FFTMode, waveformData, _measurementSettings, 0, frequencyInterval);

            foreach (var measurementType in _measurementForMeasurementType.Keys)
            {
                // The waveform result is indexed by measurement type, so it must provide a value
                // for every key in the dictionary.
                _measurementForMeasurementType[measurementType].Statistics.UpdateWithValue(waveform[measurementType]);
            }
        }

        /// <summary>
        /// Makes a copy of this object.
        /// </summary>
        /// <returns>New object that's a copy of this object.</returns>
        public FFTChannelMeasurementCollection Duplicate()
        {
            // Uses the private copy constructor, which duplicates each measurement and rebuilds
            // the ordered list.
            return new FFTChannelMeasurementCollection(this);
        }

        /// <summary>
        /// Static because the constructor calls it before the instance fields are assigned; each
        /// measurement gets its own units object from CreateMetricUnits for the given units.
        /// </summary>
        private static IDictionary<ScopeMeasurementType, Measurement> CreateMeasurementDictionary(Units units)
        {
            return new Dictionary<ScopeMeasurementType, Measurement>()
            {
                { 
                    ScopeMeasurementType.VHigh, new Measurement(
                    Strings.HighMeasurement,
                    "HighIcon",
                    UnitsFactory.CreateMetricUnits(units),                      
                    _amplitudeFormattingMode,
                    AmplitudeNumberOfDigits,
                    "Scope.Measurement.High")
                },
                { 
                    ScopeMeasurementType.VLow, new Measurement(
                    Strings.LowMeasurement,
                    "LowIcon",
                    UnitsFactory.CreateMetricUnits(units),                      
                    _amplitudeFormattingMode, 
                    AmplitudeNumberOfDigits, 
                    "Scope.Measurement.Low")
                },
                { 
                    ScopeMeasurementType.Amplitude, new Measurement(
                    Strings.Amplitude,
                    "AmplitudeIcon",
                    UnitsFactory.CreateMetricUnits(units),                      
                    _amplitudeFormattingMode, 
                    AmplitudeNumberOfDigits,
                    "Scope.Measurement.Amplitude")
                },
                { 
                    ScopeMeasurementType.Maximum, new Measurement(
                    Strings.MaximumMeasurement,
                    "MaximumIcon",
                    UnitsFactory.CreateMetricUnits(units),                      
                    _amplitudeFormattingMode,
                    AmplitudeNumberOfDigits,
                    "Scope.Measurement.Maximum")
                },
                { 
                    ScopeMeasurementType.Minimum, new Measurement(
                    Strings.MinimumMeasurement,
                    "MinimumIcon",
                    UnitsFactory.CreateMetricUnits(units),                      
                    _amplitudeFormattingMode, 
                    AmplitudeNumberOfDigits,
                    "Scope.Measurement.Minimum")
                },
                { 
                    ScopeMeasurementType.PeakToPeak, new Measurement(
                    Strings.PeakToPeak,
                    "PeakToPeakIcon",
                    UnitsFactory.CreateMetricUnits(units),                      
                    _amplitudeFormattingMode, 
                    AmplitudeNumberOfDigits,
                    "Scope.Measurement.PeakToPeak")
                },
                { 
                    ScopeMeasurementType.Rms, new Measurement(
                    Strings.RMS,
                    "RMSIcon",
                    UnitsFactory.CreateMetricUnits(units),                      
                    _amplitudeFormattingMode, 
                    AmplitudeNumberOfDigits, 
                    "Scope.Measurement.RMS")
                },
                { 
                    ScopeMeasurementType.LowReference, new Measurement(
                    Strings.LowRef, 
                    "LowReferenceVoltsIcon",
                    UnitsFactory.CreateMetricUnits(units),                      
                    _amplitudeFormattingMode, 
                    AmplitudeNumberOfDigits,
                    "Scope.Measurement.LowRef")
                },
                { 
                    ScopeMeasurementType.MidReference, new Measurement(
                    Strings.MidRef,
                    "MidReferenceVoltsIcon",
                    UnitsFactory.CreateMetricUnits(units),                      
                    _amplitudeFormattingMode, 
                    AmplitudeNumberOfDigits, 
                    "Scope.Measurement.MidRef")
                },
                { 
                    ScopeMeasurementType.HighReference, new Measurement(
                    Strings.HighRef, 
                    "HighReferenceVoltsIcon",
                    UnitsFactory.CreateMetricUnits(units),                      
                    _amplitudeFormattingMode, 
                    AmplitudeNumberOfDigits,
                    "Scope.Measurement.HighRef")
                }
            };
        }

        /// <summary>
        /// Looks up each type in _measurementOrdering, so the result has the same length and order
        /// as that list, ten entries here.
        /// </summary>
        private IList<Measurement> CreateMeasurementList()
        {
            var measurements = new List<Measurement>();
            foreach (ScopeMeasurementType type in _measurementOrdering)
            {
                measurements.Add(_measurementForMeasurementType[type]);
            }
            return measurements;
        }

        private void UpdateUnitsIfNecessary(Units units)
        {
            // When the units match those given at construction or on the last update, nothing
            // changes and statistics keep accumulating.
            if (units != _units)
            {
                _units = units;
                // Only measurements in the voltage list change units; the statistics are cleared
                // so samples in the old units are not mixed with the new ones.
                foreach (ScopeMeasurementType type in _voltageMeasurements)
                {
                    // Each measurement gets a freshly created units object, matching how
                    // CreateMeasurementDictionary builds them.
                    _measurementForMeasurementType[type].UpdateUnits(UnitsFactory.CreateMetricUnits(units));
                }
                // Runs after every measurement has been relabelled, so the cleared statistics
                // start over in the new units.
                ResetStatistics();
            }
        }
    }
}
