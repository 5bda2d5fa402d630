using System;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Numeric helpers shared by the timing, interpolation and measurement code.
    /// </summary>
    internal static class MathUtility
    {
        /// <summary>
        /// Clamps value into [minimum, maximum]. If minimum is above maximum, minimum wins, so the
        /// result is never below minimum. Mixed arguments such as (long, long, double) are taken as double.
        /// </summary>
        public static T CoerceIntoRange<T>(T minimum, T maximum, T value) where T : IComparable<T>
        {
            var coerced = value.CompareTo(maximum) > 0 ? maximum : value;
            return coerced.CompareTo(minimum) < 0 ? minimum : coerced;
        }
    }
}
