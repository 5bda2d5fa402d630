/*
 * Takes a snapshot of an FFT channel's current settings as an immutable record and serializes it
 * as a nested configuration container for TestStand. The constructor reads each setting's
 * CurrentValue once and converts the window and averaging enums to fixed strings with the private
 * switch methods. ToConfiguration then emits six named elements in a fixed order and hands the
 * source to its own ToConfiguration.
 */
using NationalInstruments.InstrumentFramework.TestStandIntegration;

using System;

namespace NationalInstruments.InstrumentFramework.Scope.Internal.TestStandIntegration
{
	internal record TestStandScopeFFTChannel
	{
		public string Name { get; init; }

		public TestStandScopeMeasurementSource Source { get; init; }

		public string Window { get; init; }

		public string Averaging { get; init; }

		public int NumberOfAverages { get; init; }

		public double VoltsPerDivision { get; init; }

		public TestStandScopeFFTChannel(FFTChannel fftChannel, TestStandScopeMeasurementSource source)
		{
			Name = fftChannel.Alias.CurrentValue;
			Source = source;
			Window = ToTestStandString(fftChannel.Window.CurrentValue);
			Averaging = ToTestStandString(fftChannel.AveragingMode.CurrentValue);
			NumberOfAverages = fftChannel.NumberOfAverages.CurrentValue;
			// If the source is a plain Channel, its Y scale is used. Otherwise the source is cast
			// to MathChannel and the scale of its SourceAChannel is used, so a source of any other
			// type throws InvalidCastException here.
			VoltsPerDivision = (fftChannel.SourceChannel as Channel ?? ((MathChannel)fftChannel.SourceChannel).SourceAChannel).YUnitsPerDiv
				.CurrentValue;
		}

		public IConfigurationType ToConfiguration() =>
			new ConfigurationContainerValue(
				new ConfigurationElement("Name", new ConfigurationSingleValue(Name)),
				new ConfigurationElement("Source", Source.ToConfiguration()),
				new ConfigurationElement("Window", new ConfigurationSingleValue(Window)),
				new ConfigurationElement("Averaging", new ConfigurationSingleValue(Averaging)),
				new ConfigurationElement("NumberOfAverages", new ConfigurationSingleValue(NumberOfAverages)),
				new ConfigurationElement("VoltsPerDivision", new ConfigurationSingleValue(VoltsPerDivision))
			);

		/// <summary>
		/// Maps each of the ten listed windows to its TestStand name. Any other value, such as an
		/// undefined integer cast to FFTWindow, throws ArgumentException, and it does so during
		/// construction.
		/// </summary>
		private static string ToTestStandString(FFTWindow window) => window switch
		{
			FFTWindow.Rectangular => "Rectangular",
			FFTWindow.Hanning => "Hanning",
			FFTWindow.Hamming => "Hamming",
			FFTWindow.BlackmanHarris => "BlackmanHarris",
			FFTWindow.ExactBlackman => "ExactBlackman",
			FFTWindow.Blackman => "Blackman",
			FFTWindow.FlatTop => "FlatTop",
			FFTWindow.FourTermBHarris => "FourTermBHarris",
			FFTWindow.SevenTermBHarris => "SevenTermBHarris",
			FFTWindow.LowSidelobe => "LowSidelobe",
			_ => throw new ArgumentException($"Unknown FFTWindow: {window}")
		};

		private static string ToTestStandString(FFTAveragingMode averagingMode) => averagingMode switch
		{
			FFTAveragingMode.Disabled => "Disabled",
			FFTAveragingMode.Max => "Max",
			FFTAveragingMode.RMS => "RMS",
			_ => throw new ArgumentException($"Unknown FFTAveragingMode: {averagingMode}")
		};
	}
}
