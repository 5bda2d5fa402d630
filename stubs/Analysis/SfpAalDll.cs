// Stand-in (managed replacement) for the native analysis library behind SfpAalDll, which cannot be had
// here. Every function computes its measurement from the samples it is given; nothing is canned.
//
// Shared conventions
//  * Return codes: 0 success; negative = no measurement (outputs that could not be computed are left as
//    the caller initialised them, normally NaN); positive = warning, the outputs are filled.
//      -20001 invalid argument (null array, count out of range, unknown code, sample interval <= 0)
//      -20002 too few samples             -20003 reference levels not ordered low <= mid <= high
//      -20309 flat signal (max == min)    -20310 no complete transition of the asked direction
//      -20311 no complete pulse / cycle   -20312 asked edge not found    -20313 no tone found
//       20021 warning: the histogram shows no two distinct states (histogram levels taken anyway, or
//             auto select fell back to peak), so overshoot / preshoot values are not meaningful.
//  * State levels (highLowMethod 0 histogram, 1 peak, 2 auto select). Histogram: histogramSize bins over
//    [min, max]; low = mode bin of the lower half of the bins, high = mode bin of the upper half, each
//    refined to the mean of the samples in that bin. Peak: low = min, high = max. The histogram counts as
//    bimodal when each mode holds >= 4x the average bin count of its half and the bins between the two
//    modes average < half the smaller mode. Auto select uses the histogram if bimodal, else peak.
//  * Reference levels: refUnit 1 = percent of (high - low) above low, 0 = absolute volts.
//  * Edges: a rising edge is the signal going from <= lowThreshold to >= highThreshold (falling: the
//    reverse). The thresholds are the low/high reference levels, widened if needed to lie at least
//    minimumPercentage % of the amplitude apart around the mid level (hysteresis), so noise near the mid
//    level never makes an edge. A partial edge at the record start is ignored. Crossings of the low, mid
//    and high levels are linearly interpolated: time = startTime + fractionalIndex * sampleInterval.
//  * Shoots (percent of high - low, never negative): the pre region is the stay in the state the edge
//    leaves, the post region the stay in the state it reaches (up to the next edge or the record end),
//    each trimmed to its first and last sample at or beyond the state level, so that the feet of the
//    transitions themselves do not count. Values are relative to the state level of their region:
//    preovershoot = (max(pre) - initial) / amp, preundershoot = (initial - min(pre)) / amp,
//    overshoot = (max(post) - final) / amp, undershoot = (final - min(post)) / amp.
using System;
using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework.AALCSharpWrapper
{
    public static class SfpAalDll
    {
        private const int NoError = 0;
        private const int ErrInvalidArgument = -20001;
        private const int ErrTooFewSamples = -20002;
        private const int ErrBadReferenceLevels = -20003;
        private const int ErrFlatSignal = -20309;
        private const int ErrNoTransition = -20310;
        private const int ErrNoCycle = -20311;
        private const int ErrEdgeNotFound = -20312;
        private const int ErrNoTone = -20313;
        private const int WarnNotBimodal = 20021;

        // Hysteresis for the edge and setup time calls, which take no minimum percentage (the value the
        // caller passes to the other timing calls).
        private const double DefaultMinimumPercentage = 1.0;

        /// <summary>Search parameters of <see cref="SingleToneInfo"/>.</summary>
        public struct AALSearchType
        {
            internal readonly double Eps;          // highest frequency searched, Hz (<= 0: up to Nyquist)
            internal readonly double Attenuation;  // side-lobe attenuation of the Kaiser window, dB

            public AALSearchType(double eps, double attenuation)
            {
                Eps = eps;
                Attenuation = attenuation;
            }
        }

        // ------------------------------------------------------------------ simple statistics

        /// <summary>Arithmetic mean of the first count samples.</summary>
        public static int Mean(double[] data, int count, ref double mean)
        {
            int err = Check(data, count, 1);
            if (err != NoError) return err;
            double sum = 0;
            for (int i = 0; i < count; i++) sum += data[i];
            mean = sum / count;
            return NoError;
        }

        /// <summary>Median (mean of the two middle values for an even count).</summary>
        public static int Median(double[] data, int count, ref double median)
        {
            int err = Check(data, count, 1);
            if (err != NoError) return err;
            var sorted = new double[count];
            Array.Copy(data, sorted, count);
            Array.Sort(sorted);
            median = count % 2 == 1 ? sorted[count / 2] : (sorted[count / 2 - 1] + sorted[count / 2]) / 2;
            return NoError;
        }

        /// <summary>Root mean square, sqrt(sum(x^2) / count), DC included.</summary>
        public static int RMS(double[] data, int count, ref double rms)
        {
            int err = Check(data, count, 1);
            if (err != NoError) return err;
            double sum = 0;
            for (int i = 0; i < count; i++) sum += data[i] * data[i];
            rms = Math.Sqrt(sum / count);
            return NoError;
        }

        /// <summary>Largest and smallest sample; maxMinIndex receives the index of the (first) maximum.</summary>
        public static int MaxMinMeas(double[] data, int count, ref double max, ref double min, ref double maxMinIndex)
        {
            int err = Check(data, count, 1);
            if (err != NoError) return err;
            int maxIndex = 0, minIndex = 0;
            for (int i = 1; i < count; i++)
            {
                if (data[i] > data[maxIndex]) maxIndex = i;
                if (data[i] < data[minIndex]) minIndex = i;
            }
            max = data[maxIndex]; min = data[minIndex];
            maxMinIndex = maxIndex;
            return NoError;
        }

        /// <summary>High and low state levels, amplitude (high - low) and peak to peak (max - min).</summary>
        public static int StateLevels(double[] data, int count, int highLowMethod, int histogramSize,
            ref double high, ref double low, ref double amplitude, ref double peakToPeak)
        {
            int err = Check(data, count, 1);
            if (err != NoError) return err;
            err = FindStateLevels(data, count, highLowMethod, histogramSize, out double hi, out double lo, out double max,
                out double min);
            if (err < 0) return err;
            high = hi; low = lo; amplitude = hi - lo; peakToPeak = max - min;
            return err;
        }

        // ------------------------------------------------------------------ timing measurements

        /// <summary>
        /// First complete edge of the given polarity (1 rising, 0 falling): first/second reference crossing
        /// (low then high for rising), their distance (rise/fall time), slew rate (high - low reference) /
        /// duration (negative when falling), mid crossings of this and the next edge, and the shoots. The
        /// shoot cross time/value is the sample farthest from the state level in the pre/post region.
        /// </summary>
        public static int TransitionMeasurement(double[] data, double startTime, double sampleInterval, int count,
            int polarity, double minimumPercentage, double lowRef, double midRef, double highRef, int refUnit,
            int highLowMethod, int histogramSize,
            ref double firstEdgeCrossTime, ref double secondEdgeCrossTime, ref double slope, ref double transDuration,
            ref double firstCrossMidRef, ref double secondCrossMidRef,
            ref double lowRefVal, ref double midRefVal, ref double highRefVal,
            ref double preundershoot, ref double preovershoot, ref double undershoot, ref double overshoot,
            ref double preshootCrossTime, ref double postshootCrossTime, ref double preshootCrossVal, ref double postshootCrossVal,
            ref double preshootMinVal, ref double postshootMinVal, ref double postshootMaxVal, ref double preshootMaxVal)
        {
            if (polarity != 0 && polarity != 1) return ErrInvalidArgument;
            int err = Analyze(data, count, sampleInterval, highLowMethod, histogramSize, lowRef, midRef, highRef, refUnit,
                minimumPercentage, out Analysis a);
            if (err < 0) return err;
            lowRefVal = a.LowRef; midRefVal = a.MidRef; highRefVal = a.HighRef;

            int index = a.Edges.FindIndex(e => e.Rising == (polarity == 1));
            if (index < 0) return ErrNoTransition;
            Edge edge = a.Edges[index];
            firstEdgeCrossTime = startTime + edge.Start * sampleInterval;
            secondEdgeCrossTime = startTime + edge.End * sampleInterval;
            transDuration = (edge.End - edge.Start) * sampleInterval;
            slope = transDuration > 0 ? (edge.Rising ? 1 : -1) * (a.HighRef - a.LowRef) / transDuration : double.NaN;
            firstCrossMidRef = startTime + edge.Mid * sampleInterval;
            if (index + 1 < a.Edges.Count) secondCrossMidRef = startTime + a.Edges[index + 1].Mid * sampleInterval;

            Shoot s = Shoots(data, count, a, index);
            preovershoot = s.PreOver; preundershoot = s.PreUnder; overshoot = s.Over; undershoot = s.Under;
            preshootCrossTime = startTime + s.PreIndex * sampleInterval;
            postshootCrossTime = startTime + s.PostIndex * sampleInterval;
            preshootCrossVal = data[s.PreIndex]; postshootCrossVal = data[s.PostIndex];
            preshootMinVal = s.PreMin; preshootMaxVal = s.PreMax; postshootMinVal = s.PostMin; postshootMaxVal = s.PostMax;
            return a.Warning;
        }

        /// <summary>
        /// Pulses of the given polarity (1 positive pulse: a rising then a falling edge; 0 negative pulse),
        /// timed at the mid reference crossings and averaged over the record: period = mean distance between
        /// consecutive leading edges, pulse width = mean leading-to-trailing time, duty cycle = width / period
        /// as a fraction. The edge cross times are those of the first complete pulse; topValue = high level.
        /// </summary>
        public static int PulseMeasurement(double[] data, double startTime, double sampleInterval, int count,
            int polarity, double minimumPercentage, double lowRef, double midRef, double highRef, int refUnit,
            int highLowMethod, int histogramSize,
            ref double firstEdgeCrossTime, ref double secondEdgeCrossTime, ref double midCrossRef,
            ref double period, ref double frequency, ref double pulseWidth, ref double lowRefVal, ref double dutyCycle,
            ref double highRefVal, ref double minValue, ref double maxValue, ref double topValue)
        {
            if (polarity != 0 && polarity != 1) return ErrInvalidArgument;
            int err = Analyze(data, count, sampleInterval, highLowMethod, histogramSize, lowRef, midRef, highRef, refUnit,
                minimumPercentage, out Analysis a);
            if (err < 0) return err;
            lowRefVal = a.LowRef; midCrossRef = a.MidRef; highRefVal = a.HighRef;
            minValue = a.Min; maxValue = a.Max; topValue = a.High;

            // Edges alternate in direction, so a pulse is a leading edge and the edge right after it.
            List<Edge> edges = a.Edges;
            int first = edges.FindIndex(e => e.Rising == (polarity == 1));
            if (first < 0 || first + 1 >= edges.Count) return ErrNoCycle;
            firstEdgeCrossTime = startTime + edges[first].Mid * sampleInterval;
            secondEdgeCrossTime = startTime + edges[first + 1].Mid * sampleInterval;

            double widthSum = 0;
            int pulses = 0;  // complete pulses
            for (int i = first; i + 1 < edges.Count; i += 2, pulses++) widthSum += edges[i + 1].Mid - edges[i].Mid;
            pulseWidth = widthSum / pulses * sampleInterval;

            int lastLead = first + 2 * ((edges.Count - 1 - first) / 2);
            int cycles = (lastLead - first) / 2;
            if (cycles < 1) return ErrNoCycle;
            double periodSamples = (edges[lastLead].Mid - edges[first].Mid) / cycles;
            period = periodSamples * sampleInterval; frequency = 1 / period;
            dutyCycle = widthSum / pulses / periodSamples;
            return a.Warning;
        }

        /// <summary>
        /// Mean and RMS over the whole cycles of the record: from the first edge's mid reference crossing to
        /// the last mid crossing in the same direction, each sample weighted by its share of that span. Note
        /// the reference level order high, mid, low. lo/hi receive the low/high reference levels.
        /// </summary>
        public static int CycleRMSAverage(double[] data, double startTime, double sampleInterval, int count,
            double minimumPercentage, double highRef, double midRef, double lowRef, int refUnit,
            int highLowMethod, int histogramSize,
            ref double cycleMean, ref double cycleRms, ref double midCrossRef, ref double lo, ref double hi,
            ref double max, ref double min)
        {
            int err = Analyze(data, count, sampleInterval, highLowMethod, histogramSize, lowRef, midRef, highRef, refUnit,
                minimumPercentage, out Analysis a);
            if (err < 0) return err;
            lo = a.LowRef; midCrossRef = a.MidRef; hi = a.HighRef;
            max = a.Max; min = a.Min;

            if (a.Edges.Count < 3) return ErrNoCycle;
            double from = a.Edges[0].Mid, to = a.Edges[(a.Edges.Count - 1) / 2 * 2].Mid;  // same direction as edge 0
            double sum = 0, sumSquares = 0;
            for (int i = (int)Math.Floor(from); i <= (int)Math.Ceiling(to) && i < count; i++)
            {
                // Sample i stands for [i - 0.5, i + 0.5); its weight is the overlap with [from, to].
                double weight = Math.Min(to, i + 0.5) - Math.Max(from, i - 0.5);
                if (weight <= 0) continue;
                sum += weight * data[i];
                sumSquares += weight * data[i] * data[i];
            }
            cycleMean = sum / (to - from); cycleRms = Math.Sqrt(sumSquares / (to - from));
            return a.Warning;
        }

        /// <summary>
        /// Mid reference crossing times of edges number edgeNum1 and edgeNum2 (1-based, counted among the
        /// edges of edgeDirection: 0 falling only, 1 all edges, 2 rising only; a number below 1 is not asked
        /// and its output is left alone). The shoot outputs describe the first asked edge that exists.
        /// </summary>
        public static int EdgeTimeMeasurement(double[] data, double startTime, double sampleInterval, int count,
            double lowRef, double midRef, double highRef, int refUnit, int histogramSize, int highLowMethod,
            int edgeNum1, int edgeNum2, int edgeDirection,
            ref double lowRefVal, ref double midRefVal, ref double highRefVal,
            ref double preundershoot, ref double undershoot, ref double overshoot, ref double preovershoot,
            ref double preshootCrossTime, ref double postshootCrossTime, ref double edgeCrossTime1, ref double edgeCrossTime2)
        {
            if (edgeDirection < 0 || edgeDirection > 2) return ErrInvalidArgument;
            int err = Analyze(data, count, sampleInterval, highLowMethod, histogramSize, lowRef, midRef, highRef, refUnit,
                DefaultMinimumPercentage, out Analysis a);
            if (err < 0) return err;
            lowRefVal = a.LowRef; midRefVal = a.MidRef; highRefVal = a.HighRef;

            var picked = new List<int>();  // indices of the edges of the asked direction
            for (int i = 0; i < a.Edges.Count; i++)
                if (edgeDirection == 1 || a.Edges[i].Rising == (edgeDirection == 2)) picked.Add(i);

            int result = a.Warning, shootEdge = -1;
            int[] asked = { edgeNum1, edgeNum2 };
            for (int j = 0; j < 2; j++)
            {
                if (asked[j] < 1) continue;
                if (asked[j] > picked.Count) { result = ErrEdgeNotFound; continue; }
                int index = picked[asked[j] - 1];
                double time = startTime + a.Edges[index].Mid * sampleInterval;
                if (j == 0) edgeCrossTime1 = time; else edgeCrossTime2 = time;
                if (shootEdge < 0) shootEdge = index;
            }
            if (shootEdge < 0) return result;

            Shoot s = Shoots(data, count, a, shootEdge);
            preovershoot = s.PreOver; preundershoot = s.PreUnder; overshoot = s.Over; undershoot = s.Under;
            preshootCrossTime = startTime + s.PreIndex * sampleInterval;
            postshootCrossTime = startTime + s.PostIndex * sampleInterval;
            return result;
        }

        /// <summary>
        /// Setup time pair: the reference edge is the first edge (either direction) of waveform 2 whose mid
        /// crossing is at or after sample index queryEdgeNum (else its last edge); crossTime1 is the last
        /// waveform 1 edge at or before it. Setup = crossTime2 - crossTime1 with waveform 1 = data and
        /// waveform 2 = clock; with the waveforms swapped the same rule gives the hold time.
        /// </summary>
        public static int SetupTimeMeasurement(double[] data1, double[] data2, int count, double startTime, double sampleInterval,
            double lowRef1, double midRef1, double highRef1, double lowRef2, double midRef2, double highRef2,
            int refUnit, int histogramSize, int highLowMethod, int queryEdgeNum,
            ref double midRefVal1, ref double midRefVal2, ref double crossTime1, ref double crossTime2)
        {
            int err = Analyze(data1, count, sampleInterval, highLowMethod, histogramSize, lowRef1, midRef1, highRef1, refUnit,
                DefaultMinimumPercentage, out Analysis a1);
            if (err < 0) return err;
            err = Analyze(data2, count, sampleInterval, highLowMethod, histogramSize, lowRef2, midRef2, highRef2, refUnit,
                DefaultMinimumPercentage, out Analysis a2);
            if (err < 0) return err;
            midRefVal1 = a1.MidRef; midRefVal2 = a2.MidRef;

            if (a2.Edges.Count == 0) return ErrEdgeNotFound;
            double query = Math.Clamp(queryEdgeNum, 0, count - 1);
            int r = a2.Edges.FindIndex(e => e.Mid >= query);
            double reference = a2.Edges[r < 0 ? a2.Edges.Count - 1 : r].Mid;
            crossTime2 = startTime + reference * sampleInterval;

            int d = a1.Edges.FindLastIndex(e => e.Mid <= reference);
            if (d < 0) return ErrEdgeNotFound;
            crossTime1 = startTime + a1.Edges[d].Mid * sampleInterval;
            return Math.Max(a1.Warning, a2.Warning);
        }

        /// <summary>
        /// First point, from startTime up to stopTime, where data1 and data2 cross (their difference changes
        /// sign), linearly interpolated; crossVoltage is data1 there. found = 1 if there is a crossing, else 0
        /// (no crossing is not an error).
        /// </summary>
        public static int CrossPoint(double[] data1, double[] data2, double startTime, int count, double sampleInterval,
            double stopTime, ref double crossTime, ref double crossVoltage, ref int found)
        {
            found = 0;
            int err = Check(data1, count, 2);
            if (err == NoError) err = Check(data2, count, 2);
            if (err != NoError) return err;
            if (!(sampleInterval > 0)) return ErrInvalidArgument;

            double stopIndex = Math.Floor((stopTime - startTime) / sampleInterval + 1e-9);
            int last = stopIndex >= count - 1 ? count - 1 : (int)stopIndex;
            int previous = -1;  // last sample with a non-zero difference
            for (int i = 0; i <= last; i++)
            {
                double d = data1[i] - data2[i];
                if (d == 0) continue;
                double dp = previous >= 0 ? data1[previous] - data2[previous] : d;
                if (Math.Sign(d) != Math.Sign(dp))
                {
                    double f = previous + (i - previous) * dp / (dp - d);
                    crossTime = startTime + f * sampleInterval;
                    crossVoltage = ValueAt(data1, count, f);
                    found = 1;
                    return NoError;
                }
                previous = i;
            }
            return NoError;
        }

        // ------------------------------------------------------------------ single tone

        /// <summary>
        /// Dominant tone of time-domain samples, searched from just above DC up to min(search.Eps, Nyquist).
        /// The DC level is removed, the record weighted by a Kaiser window whose side lobes lie
        /// search.Attenuation dB down, and the peak of a zero-padded FFT located (parabolic interpolation of the
        /// log magnitude). It is then refined by a window-weighted least-squares sine fit (offset, cosine, sine
        /// and frequency; Gauss-Newton). Outputs: frequency in Hz, peak amplitude, and the phase in degrees of
        /// a cosine at the first sample (x = offset + amplitude * cos(2 pi f t + phase)).
        /// </summary>
        public static int SingleToneInfo(double[] data, int count, double sampleInterval, ref AALSearchType search,
            ref double frequency, ref double amplitude, ref double phase)
        {
            int err = Check(data, count, 8);
            if (err != NoError) return err;
            if (!(sampleInterval > 0)) return ErrInvalidArgument;

            double[] w = KaiserWindow(count, search.Attenuation);
            double sumW = 0, sumWX = 0, max = data[0], min = data[0];
            for (int i = 0; i < count; i++)
            {
                sumW += w[i]; sumWX += w[i] * data[i];
                max = Math.Max(max, data[i]); min = Math.Min(min, data[i]);
            }
            if (!(max > min)) return ErrNoTone;

            int size = 2;
            while (size < 2 * count) size *= 2;  // zero padding to at least twice the record
            double[] re = new double[size], im = new double[size];
            for (int i = 0; i < count; i++) re[i] = (data[i] - sumWX / sumW) * w[i];
            Fft(re, im);

            double nyquist = 0.5 / sampleInterval;
            double limit = search.Eps > 0 ? Math.Min(search.Eps, nyquist) : nyquist;
            int kMax = Math.Min(size / 2, (int)Math.Floor(limit * sampleInterval * size));
            int k = -1;
            double best = 0;
            for (int j = 1; j <= kMax; j++)
            {
                double p = re[j] * re[j] + im[j] * im[j];
                if (p > best) { best = p; k = j; }
            }
            if (k < 0) return ErrNoTone;

            double delta = 0;
            if (k < size / 2)
            {
                double l = Math.Log(re[k - 1] * re[k - 1] + im[k - 1] * im[k - 1] + 1e-300);
                double c = Math.Log(best + 1e-300);
                double r = Math.Log(re[k + 1] * re[k + 1] + im[k + 1] * im[k + 1] + 1e-300);
                if (l - 2 * c + r < 0) delta = Math.Clamp(0.5 * (l - r) / (l - 2 * c + r), -0.5, 0.5);
            }
            double omega0 = 2 * Math.PI * (k + delta) / size;  // radians per sample

            // Gauss-Newton on the four-parameter sine model; keep the FFT estimate if it wanders off.
            double omega = omega0;
            double[] fit = SineFit(data, count, w, omega, 0, 0, false);
            if (fit == null) return ErrNoTone;
            for (int iteration = 0; iteration < 12; iteration++)
            {
                double[] step = SineFit(data, count, w, omega, fit[1], fit[2], true);
                if (step == null) break;
                fit = step;
                omega += step[3];
                if (Math.Abs(step[3]) < 1e-13 * omega) break;
            }
            if (!(Math.Abs(omega - omega0) < 2 * Math.PI / count && omega > 0 && omega < Math.PI)) omega = omega0;
            fit = SineFit(data, count, w, omega, 0, 0, false);
            if (fit == null) return ErrNoTone;

            frequency = omega / (2 * Math.PI * sampleInterval);
            amplitude = Math.Sqrt(fit[1] * fit[1] + fit[2] * fit[2]);
            double phaseAtFirst = Math.Atan2(-fit[2], fit[1]) - omega * (count - 1) / 2.0;  // the fit is centred
            phase = Math.IEEERemainder(phaseAtFirst, 2 * Math.PI) * 180 / Math.PI;
            return NoError;
        }

        // ------------------------------------------------------------------ helpers

        private static int Check(double[] data, int count, int minimum)
        {
            if (data == null || count < 0 || count > data.Length) return ErrInvalidArgument;
            return count < minimum ? ErrTooFewSamples : NoError;
        }

        /// <summary>Linear interpolation at a fractional sample index.</summary>
        private static double ValueAt(double[] x, int count, double index)
        {
            int k = (int)Math.Floor(index);
            if (k >= count - 1) return x[count - 1];
            return k < 0 ? x[0] : x[k] + (index - k) * (x[k + 1] - x[k]);
        }

        /// <summary>State levels by the rule at the top; returns 0, WarnNotBimodal or an error.</summary>
        private static int FindStateLevels(double[] x, int count, int method, int histogramSize,
            out double high, out double low, out double max, out double min)
        {
            high = low = max = min = double.NaN;
            if (method < 0 || method > 2 || histogramSize < 2) return ErrInvalidArgument;
            max = min = x[0];
            for (int i = 1; i < count; i++) { max = Math.Max(max, x[i]); min = Math.Min(min, x[i]); }
            if (!(max > min)) return ErrFlatSignal;
            high = max; low = min;
            if (method == 1) return NoError;

            var binCount = new int[histogramSize];
            var binSum = new double[histogramSize];
            double scale = histogramSize / (max - min);
            for (int i = 0; i < count; i++)
            {
                int bin = Math.Min(histogramSize - 1, (int)((x[i] - min) * scale));
                binCount[bin]++; binSum[bin] += x[i];
            }
            // Modes of the two halves; ties go to the outer bins.
            int half = histogramSize / 2, lowMode = 0, highMode = half;
            double lowerTotal = 0, upperTotal = 0, between = 0;
            for (int i = 0; i < histogramSize; i++)
            {
                if (i < half) { lowerTotal += binCount[i]; if (binCount[i] > binCount[lowMode]) lowMode = i; }
                else { upperTotal += binCount[i]; if (binCount[i] >= binCount[highMode]) highMode = i; }
            }
            for (int i = lowMode + 1; i < highMode; i++) between += binCount[i];
            bool bimodal = highMode - lowMode > 1
                && binCount[lowMode] >= 4 * lowerTotal / half
                && binCount[highMode] >= 4 * upperTotal / (histogramSize - half)
                && between / (highMode - lowMode - 1) < 0.5 * Math.Min(binCount[lowMode], binCount[highMode]);

            if (method == 0 || bimodal)
            {
                high = binSum[highMode] / binCount[highMode];
                low = binSum[lowMode] / binCount[lowMode];
            }
            return bimodal ? NoError : WarnNotBimodal;
        }

        /// <summary>One complete edge; positions are sample indices, fractional where interpolated.</summary>
        private sealed class Edge
        {
            public bool Rising;
            public int Entry;   // first sample of the state the edge leaves
            public int A;       // last sample at or beyond the departure threshold
            public int B;       // first sample at or beyond the arrival threshold
            public double Start, Mid, End;  // crossings of the first reference, the mid and the second reference
        }

        private sealed class Analysis
        {
            public double High, Low, Max, Min, LowRef, MidRef, HighRef;
            public int Warning;
            public List<Edge> Edges;
        }

        /// <summary>State levels, reference levels and the list of complete edges of one waveform.</summary>
        private static int Analyze(double[] x, int count, double sampleInterval, int method, int histogramSize,
            double lowIn, double midIn, double highIn, int unit, double minimumPercentage, out Analysis a)
        {
            a = new Analysis();
            int err = Check(x, count, 3);
            if (err != NoError) return err;
            if (!(sampleInterval > 0) || (unit != 0 && unit != 1)) return ErrInvalidArgument;
            err = FindStateLevels(x, count, method, histogramSize, out a.High, out a.Low, out a.Max, out a.Min);
            if (err < 0) return err;
            a.Warning = err;

            double amplitude = a.High - a.Low;
            double scale = unit == 1 ? amplitude / 100 : 1, offset = unit == 1 ? a.Low : 0;
            a.LowRef = offset + lowIn * scale;
            a.MidRef = offset + midIn * scale;
            a.HighRef = offset + highIn * scale;
            if (!(a.LowRef <= a.MidRef && a.MidRef <= a.HighRef)) return ErrBadReferenceLevels;

            double band = Math.Max(0, minimumPercentage) / 200 * amplitude;
            a.Edges = FindEdges(x, count, Math.Min(a.LowRef, a.MidRef - band), Math.Max(a.HighRef, a.MidRef + band), a);
            return NoError;
        }

        /// <summary>Walks the samples as a two-state machine (low / high) and records each complete edge.</summary>
        private static List<Edge> FindEdges(double[] x, int count, double lowThreshold, double highThreshold, Analysis a)
        {
            var edges = new List<Edge>();
            int state = 0, entry = 0, last = 0;  // state: -1 low, +1 high, 0 not known yet
            for (int i = 0; i < count; i++)
            {
                int s = x[i] <= lowThreshold ? -1 : x[i] >= highThreshold ? 1 : 0;
                if (s == 0) continue;
                if (s == state) { last = i; continue; }
                if (state != 0)
                {
                    double leave = s > 0 ? a.LowRef : a.HighRef, arrive = s > 0 ? a.HighRef : a.LowRef;
                    int m = Segment(x, last, i, a.MidRef, s, true);
                    int start = m < 0 ? -1 : Segment(x, last, m + 1, leave, s, true);
                    int end = m < 0 ? -1 : Segment(x, m, i, arrive, s, false);
                    if (start >= 0 && end >= 0)
                    {
                        edges.Add(new Edge
                        {
                            Rising = s > 0, Entry = entry, A = last, B = i,
                            Start = Crossing(x, start, leave), Mid = Crossing(x, m, a.MidRef),
                            End = Crossing(x, end, arrive),
                        });
                    }
                }
                state = s;
                entry = last = i;
            }
            return edges;
        }

        /// <summary>
        /// First (or last) segment k (samples k, k + 1) in [from, to) where the signal passes level in
        /// direction dir (+1 upward, -1 downward); -1 if there is none.
        /// </summary>
        private static int Segment(double[] x, int from, int to, double level, int dir, bool last)
        {
            for (int j = 0; j < to - from; j++)
            {
                int k = last ? to - 1 - j : from + j;
                double y0 = dir * x[k], y1 = dir * x[k + 1], l = dir * level;
                if (y0 <= l && l <= y1 && y1 > y0) return k;
            }
            return -1;
        }

        private static double Crossing(double[] x, int k, double level)
        {
            return k + Math.Clamp((level - x[k]) / (x[k + 1] - x[k]), 0, 1);
        }

        private struct Shoot
        {
            public double PreOver, PreUnder, Over, Under, PreMin, PreMax, PostMin, PostMax;
            public int PreIndex, PostIndex;  // samples farthest from the state level before / after the edge
        }

        /// <summary>Shoot values of one edge (regions and formulas at the top of the file).</summary>
        private static Shoot Shoots(double[] x, int count, Analysis a, int index)
        {
            Edge e = a.Edges[index];
            int postEnd = index + 1 < a.Edges.Count ? a.Edges[index + 1].A : count - 1;
            double initial = e.Rising ? a.Low : a.High, final = e.Rising ? a.High : a.Low;
            double percent = 100 / (a.High - a.Low);
            var s = new Shoot();
            Region(x, e.Entry, e.A, initial, e.Rising, out s.PreMin, out s.PreMax, out s.PreIndex);
            Region(x, e.B, postEnd, final, !e.Rising, out s.PostMin, out s.PostMax, out s.PostIndex);
            s.PreOver = Math.Max(0, (s.PreMax - initial) * percent);
            s.PreUnder = Math.Max(0, (initial - s.PreMin) * percent);
            s.Over = Math.Max(0, (s.PostMax - final) * percent);
            s.Under = Math.Max(0, (final - s.PostMin) * percent);
            return s;
        }

        /// <summary>
        /// Extremes of the samples from..to, trimmed to the first and last sample at or beyond level (below
        /// it when atOrBelow); the whole range if no sample gets there. farthest is the sample farthest from level.
        /// </summary>
        private static void Region(double[] x, int from, int to, double level, bool atOrBelow,
            out double min, out double max, out int farthest)
        {
            int first = from, last = to;
            while (first < to && !(atOrBelow ? x[first] <= level : x[first] >= level)) first++;
            while (last > first && !(atOrBelow ? x[last] <= level : x[last] >= level)) last--;
            if (!(atOrBelow ? x[first] <= level : x[first] >= level)) { first = from; last = to; }
            min = max = x[first];
            farthest = first;
            for (int i = first; i <= last; i++)
            {
                min = Math.Min(min, x[i]); max = Math.Max(max, x[i]);
                if (Math.Abs(x[i] - level) > Math.Abs(x[farthest] - level)) farthest = i;
            }
        }

        /// <summary>Kaiser window; beta from the side-lobe attenuation in dB (rectangular below 21 dB).</summary>
        private static double[] KaiserWindow(int n, double attenuation)
        {
            double beta = attenuation > 50 ? 0.1102 * (attenuation - 8.7)
                : attenuation >= 21 ? 0.5842 * Math.Pow(attenuation - 21, 0.4) + 0.07886 * (attenuation - 21) : 0;
            var w = new double[n];
            double norm = BesselI0(beta);
            for (int i = 0; i < n; i++)
            {
                double r = 2.0 * i / (n - 1) - 1;
                w[i] = BesselI0(beta * Math.Sqrt(Math.Max(0, 1 - r * r))) / norm;
            }
            return w;
        }

        private static double BesselI0(double x)
        {
            double sum = 1, term = 1;
            for (int k = 1; k < 500 && term > 1e-17 * sum; k++) { term *= x * x / (4.0 * k * k); sum += term; }
            return sum;
        }

        /// <summary>In-place iterative radix-2 FFT (the length is a power of two).</summary>
        private static void Fft(double[] re, double[] im)
        {
            int n = re.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1) j ^= bit;
                j ^= bit;
                if (i < j) { (re[i], re[j]) = (re[j], re[i]); (im[i], im[j]) = (im[j], im[i]); }
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                double angle = -2 * Math.PI / len, wr = Math.Cos(angle), wi = Math.Sin(angle);
                for (int i = 0; i < n; i += len)
                {
                    double cr = 1, ci = 0;
                    for (int k = 0; k < len / 2; k++)
                    {
                        int p = i + k, q = p + len / 2;
                        double tr = re[q] * cr - im[q] * ci, ti = re[q] * ci + im[q] * cr;
                        re[q] = re[p] - tr; im[q] = im[p] - ti;
                        re[p] += tr; im[p] += ti;
                        (cr, ci) = (cr * wr - ci * wi, cr * wi + ci * wr);
                    }
                }
            }
        }

        /// <summary>
        /// Window-weighted least squares of x ~ c + a' cos(w t) + b' sin(w t) [+ dw t (b cos(w t) - a sin(w t))]
        /// with t centred on the record. Returns {c, a', b'} or, when fitOmega, {c, a', b', dw}; null if singular.
        /// </summary>
        private static double[] SineFit(double[] x, int n, double[] weight, double omega, double a, double b, bool fitOmega)
        {
            int m = fitOmega ? 4 : 3;
            var matrix = new double[m, m];
            var vector = new double[m];
            var g = new double[4];
            for (int i = 0; i < n; i++)
            {
                double t = i - (n - 1) / 2.0, cos = Math.Cos(omega * t), sin = Math.Sin(omega * t);
                g[0] = 1; g[1] = cos; g[2] = sin; g[3] = t * (b * cos - a * sin);
                for (int r = 0; r < m; r++)
                {
                    vector[r] += weight[i] * g[r] * x[i];
                    for (int c = 0; c < m; c++) matrix[r, c] += weight[i] * g[r] * g[c];
                }
            }
            return Solve(matrix, vector);
        }

        /// <summary>Gaussian elimination with partial pivoting; null if the system is singular.</summary>
        private static double[] Solve(double[,] m, double[] v)
        {
            int n = v.Length;
            for (int col = 0; col < n; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < n; r++) if (Math.Abs(m[r, col]) > Math.Abs(m[pivot, col])) pivot = r;
                if (!(Math.Abs(m[pivot, col]) > 1e-300)) return null;
                for (int c = 0; c < n; c++) (m[col, c], m[pivot, c]) = (m[pivot, c], m[col, c]);
                (v[col], v[pivot]) = (v[pivot], v[col]);
                for (int r = col + 1; r < n; r++)
                {
                    double f = m[r, col] / m[col, col];
                    for (int c = col; c < n; c++) m[r, c] -= f * m[col, c];
                    v[r] -= f * v[col];
                }
            }
            var result = new double[n];
            for (int r = n - 1; r >= 0; r--)
            {
                double s = v[r];
                for (int c = r + 1; c < n; c++) s -= m[r, c] * result[c];
                result[r] = s / m[r, r];
            }
            return result;
        }
    }
}
