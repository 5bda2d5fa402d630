using System;
using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// The last value of a measurement and its running statistics over the acquisitions since the
    /// last reset (mean, minimum, maximum, range, standard deviation, count).
    /// </summary>
    internal sealed class MeasurementStatistics : NationalInstruments.Core.IMeasurementStatistics
    {
        private double _mean;
        private double _minimum;
        private double _maximum;
        private double _sumOfSquaredDeviations;

        public MeasurementStatistics(string helpId)
        {
            Enabled = AttributeFactory.CreateBooleanAttribute(AttributeAccessBehavior.AlwaysReadWrite, UpdateBehavior.CommitMeasurements, new HelpSource(helpId), initialValue: false);
            ResetStatistics();
            Value = double.NaN;
        }

        private MeasurementStatistics(MeasurementStatistics clone)
        {
            Enabled = clone.Enabled.Duplicate();
            IsAvailable = clone.IsAvailable;
            Value = clone.Value;
            Count = clone.Count;
            _mean = clone._mean;
            _minimum = clone._minimum;
            _maximum = clone._maximum;
            _sumOfSquaredDeviations = clone._sumOfSquaredDeviations;
        }

        /// <summary>Gets whether the measurement is shown and its statistics are gathered.</summary>
        public IBooleanAttribute Enabled { get; }

        /// <summary>Gets whether statistics can be gathered (false while the channel is off).</summary>
        public bool IsAvailable { get; private set; } = true;

        /// <summary>Gets the last value, or NaN when there is none to show.</summary>
        public double Value { get; private set; }

        /// <summary>Gets the mean of the values since the last reset, or NaN when there are none (as for the other statistics).</summary>
        public double Mean => Count > 0 ? _mean : double.NaN;

        public double Minimum => Count > 0 ? _minimum : double.NaN;

        public double Maximum => Count > 0 ? _maximum : double.NaN;

        public double Range => Maximum - Minimum;

        /// <summary>Gets the sample standard deviation of the values (0 for a single value).</summary>
        public double StandardDeviation => Count > 1 ? Math.Sqrt(_sumOfSquaredDeviations / (Count - 1)) : (Count == 1 ? 0.0 : double.NaN);

        public long Count { get; private set; }

        /// <summary>
        /// Shows the value and, while the measurement is enabled and available, adds it to the
        /// statistics. NaN (no result, or a cleared display) blanks the value and is not counted.
        /// </summary>
        public void UpdateWithValue(double value)
        {
            Value = value;
            if (!Enabled.CurrentValue || !IsAvailable || double.IsNaN(value) || double.IsInfinity(value))
            {
                return;
            }

            // Welford's running update keeps the mean and deviations exact without storing values.
            Count++;
            double delta = value - _mean;
            _mean += delta / Count;
            _sumOfSquaredDeviations += delta * (value - _mean);
            _minimum = Count == 1 ? value : Math.Min(_minimum, value);
            _maximum = Count == 1 ? value : Math.Max(_maximum, value);
        }

        /// <summary>Empties the statistics; the last value stays shown.</summary>
        public void ResetStatistics()
        {
            Count = 0;
            _mean = 0.0;
            _sumOfSquaredDeviations = 0.0;
        }

        /// <summary>Sets whether statistics can be gathered; unavailable statistics keep their values.</summary>
        public void ToggleStatisticsAvailability(bool enabled)
        {
            IsAvailable = enabled;
        }

        public IEnumerable<IAttribute> CollectSynchronizedStatisticsAttributes()
        {
            return new IAttribute[] { Enabled };
        }

        public MeasurementStatistics Duplicate()
        {
            return new MeasurementStatistics(this);
        }
    }
}
