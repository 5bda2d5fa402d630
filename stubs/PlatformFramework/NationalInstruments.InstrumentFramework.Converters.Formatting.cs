// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Converters namespace: units, metric prefixes, number formatting and ranges.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NationalInstruments.Semiconductor.Specifications;

namespace NationalInstruments.InstrumentFramework.Converters
{
    /// <summary>Physical units of a value. Several names stand for one unit.</summary>
    public enum Units
    {
        None = 0,
        NoUnits = None,
        Second = 1,
        Seconds = Second,
        Time = Second,
        TimeOffset = 2,
        Volt = 3,
        Volts = Volt,
        Voltage = Volt,
        Hertz = 4,
        Frequency = Hertz,
        Percent = 5,
        DataPointCount = 6,
        PixelCount = 7,
        NormalizedFullScale = 8,
        VRMS = 9,
        VPeriod = 10,
        DbV = 11,
        DbFS = 12,
        Dbm = 13,
        DbmPerHz = 14,
        DbmV = 15
    }

    public static class UnitsFactory
    {
        public static MetricUnits CreateMetricUnits(Units unit, params MetricPrefix[] supportedPrefixes)
        {
            return new MetricUnits(unit, null, false, supportedPrefixes);
        }

        public static MetricUnits CreateMetricUnits(Units unit, IEnumerable<MetricPrefix> supportedPrefixes)
        {
            return new MetricUnits(unit, null, false, supportedPrefixes);
        }

        /// <summary>A compound unit: <paramref name="unit"/> divided by <paramref name="otherUnit"/> when <paramref name="divide"/> is set (V/s), else multiplied.</summary>
        public static MetricUnits CreateMetricUnits(Units unit, Units otherUnit, bool divide)
        {
            return divide ? new MetricUnits(unit, otherUnit, false, null) : new MetricUnits(unit, null, false, null);
        }

        public static MetricUnits CreateIntegerUnits(Units unit)
        {
            return new MetricUnits(unit, null, true, new[] { MetricPrefix.None });
        }
    }

    /// <summary>SI prefixes; the value is the power of ten.</summary>
    public enum MetricPrefix
    {
        Yocto = -24,
        Zepto = -21,
        Atto = -18,
        Femto = -15,
        Pico = -12,
        Nano = -9,
        Micro = -6,
        Milli = -3,
        None = 0,
        Kilo = 3,
        Mega = 6,
        Giga = 9,
        Tera = 12
    }

    public enum MetricValueFormat
    {
        /// <summary>Value scaled by an SI prefix, followed by the prefixed unit (1.5 mV).</summary>
        EngineeringNotation,
        /// <summary>Same as <see cref="EngineeringNotation"/>.</summary>
        FormattedValueAndUnits,
        /// <summary>Plain number, no prefix, no unit.</summary>
        Number,
        /// <summary>Mantissa and exponent, followed by the unit (1.5E-3 V).</summary>
        ScientificNotation
    }

    /// <summary>A unit (optionally divided by a second unit) and the SI prefixes allowed when formatting it.</summary>
    public sealed class MetricUnits
    {
        private static readonly MetricPrefix[] _allPrefixes = (MetricPrefix[])Enum.GetValues(typeof(MetricPrefix));

        public MetricUnits(Units unit, Units? denominator, bool isInteger, IEnumerable<MetricPrefix> supportedPrefixes)
        {
            Unit = unit;
            Denominator = denominator;
            IsInteger = isInteger;
            var prefixes = supportedPrefixes?.ToArray();
            SupportedPrefixes = prefixes == null || prefixes.Length == 0 ? _allPrefixes : prefixes;
        }

        public Units Unit { get; }

        public Units? Denominator { get; }

        public bool IsInteger { get; }

        public IReadOnlyList<MetricPrefix> SupportedPrefixes { get; }

        /// <summary>Logarithmic and counted units are never scaled by a prefix.</summary>
        public bool AllowsPrefixes => !IsInteger && Unit switch
        {
            Units.DbV or Units.DbFS or Units.Dbm or Units.DbmPerHz or Units.DbmV or Units.Percent => false,
            _ => true
        };

        public string Symbol => Denominator.HasValue ? GetSymbol(Unit) + "/" + GetSymbol(Denominator.Value) : GetSymbol(Unit);

        public MetricUnits Duplicate()
        {
            return new MetricUnits(Unit, Denominator, IsInteger, SupportedPrefixes);
        }

        public override string ToString() => Symbol;

        public static string GetSymbol(Units unit)
        {
            switch (unit)
            {
                case Units.Second:
                case Units.TimeOffset:
                    return "s";
                case Units.Volt:
                    return "V";
                case Units.Hertz:
                    return "Hz";
                case Units.Percent:
                    return "%";
                case Units.VRMS:
                    return "Vrms";
                case Units.VPeriod:
                    return "V/\u221AHz";
                case Units.DbV:
                    return "dBV";
                case Units.DbFS:
                    return "dBFS";
                case Units.Dbm:
                    return "dBm";
                case Units.DbmPerHz:
                    return "dBm/Hz";
                case Units.DbmV:
                    return "dBmV";
                default:
                    return string.Empty;
            }
        }
    }

    /// <summary>Formats numbers with a number of significant digits (or digits after the point) and an SI prefix.</summary>
    public sealed class DoubleValueFormatter
    {
        public DoubleValueFormatter(DoubleFormattingMode formattingMode, MetricUnits unit = null, int digits = 6, bool useSignificantDigits = true, MetricValueFormat valueFormat = MetricValueFormat.EngineeringNotation, bool keepTrailingZeros = false)
        {
            FormattingMode = formattingMode;
            Units = unit ?? UnitsFactory.CreateMetricUnits(Converters.Units.None);
            Digits = Math.Max(0, digits);
            UseSignificantDigits = useSignificantDigits;
            ValueFormat = valueFormat;
            KeepTrailingZeros = keepTrailingZeros;
        }

        public DoubleFormattingMode FormattingMode { get; }

        public MetricUnits Units { get; }

        public int Digits { get; }

        public bool UseSignificantDigits { get; }

        public MetricValueFormat ValueFormat { get; }

        public bool KeepTrailingZeros { get; }

        public DoubleValueFormatter Duplicate()
        {
            return new DoubleValueFormatter(FormattingMode, Units.Duplicate(), Digits, UseSignificantDigits, ValueFormat, KeepTrailingZeros);
        }

        /// <summary>Formats with the unit; the presenter arguments of the host's controls do not change the text here.</summary>
        public string FormatValueWithUnit(double value, object presenterArgs)
        {
            return FormatValue(value, true, CultureInfo.CurrentCulture);
        }

        public string FormatValueWithUnit(double value)
        {
            return FormatValue(value, true, CultureInfo.CurrentCulture);
        }

        public string FormatValue(double value)
        {
            return FormatValue(value, false, CultureInfo.CurrentCulture);
        }

        public string FormatValue(double value, bool withUnit, IFormatProvider culture)
        {
            if (double.IsNaN(value))
            {
                return "NaN";
            }

            string symbol = withUnit ? Units.Symbol : string.Empty;
            if (double.IsInfinity(value))
            {
                return Join(value > 0 ? "Inf" : "-Inf", symbol);
            }

            switch (ValueFormat)
            {
                case MetricValueFormat.Number:
                    return FormatNumber(value, culture);
                case MetricValueFormat.ScientificNotation:
                    int significant = Math.Max(1, UseSignificantDigits ? Digits : Digits + 1);
                    return Join(value.ToString("E" + (significant - 1), culture), symbol);
            }

            MetricPrefix prefix = Units.AllowsPrefixes ? ChoosePrefix(value) : MetricPrefix.None;
            double scaled = value / Math.Pow(10, (int)prefix);
            string prefixSymbol = withUnit || prefix != MetricPrefix.None ? GetPrefixSymbol(prefix) : string.Empty;
            return Join(FormatNumber(scaled, culture), prefixSymbol + symbol);
        }

        public static string GetPrefixSymbol(MetricPrefix prefix)
        {
            switch (prefix)
            {
                case MetricPrefix.Yocto: return "y";
                case MetricPrefix.Zepto: return "z";
                case MetricPrefix.Atto: return "a";
                case MetricPrefix.Femto: return "f";
                case MetricPrefix.Pico: return "p";
                case MetricPrefix.Nano: return "n";
                case MetricPrefix.Micro: return "\u00B5";
                case MetricPrefix.Milli: return "m";
                case MetricPrefix.Kilo: return "k";
                case MetricPrefix.Mega: return "M";
                case MetricPrefix.Giga: return "G";
                case MetricPrefix.Tera: return "T";
                default: return string.Empty;
            }
        }

        private MetricPrefix ChoosePrefix(double value)
        {
            var allowed = Units.SupportedPrefixes.Union(new[] { MetricPrefix.None }).OrderBy(p => (int)p).ToList();
            if (value == 0)
            {
                return MetricPrefix.None;
            }

            int exponent = (int)Math.Floor(Math.Log10(Math.Abs(value)));
            // The largest allowed prefix not above the value's power of ten; the smallest one for tiny values.
            MetricPrefix chosen = allowed[0];
            foreach (var prefix in allowed)
            {
                if ((int)prefix <= exponent)
                {
                    chosen = prefix;
                }
            }

            return chosen;
        }

        private string FormatNumber(double value, IFormatProvider culture)
        {
            int decimals;
            if (UseSignificantDigits)
            {
                int significant = Math.Max(1, Digits);
                int exponent = value == 0 ? 0 : (int)Math.Floor(Math.Log10(Math.Abs(value)));
                decimals = Math.Max(0, significant - 1 - exponent);
                double rounded = Math.Round(value, Math.Min(decimals, 15));
                if (rounded != 0 && (int)Math.Floor(Math.Log10(Math.Abs(rounded))) > exponent)
                {
                    decimals = Math.Max(0, decimals - 1);
                }
            }
            else
            {
                decimals = Digits;
            }

            decimals = Math.Min(decimals, 15);
            string text = Math.Round(value, decimals).ToString("F" + decimals, culture);
            if (!KeepTrailingZeros && decimals > 0)
            {
                string separator = NumberFormatInfo.GetInstance(culture).NumberDecimalSeparator;
                text = text.TrimEnd('0');
                if (text.EndsWith(separator, StringComparison.Ordinal))
                {
                    text = text.Substring(0, text.Length - separator.Length);
                }
            }

            return text == "-0" ? "0" : text;
        }

        private static string Join(string number, string unit)
        {
            return string.IsNullOrEmpty(unit) ? number : number + " " + unit;
        }
    }

    public static class NumericValueFormatterFactory
    {
        public static DoubleValueFormatter CreateSignificantDigitsDoubleValueFormatter(MetricUnits units, int significantDigits)
        {
            return new DoubleValueFormatter(DoubleFormattingMode.Metric, units, significantDigits, true);
        }

        /// <param name="keepTrailingZeros">Whether zeros after the last significant non-zero digit are shown.</param>
        public static DoubleValueFormatter CreateSignificantDigitsDoubleValueFormatter(MetricUnits units, int significantDigits, bool keepTrailingZeros)
        {
            return new DoubleValueFormatter(DoubleFormattingMode.Metric, units, significantDigits, true, MetricValueFormat.EngineeringNotation, keepTrailingZeros);
        }

        public static DoubleValueFormatter CreateSignificantDigitsDoubleValueFormatter(MetricUnits units, int significantDigits, MetricValueFormat valueFormat)
        {
            return new DoubleValueFormatter(DoubleFormattingMode.Metric, units, significantDigits, true, valueFormat);
        }

        public static DoubleValueFormatter CreateDigitsOfPrecisionDoubleValueFormatter(MetricUnits units, int digitsOfPrecision)
        {
            return new DoubleValueFormatter(DoubleFormattingMode.DefaultPrecision, units, digitsOfPrecision, false, MetricValueFormat.EngineeringNotation, true);
        }
    }

    /// <summary>Creates <see cref="IRange"/> values.</summary>
    public static class RangeFactory
    {
        public static IRange CreateDoubleRange(double minimum, double maximum, MetricUnits units, DoubleValueFormatter formatter = null)
        {
            return new NationalInstruments.Controls.Range<double>(minimum, maximum) { Units = units };
        }
    }

    public static class EqualityUtility
    {
        public const double DefaultRelativeTolerance = 1e-9;

        /// <summary>True when the values differ by no more than a relative tolerance of 1e-9 (absolute 1e-15 near zero).</summary>
        public static bool EqualWithinTolerance(double first, double second)
        {
            if (first.Equals(second))
            {
                return true;
            }

            if (double.IsNaN(first) || double.IsNaN(second) || double.IsInfinity(first) || double.IsInfinity(second))
            {
                return false;
            }

            double scale = Math.Max(Math.Abs(first), Math.Abs(second));
            return Math.Abs(first - second) <= Math.Max(DefaultRelativeTolerance * scale, 1e-15);
        }
    }

    /// <summary>Helpers shared by double attributes.</summary>
    public static class DoubleAttribute
    {
        /// <summary>An increment of one percent of the value's decade (0.01 for 2.5, 1 for 250); 0.01 for zero.</summary>
        public static double GetPercentageIntervalForValue(double value)
        {
            if (value == 0 || double.IsNaN(value) || double.IsInfinity(value))
            {
                return 0.01;
            }

            return Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(value)))) / 100.0;
        }
    }
}
