// Stand-in for the host framework's NationalInstruments.InstrumentFramework.DataCapture namespace: captured data items (waveforms, spectra, statistics) the host can print.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NationalInstruments.Common;
using NationalInstruments.InstrumentFramework.Controls;

namespace NationalInstruments.InstrumentFramework.DataCapture
{
    /// <summary>One captured item: a name, annotations that group it, and its rows as text (tab separated).</summary>
    public interface IDataItem
    {
        string Name { get; }

        /// <summary>Numeric format of the values (a .NET format string, e.g. "R").</summary>
        string Format { get; set; }

        IList<KeyValuePair<AnnotationKey, string>> Annotations { get; }

        IEnumerable<string> GetRows();
    }

    public abstract class DataItem : IDataItem
    {
        protected DataItem(string name)
        {
            Name = name ?? string.Empty;
        }

        public string Name { get; }

        public string Format { get; set; } = DataCaptureUtilities.RawDoubleValueFormat;

        public IList<KeyValuePair<AnnotationKey, string>> Annotations { get; } = new List<KeyValuePair<AnnotationKey, string>>();

        public abstract IEnumerable<string> GetRows();

        protected string FormatValue(double value) => value.ToString(string.IsNullOrEmpty(Format) ? "R" : Format, CultureInfo.InvariantCulture);

        public override string ToString() => Name;
    }

    /// <summary>Rows of text values (headers, statistics, configuration).</summary>
    public sealed class TextDataItem : DataItem
    {
        private readonly List<IReadOnlyList<string>> _rows;

        public TextDataItem(string name, IEnumerable<IEnumerable<string>> rows)
            : base(name)
        {
            _rows = (rows ?? Enumerable.Empty<IEnumerable<string>>()).Select(row => (IReadOnlyList<string>)row.ToList()).ToList();
        }

        public IReadOnlyList<IReadOnlyList<string>> Rows => _rows;

        public override IEnumerable<string> GetRows() => _rows.Select(row => string.Join("\t", row));
    }

    /// <summary>A waveform: one row per sample, time (start time plus sample interval steps) and value.</summary>
    public sealed class RelativeWaveformDataItem : DataItem
    {
        public RelativeWaveformDataItem(string name, RelativeWaveform<double> waveform)
            : base(name)
        {
            Verifier.VerifyArgumentIsNotNull(waveform, nameof(waveform));
            Waveform = waveform;
        }

        public RelativeWaveform<double> Waveform { get; }

        public override IEnumerable<string> GetRows()
        {
            var samples = Waveform.GetData() ?? Array.Empty<double>();
            var startTime = Waveform.StartTime;
            var interval = Waveform.SampleInterval;
            for (var i = 0; i < samples.Length; i++)
            {
                yield return FormatValue(startTime + (i * interval)) + "\t" + FormatValue(samples[i]);
            }
        }
    }

    /// <summary>A spectrum: one row per bin, frequency (start frequency plus bin spacing steps) and value.</summary>
    public sealed class SpectrumDataItem : DataItem
    {
        public SpectrumDataItem(string name, Spectrum<double> spectrum, double startFrequency, double resolutionBandwidth)
            : base(name)
        {
            Verifier.VerifyArgumentIsNotNull(spectrum, nameof(spectrum));
            Spectrum = spectrum;
            StartFrequency = startFrequency;
            ResolutionBandwidth = resolutionBandwidth;
        }

        public Spectrum<double> Spectrum { get; }

        public double StartFrequency { get; }

        public double ResolutionBandwidth { get; }

        public override IEnumerable<string> GetRows()
        {
            var values = Spectrum.GetData() ?? Array.Empty<double>();
            var increment = Spectrum.FrequencyIncrement;
            for (var i = 0; i < values.Length; i++)
            {
                yield return FormatValue(StartFrequency + (i * increment)) + "\t" + FormatValue(values[i]);
            }
        }
    }

    public static class DataCaptureUtilities
    {
        /// <summary>Round-trip format: the captured value is exactly the acquired one.</summary>
        public const string RawDoubleValueFormat = "R";

        /// <summary>Columns of a statistics row.</summary>
        public static readonly IReadOnlyList<string> StatisticsColumns = new[] { "Mean", "Minimum", "Maximum", "Range", "StandardDeviation", "Count" };

        /// <summary>The channel's alias, followed by its source when they differ.</summary>
        public static string CreateUniqueChannelSourceName(string channelAlias, string source)
        {
            if (string.IsNullOrEmpty(source) || string.Equals(channelAlias, source, StringComparison.Ordinal))
            {
                return channelAlias ?? string.Empty;
            }

            return string.IsNullOrEmpty(channelAlias) ? source : channelAlias + " (" + source + ")";
        }

        /// <summary>One row per channel of the instrument: name, alias, source, enabled.</summary>
        public static void CollectInstrumentConfigurationData(IInstrument instrument, IList<IDataItem> dataItems)
        {
            Verifier.VerifyArgumentIsNotNull(instrument, nameof(instrument));
            Verifier.VerifyArgumentIsNotNull(dataItems, nameof(dataItems));
            var rows = new List<IEnumerable<string>> { new[] { "Channel", "Alias", "Source", "Enabled" } };
            if (instrument.Memento is IChannelCollection channelCollection)
            {
                foreach (var channel in channelCollection.Channels)
                {
                    rows.Add(new[]
                    {
                        channel.Name?.CurrentValue ?? string.Empty,
                        channel.Alias?.CurrentValue ?? string.Empty,
                        channel.Source?.CurrentValue ?? string.Empty,
                        (channel.Enabled?.CurrentValue ?? false).ToString(CultureInfo.InvariantCulture),
                    });
                }
            }

            dataItems.Add(new TextDataItem("Instrument Configuration", rows));
        }

        public static void CreateAndAddStatisticsHeadersDataItem(
            KeyValuePair<AnnotationKey, string> headerAnnotation,
            IList<IDataItem> dataItems,
            string groupIdentifier)
        {
            Verifier.VerifyArgumentIsNotNull(dataItems, nameof(dataItems));
            var columns = new List<string> { "Channel", "Source", "Measurement" };
            columns.AddRange(StatisticsColumns);
            var item = new TextDataItem("Statistics", new[] { columns });
            item.Annotations.Add(headerAnnotation);
            item.Annotations.Add(new KeyValuePair<AnnotationKey, string>(AnnotationKey.GroupName, groupIdentifier));
            dataItems.Add(item);
        }

        /// <summary>
        /// One statistics row: channel alias, source, measurement name and the statistics columns. A column is read
        /// from the statistics object's property of that name (an attribute's current value, or a plain value).
        /// </summary>
        public static void CreateAndAddStatisticsDataItem(
            BaseChannel channel,
            string source,
            KeyValuePair<AnnotationKey, string> headerAnnotation,
            string measurementName,
            object statistics,
            IList<IDataItem> dataItems,
            string groupIdentifier)
        {
            Verifier.VerifyArgumentIsNotNull(channel, nameof(channel));
            Verifier.VerifyArgumentIsNotNull(dataItems, nameof(dataItems));
            var row = new List<string> { channel.Alias.CurrentValue, source ?? string.Empty, measurementName ?? string.Empty };
            row.AddRange(StatisticsColumns.Select(column => FormatStatistic(ReadStatistic(statistics, column))));
            var item = new TextDataItem(CreateUniqueChannelSourceName(channel.Alias.CurrentValue, source) + " " + measurementName, new[] { row });
            item.Annotations.Add(headerAnnotation);
            item.Annotations.Add(new KeyValuePair<AnnotationKey, string>(AnnotationKey.GroupName, groupIdentifier));
            dataItems.Add(item);
        }

        private static object ReadStatistic(object statistics, string name)
        {
            var property = statistics?.GetType().GetProperty(name);
            var value = property?.GetValue(statistics);
            var currentValue = value?.GetType().GetProperty("CurrentValue");
            return currentValue != null ? currentValue.GetValue(value) : value;
        }

        private static string FormatStatistic(object value)
        {
            switch (value)
            {
                case null:
                    return string.Empty;
                case double number:
                    return number.ToString(RawDoubleValueFormat, CultureInfo.InvariantCulture);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }
    }
}
