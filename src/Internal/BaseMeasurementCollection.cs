using Newtonsoft.Json.Linq;
using NationalInstruments.InstrumentFramework;
using System.Collections.Generic;
using System.Linq;
using System;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Base for a channel's measurement list; the order of Measurements sets the order of
    /// configuration exchange and of the synchronized attributes collected.
    /// </summary>
    internal abstract class BaseMeasurementCollection : IConfigurationExchange
    {
        public abstract IList<Measurement> Measurements { get; }

        /// <summary>
        /// Used to clear out displayed values and statistics for all measurements when measurement toggling on or off.
        /// </summary>
        public void ClearValues()
        {
            // Clearing current value and statistics
            foreach (var measurement in Measurements)
            {
                // Feeding NaN as the latest value is how the displayed value is blanked; this does
                // not call ResetStatistics.
                measurement.Statistics.UpdateWithValue(double.NaN);
            }
        }

        /// <summary>
        /// Called when driver/configuration-related changes are made that would impact the measurement calculations for 2-channel channels.
        /// </summary>
        /// <param name="changedDriverAttributes">Currently, this is used to be passed in with properties which need to be tracked for causing a statistics reset for two channel measurements</param>
        /// <returns> A boolean value indicating whether any 2 channel measurement statistics were reset</returns>
        public bool TryResetStatisticsForTwoChannelMeasurements(IEnumerable<IAttribute> changedDriverAttributes)
        {
            var didReset = false;
            // Early exit when no measurement uses a second channel, so the per-measurement
            // attribute lists are never built.
            if (!Measurements.Any(measurement => measurement.ShowOtherChannelSettings))
            {
                return didReset;
            }

            foreach (var twoChannelMeasurement in Measurements)
            {
                // Only two-channel measurements are reset, and only when one of their own
                // reset-causing attributes is among the changed ones; one match is enough.
                if (twoChannelMeasurement.ShowOtherChannelSettings
                    && twoChannelMeasurement.GetAttributesCausingStatisticsReset().Any(
                        attribute => changedDriverAttributes.Contains(attribute)))
                {
                    twoChannelMeasurement.Statistics.ResetStatistics();
                    // Stays true once any measurement resets, so the caller learns if at least one
                    // reset happened.
                    didReset = true;
                }
            }

            return didReset;
        }

        /// <summary>
        /// Resets all measurement statistics. Useful 
        /// for when the user changes the number of statistics to compute.
        /// </summary>
        public void ResetStatistics()
        {
            foreach (var measurement in Measurements)
            {
                measurement.Statistics.ResetStatistics();
            }
        }


        /// <summary>
        /// Sets the availability of all statistics computed for all the measurements.
        /// </summary>
        /// <param name="enabled">Indicates if the statistics are available or not.</param>
        public void ToggleStatisticsAvailability(bool enabled)
        {
            foreach (var measurement in Measurements)
            {
                measurement.Statistics.ToggleStatisticsAvailability(enabled);
            }
        }

        /// <summary>
        /// Gets a collection of measurement attributes that can be
        /// synchronized between channels.
        /// </summary>
        /// <returns>Collection of <see cref="IAttribute"/> objects.</returns>
        public IEnumerable<IAttribute> CollectSynchronizedMeasurementAttributes()
        {
            // Statistics attributes come before each measurement's own attributes, measurement by
            // measurement; duplicates are not removed.
            var allMeasurementAttributes = new List<IAttribute>();
            foreach (var measurement in Measurements)
            {
                allMeasurementAttributes.AddRange(measurement.Statistics.CollectSynchronizedStatisticsAttributes());
                allMeasurementAttributes.AddRange(measurement.CollectSynchronizedMeasurementAttributes());
            }
            return allMeasurementAttributes;
        }

        #region IConfigurationExchange

        public void ExchangeConfiguration(IConfigurationLexicon lexicon, JContainer container, bool export)
        {
            // The cast throws InvalidCastException if the lexicon is not a ConfigurationLexicon,
            // so other lexicon types are rejected before anything is exchanged.
            _ = (ConfigurationLexicon)lexicon;
            // export the measurements in the order of the measurement collection.
            foreach (var measurement in Measurements)
            {
                // Each measurement is keyed by its Name, so names must be unique within the
                // collection or entries collide.
                lexicon.ExchangeConfiguration(container, measurement.Name, measurement, export);
            }
        }

        #endregion
    }
}
