using System;
using System.IO;
using System.Linq;
using NationalInstruments.InstrumentFramework.Scope;
using NationalInstruments.InstrumentFramework.Scope.Internal;
using Scope.Host;
using Xunit;

namespace Scope.Tests
{
    /// <summary>
    /// Measurements, statistics, FFT and math channels and peak detect as the host drives them (the measurement
    /// commands of the stand-in host) on the simulated device, checked on the plug-in's channels and statistics.
    /// </summary>
    public class MeasurementJobsTests
    {
        private readonly StringWriter _output = new StringWriter();
        private ScopeHost _host;

        private InstrumentMemento Memento => (InstrumentMemento)_host.Instrument.Memento;

        /// <summary>
        /// Creates the host on first use and keeps it, so the commands of successive Run calls in
        /// one test act on the same instrument; a rejected command fails the test with the output
        /// so far.
        /// </summary>
        private void Run(params string[] commands)
        {
            _host ??= new ScopeHost(_output);
            foreach (var command in commands)
            {
                Assert.True(_host.Execute(command), _output.ToString());
            }
        }

        /// <summary>
        /// Matches a channel by display name or by source, so both Dev1/0 and F1 or M1 work; Single
        /// throws when no channel or more than one channel matches.
        /// </summary>
        private IScopeChannel Channel(string name) =>
            Memento.Channels.OfType<IScopeChannel>().Single(channel => channel.Name.CurrentValue == name || channel.Source.CurrentValue == name);

        private ITimeDomainChannel TimeDomain(string name) => (ITimeDomainChannel)Channel(name);

        /// <summary>
        /// Looks a measurement up by its shown name, such as Peak to Peak, and not by the name the
        /// measure command takes (PeakToPeak).
        /// </summary>
        private MeasurementStatistics Statistics(string channel, string measurement) =>
            Channel(channel).MeasurementCollection.Measurements.Single(m => m.Name == measurement).Statistics;

        private double Value(string channel, string measurement) => Statistics(channel, measurement).Value;

        [Fact]
        public void PickedMeasurementsAreComputedFromTheAcquiredSignalsAndShown()
        {
            Run("signal Dev1/0 sine 1000 1", "signal Dev1/1 square 1000 0.5 0.5", "set Dev1/1 Enabled true", "set Timing TimePerDiv 0.0005",
                "measure Dev1/0 PeakToPeak RMS FFTHighestToneFrequency", "measure Dev1/1 PositiveDutyCycle DeltaTime=Dev1/0", "single", "show");

            // A sine with amplitude argument 1 swings from -1 to 1, so peak to peak is 2 and RMS
            // is 1/√2 ≈ 0.707; the precision argument of Assert.Equal rounds both values to that
            // many decimals.
            Assert.Equal(2, Value("Dev1/0", "Peak to Peak"), 1);
            Assert.Equal(Math.Sqrt(0.5), Value("Dev1/0", "RMS"), 2);
            Assert.Equal(1000, Value("Dev1/0", "FFT Highest Tone Frequency"), 0);
            Assert.Equal(50, Value("Dev1/1", "Positive Duty Cycle"), 0);
            // both cross their middle level at the trigger: well under one sample interval apart
            Assert.InRange(Value("Dev1/1", "Delta Time"), -1e-6, 1e-6);
            // Median was not picked, so it sits in the collection but has never been computed.
            Assert.Equal(0, Statistics("Dev1/0", "Median").Count);
            Assert.Contains("  Delta Time to Channel 0: ", _output.ToString());
            Assert.Contains("  Positive Duty Cycle: 50 % (mean 50, min 50, max 50, count 1)", _output.ToString());
        }

        [Fact]
        public void StatisticsGatherOverAcquisitionsAndTheResultsAreaResetEmptiesThem()
        {
            // Frequency gets values here without any measure command, and run 3 gives its
            // statistics three of them.
            Run("signal Dev1/0 sine 1000 1", "set Timing TimePerDiv 0.0005", "run 3");
            var frequency = Statistics("Dev1/0", "Frequency");
            Assert.Equal(3, frequency.Count);
            Assert.InRange(frequency.Mean, frequency.Minimum, frequency.Maximum);
            Assert.Equal(1000, frequency.Mean, 0);

            // The statistics object taken before the reset is the one checked after it, so the
            // reset clears it in place; the reset flag reads false again once the reset is done.
            Run("reset-statistics");
            Assert.Equal(0, frequency.Count);
            Assert.True(double.IsNaN(frequency.Mean));
            Assert.False(Memento.ResetAllStatisticsFlag.CurrentValue);

            Run("run 1", "stop");
            Assert.Equal(1, frequency.Count);
        }

        [Fact]
        public void FftChannelShowsTheToneWithItsWindowAndAveragingAndIsRemoved()
        {
            // After run 3, three spectra have been averaged, and the peak bin times
            // FrequencyIncrement must round to 1000 Hz.
            Run("signal Dev1/0 sine 1000 1", "set Timing TimePerDiv 0.0005", "add-fft Dev1/0 FlatTop RMS 4", "measure F1 Maximum", "run 3", "stop", "show");

            var fft = Memento.GetFFTChannels().Single();
            var spectrum = fft.Waveform.CurrentValue;
            var data = spectrum.GetData();
            var peak = Array.IndexOf(data, data.Max());
            Assert.Equal(1000, peak * spectrum.FrequencyIncrement, 0);
            // 1 V peak is 0.5 mW into 50 ohm, 10 dBm (the default FFT units); the flat-top window keeps it exact
            Assert.Equal(10, data[peak], 2);
            Assert.Equal(NationalInstruments.InstrumentFramework.FFTWindow.FlatTop, fft.Window.CurrentValue);
            Assert.Equal(3, fft.NumberOfAveragedWaveforms.CurrentValue);
            Assert.Equal(10, Value(fft.Name.CurrentValue, "Maximum"), 2);
            Assert.Contains("(F1): spectrum of Channel 0", _output.ToString());

            // other units restart the statistics: dBm values are not mixed with Vrms
            Run("set FrequencyDomainGraphSettings FFTUnits Vrms", "single");
            Assert.Equal(1, Statistics(fft.Name.CurrentValue, "Maximum").Count);
            // In Vrms the 1 V peak tone reads 1/√2 ≈ 0.707, and this single is the only value
            // since the restart.
            Assert.Equal(Math.Sqrt(0.5), Value(fft.Name.CurrentValue, "Maximum"), 2);

            Run("remove F1");
            Assert.Empty(Memento.GetFFTChannels());
        }

        [Fact]
        public void MathChannelOfEachOperationIsTheSampleBySampleResultAndIsMeasured()
        {
            Run("signal Dev1/0 sine 1000 1", "signal Dev1/1 square 1000 0.5 2", "set Dev1/1 Enabled true", "set Timing TimePerDiv 0.0005");
            var operations = Enum.GetValues<MathOperation>();
            foreach (var operation in operations)
            {
                Run($"add-math {operation} Dev1/0 Dev1/1");
            }

            Run("measure M1 Mean", "single");
            var a = TimeDomain("Dev1/0").RawData.CurrentValue.GetData();
            var b = TimeDomain("Dev1/1").RawData.CurrentValue.GetData();
            // expected holds one function per MathOperation in the enum's order, and the channels
            // are added in that order, so expected[i] pairs with channel i; the array has to grow
            // with the enum.
            Func<double, double, double>[] expected = { (x, y) => x + y, (x, y) => x - y, (x, y) => x * y, (x, y) => x / y, (x, y) => (x + y) / 2, (x, y) => (x - y) / 2 };
            var channels = Memento.GetMathChannels().ToList();
            Assert.Equal(operations, channels.Select(channel => channel.Operation.CurrentValue));
            for (var i = 0; i < channels.Count; i++)
            {
                // Zip pairs the two records sample by sample, so each math record must equal its
                // operation applied to the samples at the same index.
                Assert.Equal(a.Zip(b, expected[i]), channels[i].RawData.CurrentValue.GetData());
            }

            // The mean of a sum is the sum of the means, so the first channel's Mean (the x + y
            // operation) follows from the two sources' averages.
            Assert.Equal(a.Average() + b.Average(), Value(channels[0].Name.CurrentValue, "Mean"), 3);

            foreach (var channel in channels)
            {
                // Here the remove command takes the channel number, while the FFT test removes a
                // channel by its name.
                Run("remove " + channel.ChannelNumber);
            }

            Assert.Empty(Memento.GetMathChannels());
        }

        [Fact]
        public void PeakDetectGivesMinMaxPairsAndTheirMeasurements()
        {
            // If TimePerDiv 0.0005 gives a 5 ms screen, as the gating test states, then 0.0001
            // gives 1 ms, which holds five periods at 5000 Hz.
            Run("signal Dev1/0 sine 5000 1", "set AcquisitionSettings AcquisitionMode PeakDetect", "set Timing TimePerDiv 0.0001",
                "measure Dev1/0 Frequency Maximum Minimum", "single");

            var raw = TimeDomain("Dev1/0").RawData;
            Assert.Equal(AcquisitionMode.PeakDetect, raw.AcquisitionMode);
            // PeakDetectDataCollection reads the raw record as pairs of minimum and maximum, and
            // within each pair the minimum must not exceed the maximum.
            var pairs = new PeakDetectDataCollection(raw.CurrentValue.GetData());
            Assert.All(Enumerable.Range(0, pairs.Length), i => Assert.True(pairs[i].Minimum <= pairs[i].Maximum));
            // the envelope spans the sine: each pair holds the extremes of its interval
            Assert.True(Enumerable.Range(0, pairs.Length).Count(i => pairs[i].Maximum - pairs[i].Minimum > 1e-3) > pairs.Length / 2);
            Assert.Equal(5000, Value("Dev1/0", "Frequency"), 0);
            Assert.Equal(1, Value("Dev1/0", "Maximum"), 2);
            Assert.Equal(-1, Value("Dev1/0", "Minimum"), 2);
        }

        [Fact]
        public void GatingMeasuresTheScreenTheRecordOrTheCustomGateAndWarnsWhenTheGateLeavesTheRecord()
        {
            // 50 Hz: the 5 ms screen around the rising crossing spans -45 to 45 degrees; the 80 ms record whole periods
            Run("signal Dev1/0 sine 50 1", "set Timing TimePerDiv 0.0005", "measure Dev1/0 Maximum Minimum", "single");
            // With screen gating the maximum is sin 45° = √0.5, not the sine's peak.
            Assert.Equal(Math.Sqrt(0.5), Value("Dev1/0", "Maximum"), 2);

            Run("set MeasurementSettings Gating Record", "single");
            Assert.Equal(1, Value("Dev1/0", "Maximum"), 2);
            Assert.Equal(-1, Value("Dev1/0", "Minimum"), 2);

            // custom gate: 0 to 5 ms after the trigger, a quarter period
            Run("set MeasurementSettings Gating Custom", "set MeasurementSettings CustomGatingPosition2 0.005", "single");
            Assert.Equal(1, Value("Dev1/0", "Maximum"), 2);
            Assert.Equal(0, Value("Dev1/0", "Minimum"), 2);
            Assert.Empty(_host.Instrument.NotificationCollection);

            // 0.5 s lies past the 80 ms record, so the instrument posts a notification whose
            // message starts with Maximum Time must be.
            Run("set MeasurementSettings CustomGatingPosition2 0.5", "single");
            Assert.Contains(_host.Instrument.NotificationCollection, notification => notification.Message.StartsWith("Maximum Time must be", StringComparison.Ordinal));
        }

        [Fact]
        public void ReferenceLevelsInPercentOfTheSignalOrInVoltsSetTheEdgeTimes()
        {
            // triangle from -1 to 1 V, 0.5 ms per rising edge
            Run("signal Dev1/0 triangle 1000 1", "set Timing TimePerDiv 0.0005", "measure Dev1/0 RiseTime HighRef LowRef", "single");
            // The results match levels at 10% and 90% of the 2 V span: the edge between them takes
            // 80% of 0.5 ms = 0.4 ms, and High Ref is -1 + 0.9 × 2 = 0.8.
            Assert.Equal(0.4e-3, Value("Dev1/0", "Rise Time"), 5);
            Assert.Equal(0.8, Value("Dev1/0", "High Ref"), 2);

            Run("set MeasurementSettings ReferenceLevelUnit Volts", "set MeasurementSettings HighReferenceLevelVolts 0.5", "set MeasurementSettings LowReferenceLevelVolts -0.5", "single");
            // The levels -0.5 to 0.5 cover half of the 2 V span, so the rise time is half of the
            // 0.5 ms edge, 0.25 ms.
            Assert.Equal(0.25e-3, Value("Dev1/0", "Rise Time"), 5);
            Assert.Equal(0.5, Value("Dev1/0", "High Ref"), 6);
            Assert.Equal(-0.5, Value("Dev1/0", "Low Ref"), 6);
        }

        [Fact]
        public void StatisticsRestartOnAMeasurementSettingOrAnotherOtherChannelAndSkipSwitchedOffMeasurements()
        {
            Run("signal Dev1/0 sine 1000 1", "signal Dev1/1 sine 1000 1", "set Dev1/1 Enabled true", "set Timing TimePerDiv 0.0005",
                "measure Dev1/0 DeltaTime=Dev1/1", "run 2", "stop");
            Assert.Equal(2, Statistics("Dev1/0", "Delta Time").Count);

            // another other channel restarts that measurement only
            Run("measure Dev1/0 DeltaTime=Dev1/0");
            Assert.Equal(0, Statistics("Dev1/0", "Delta Time").Count);
            Assert.Equal(2, Statistics("Dev1/0", "Frequency").Count);

            // a measurement setting restarts them all; the shown record is measured again (screen gating)
            Run("set MeasurementSettings HighLowMethod Histogram");
            Assert.Equal(1, Statistics("Dev1/0", "Frequency").Count);

            // With Frequency switched off, single adds nothing to it and it stays at 1; Amplitude
            // is still on, so it holds the restart's value plus this one, 2.
            Run("measure Dev1/0 -Frequency", "single");
            Assert.Equal(1, Statistics("Dev1/0", "Frequency").Count);
            Assert.Equal(2, Statistics("Dev1/0", "Amplitude").Count);
        }

        [Fact]
        public void SourcesThatDisappearOrDifferInLength()
        {
            // an FFT of a math channel falls back to the first time-domain channel when the math channel goes
            Run("signal Dev1/0 sine 1000 1", "set Dev1/1 Enabled true", "set Timing TimePerDiv 0.0005", "add-math add Dev1/0 Dev1/1", "add-fft M1", "remove M1", "single");
            var fft = Memento.GetFFTChannels().Single();
            // The fallback source is recorded by its display name, Channel 0, and not by the
            // source Dev1/0.
            Assert.Equal("Channel 0", fft.TimeDomainSource.CurrentValue);
            Assert.NotEqual(0, fft.Waveform.CurrentValue.SampleCount);

            // a math channel is as long as its shorter source: a disabled source gives no samples and no measurement
            Run("add-math subtract Dev1/0 Dev1/2", "measure M1 Mean", "single");
            // The new math channel is named M1 again once the first M1 is removed, which the
            // measure M1 command relies on; with Dev1/2 disabled it has no samples and its Mean
            // has no values.
            var math = Memento.GetMathChannels().Single();
            Assert.Equal(0, math.RawData.CurrentValue.SampleCount);
            Assert.Equal(0, Statistics(math.Name.CurrentValue, "Mean").Count);

            var sourceB = TimeDomain("Dev1/2");
            // Writing three samples into Dev1/2 by hand and recomputing the math channel gives a
            // three-sample result: Dev1/0's first samples minus 1, 2 and 3.
            sourceB.RawData.UpdateWaveform(0, 0, 1e-6, AcquisitionMode.Sample, new[] { 1.0, 2.0, 3.0 });
            math.UpdateWaveform();
            var a = TimeDomain("Dev1/0").RawData.CurrentValue.GetData();
            Assert.Equal(new[] { a[0] - 1, a[1] - 2, a[2] - 3 }, math.RawData.CurrentValue.GetData());
        }
    }
}
