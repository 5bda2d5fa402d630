using System;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Interpolates waveform data using a raised cosine window.  The shape of the raised cosine window is controlled
    /// by a parameter <em>b</em>.  For these purposes, we choose a value for <em>b</em> of 0.15 as it provides a
    /// nice balance between correcting for <code>sinc</code> interpolation artefacts and faithfully reproducing the high
    /// frequency content of the signal.  A value of <em>b</em> of 1.0 corresponds to the classic Hann window.  For
    /// completeness, a value of <em>b</em> of 0.0 would return us to <code>sinc</code> interpolation using a rectangular
    /// window.
    ///
    /// The Raised Cosine Filter is derived from a published distortion metric for sinc interpolators.
    /// The distortion metric from the paper is
    /// <example>
    /// \f[E_d(\omega) = \frac{\frac{1}{2\pi}\int_{k=-K}^{K}[h(k) - \hat{h}(k)]^2d\omega}{\frac{1}{2\pi}\int_{k=-K}^{K}h(k)^2d\omega}}\f]
    /// </example>.  In this context <math>h</math> is the ideal sinc shaped interpolator and <math>\hat{h}</math> is
    /// the sparse interpolator that was computed. The tap width of the filter (length of the non-zero coefficients)
    /// is given by <math>2K</math>, in this case it is <code>c</code>.  The authors provide an analytic expression for
    /// the distortion metric :
    /// <example>
    /// \f[E_d(\omega_u | \sigma) = (2/\pi)asin{b\cdot[asin(\omega_u/\sigma) - aSin(\omega_l/\sigma)]}\f]
    /// </example>
    ///  where <math>\omega_l</math> is the wavelength at the lower bound where the error is calculated, in our case
    /// <math>\omega_l = \pi/4</math>, and <math>\omega_u</math> is the upper bound, in our case
    /// <example> \f[\omega_u = round(\frac{4C - 1}{2})\f]</example>.
    /// Using the analytic form of the distortion metric, we can pick our filter window to minimize the distortion over
    /// all filter widths.  Optimally, this would be an iterative search over all rational numbers for the value of <em>b</em>
    /// that minimized distortion for the pre-determined filter widths, and then compute the distortion metric for all
    /// possible widths.  This search must be done offline; below are the stored values for <math>b</math> corresponding
    /// to filter widths of 2 to 14 (<code>MaxFilterCycles</code>).  These values are hard coded and represents a tradeoff between performance
    /// and functionality.
    /// One row of the interpolated result looks like -
    /// <example language="Unspecified">
    /// -z -z+1 ... -2 -1  1  2 ... z-1  z
    /// -z -z+1 ... -2 -1  1  2 ... z-1  z
    /// -z -z+1 ... -2 -1  *  0 ... z-1  z
    /// </example>,
    /// where * represents the new sample, tap width is <math>c = 2z</math> and 0 represents zero padding,
    /// and assuming we are going to interpolate by a scale factor of <math>30x</math>, we have the filter taps each
    /// contributing to, <math>*[n]</math> where <em>n</em> is the index of the sample.  Below <math>\alpha</math>
    /// represents the initial interpolation is row wise.  From our 7 pre-computed filters, the one for the <math>z = 14</math>
    /// case, the filter taps are -
    /// <example language="Unspecified">
    /// array([ sinc(14.33)*cos(0.15*14.33), sinc(14.3)* cos(0.15*14.3),...,-sinc(0.3)* cos(0.15*0.3)
    /// </example>
    /// where,
    /// <example language="Unspecified">
    /// sinc(r) = sin(r*pi)/(r*pi) * cos(0.15*pi*r)/(1.0 - 4*0.15^2*r^2)
    /// </example>.
    /// We've adopted a simplifying notation, the filter taps are
    /// <example>
    /// \f[[\alpha_{\frac{14}{30}}, \alpha_{\frac{14}{30}-1},\dots,\alpha_{\frac{1}{30}}]\f]
    /// </example>
    /// such that -
    /// <example>
    /// \f[\alpha_k = sinc(\frac{k}{30})cos(0.15{\pi}\frac{k}{30})\f]
    /// </example>
    /// <example language="Unspecified">
    /// interpolated[n] = z_{n+1} (outside initial interpolation)
    /// for i in range(1, 30):
    ///     interpolated[n - 30*(14+1) + i] + = ((np.dot(np.reverse(filter_taps), data_row[current_index:current_index + 14]) + np.dot(filter_taps, data_row[current_index - 1: current_index -15: -1])
    /// )
    /// </example>
    ///
    ///
    /// This search was done over the Python script <em>scope_raised_cosine_interpolator.ipynb</em>
    /// </summary>
    internal sealed class RaisedCosineInterpolationStrategy : BaseInterpolationStrategy
    {
        /// <summary>
        /// Max number of cycles for a filter (C)
        /// </summary>
        private const int MaxFilterCycles = 2 * 7;

        /// <summary>
        /// Min number of cycles for a filter (C)
        /// </summary>
        private const int MinFilterCycles = 2 * 1;

        /// <summary>
        /// Below this cutoff we step back to small filter widths.
        /// </summary>
        private const int EndConditionFilterCyclesCutoff = 2 * 2;

        /// <summary>
        /// Weight factor "b" in the Raised Cosine filter.
        /// </summary>
        private const double FilterBeta = 0.15;

        /// <summary>
        /// One slot per even cycle count from MinFilterCycles to MaxFilterCycles. That gives 7
        /// slots, indexed by (cycles - 2) / 2, so 2 cycles maps to 0 and 14 maps to 6.
        /// </summary>
        private readonly Filter[] _filters = new Filter[MaxFilterCycles / 2];

        internal RaisedCosineInterpolationStrategy()
        {
            // Filters are built here without taps. The taps are only allocated once Scale is set
            // in Upsample.
            for (int cycles = MinFilterCycles; cycles <= MaxFilterCycles; cycles += 2)
            {
                int index = (cycles - 2)/2;
                _filters[index] = new Filter(cycles);
            }
        }

        /// <inheritdoc />
        protected override int MaximumSamplesInEndCondition => MaxFilterCycles;
        
        // Call this function to perform interpolation.
        //
        // To do this, we follow a two-step process. First, we copy all the data into the output vector, spacing the
        // data out based on the scale factor. Next, we perform a backwards linear interpolation into the open area on the
        // right side of the data. Then, we use raised cosine based filters to fill in the rest.
        //
        // The raised cosine based filters that need to be stored are 2 to MaxFilterCycles in increments of 2
        //

        // ReSharper disable once InconsistentNaming

        /// <inheritdoc />
        protected override int Upsample(IRelativeWaveformAttribute<double> data, InterpolationInformation interpolationInformation, out double[] interpolatedData, out int samplesInEndCondition)
        {
            double[] originalData = data.CurrentValue.GetData();
            int numberOfElements = interpolationInformation.NumberOfSamplesForInterpolation;
            int scale = interpolationInformation.Scale;
            // Every original sample is kept, with scale - 1 new points between each pair of
            // neighbours. For example, 5 samples at scale 4 give (5 - 1) * 4 + 1 = 17 points.
            int actualNumberOfSamples = (numberOfElements - 1)*scale + 1;

            // Original data we allocate extra space on the right.
            interpolatedData = new double[actualNumberOfSamples];

            // The original samples are copied compactly into the front of the output. The loops
            // below spread sample n to index n * scale working right to left, so a compact sample
            // is read before anything is written over it.
            ResizeData(originalData, interpolatedData, interpolationInformation.VisibleGraphRangeStartIndex, Math.Min(numberOfElements, actualNumberOfSamples));

            // If scale is 1, we are done as no interpolation needs to be made, all other cases the data gets left adjusted.
            if (scale == 1)
            {
                // With no upsampling the output holds exactly the input count and needs no end
                // condition.
                samplesInEndCondition = 0;
                return numberOfElements;
            }

            // this is number of samples in end condition for refreshviewport. Since we are interpolating linearly, the end condition is 2 * scale - 1
            // and then we interpolate one real point using raised cosine filters which extends the endcondition border by scale - 1 (the number of taps outside off the edge of the data
            samplesInEndCondition = 3 * scale + 1;

            // This condition comes from the JSON file. Technically the timing documents library has this setting, but in our case since we do not know what those values are until we actually
            // aquire the data, we go with this hard coded value.
            samplesInEndCondition = Math.Min(samplesInEndCondition, numberOfElements * scale);
            
            // Calling setter on _scale causes allocation of memory for the fitler taps.
            for (int i = 0; i < _filters.Length; i++)
            {
                // Setting the same scale again keeps the existing taps. A different scale rebuilds
                // the taps of every filter.
                _filters[i].Scale = scale;
            }

            // Do a linear interpolation of where data is missing on the right.
            // Number of datapoints to interpolate is scale - 1
            // Last data point is missing is: interpolatedData[(numberOfElements - 1)*scale]
            // Last data point we know: interpolatedData[(numberOfElements-2)*scale]
            // Add the scale to zero out the those points, setting the missing to the last know.
            // Create a equi-spaced set of linear points between the scaled (numberOfElements-2)*scale and (+1) (numberOfElements - 1)*scale 
            int dataIndex;
            // This runs at most once and fills only the last gap, between samples numberOfElements
            // - 2 and numberOfElements - 1, by straight-line interpolation.
            for (dataIndex = numberOfElements - 1; dataIndex > numberOfElements - 2 && 0 < dataIndex; dataIndex--)
            {
                double currentDataPoint = interpolatedData[dataIndex];
                double previousDataPoint = interpolatedData[dataIndex - 1];
                for (int j = 0; j < scale; j++)
                {
                    // j = 0 places the sample itself at its spread index. j = scale - 1 lands one
                    // step right of where the previous sample will go, which still sits at its
                    // compact index until its own pass.
                    interpolatedData[dataIndex*scale - j] = currentDataPoint +
                                                    (previousDataPoint - currentDataPoint)*j/scale;
                }
            }
            
            // Now we process data starting at where the last one ended (i-- at the end of the loop), i.e. left over 
            for (; dataIndex >= 2; dataIndex--)
            {
                // Use "scale" consecutive rows of data to compute the missing value in the row of input data.
                int filterCycles = Math.Min(Math.Min(dataIndex, numberOfElements - dataIndex), MaxFilterCycles);
                // Width is the smaller of the samples to the left, the samples to the right and
                // 14, so the taps stay inside the data. An odd width rounds down to the next even
                // filter, e.g. 5 uses index 1, the 4-cycle filter.
                Filter fc = _filters[(filterCycles - 2)/2];
                
                // Data point obtained by filtering sparse data per row of interpolatedData.
                int ind = dataIndex * scale;
                // The sample moves to its spread position first, because the right-hand taps below
                // read spread samples starting at this index.
                interpolatedData[ind] = interpolatedData[dataIndex];

                // Apply filter at index h + ind to get filtered point at [ind ... ind + scale - 2]. Note [ind + scale -1] is already computed.
                for (int h = 0; h < scale - 1; h++)
                {
                    // Each pass over h produces one missing point in the gap left of this sample.
                    double dGFiltered = 0;
                    int index = ind;
                    // Filter will wrap back onto the data, there order is as follows
                    // -z, -z + 1, ..., -1, 0, 1, .... z - 2, z -1
                    // where the interpolated point is -1. 
                    // Get the filter coefficients (ie Hamming Window) straddling the missing sample
                    for (int j = 0; j < fc.Cycles; j++)
                    {
                        double center = interpolatedData[index];
                        // Right-hand neighbours have already been spread, so they sit scale apart.
                        dGFiltered += fc[h + j*scale]*center;
                        index += scale;
                    }

                    // Left-hand neighbours are still compact, so they sit one index apart.
                    index = dataIndex - 1; // Data on the left has not been spread out yet
                    for (int j = 0; j < fc.Cycles; j++)
                    {
                        double center = interpolatedData[index];
                        // The left half reads the same tap table mirrored around the missing
                        // point.
                        dGFiltered += fc[scale - h - 2 + j*scale]*center;
                        index--;
                    }
                    // Over all h this fills ind - 1 down to ind - scale + 1, the whole gap left of
                    // the sample.
                    interpolatedData[ind - 1 - h] = dGFiltered;
                }
                //
                // Move onto the next data point
                //
            }

            // Anything left from 0 to start of the data is then linearly interpolated.
            for (; dataIndex > 0; dataIndex--)
            {
                // The first gap, between samples 0 and 1, falls back to linear interpolation.
                // Sample 0 already sits at index 0 in both layouts.
                double currentDataPoint = interpolatedData[dataIndex];
                double previousDataPoint = interpolatedData[dataIndex - 1];
                for (int j = 0; j < scale; j++)
                {
                    interpolatedData[dataIndex*scale - j] = currentDataPoint +
                                                (previousDataPoint - currentDataPoint)*j/scale;
                }
            }
            return actualNumberOfSamples;
        }
        
        private sealed class Filter
        {
            private int _scale;
            private double[] _data;

            internal Filter(int cycles)
            {
                Cycles = cycles;
            }

            internal int Cycles { get; }

            internal int Scale
            {
                get => _scale;
                set
                {
                    if(value != _scale) 
                    {
                        // The taps span Cycles * scale positions minus the sample itself. For
                        // example, 2 cycles at scale 30 give 59 taps.
                        int numberOfElements = value * Cycles - 1;
                        _data = new double[numberOfElements];

                        // Number of elements per cycle. One element is required for each missing data point
                        for (int i = 0; i < numberOfElements; i++)
                        {
                            // Hamming-shaped weighting, 0.54 - 0.46 cos, across the tap position.
                            double dWH = 0.54 - 0.46 * Math.Cos(Math.PI / (numberOfElements) * (numberOfElements + i + 1));

                            // Computes the sinc(x)*cos(B*x) = sin(x*PI)/(x*PI)*cos(B*x*PI)
                            // Only compute the negative sinc as it is only used to the left of the sample.
                            double dGSincBx;
                            double normalizedDistance = (i + 1.0)/value;
                            // When |x| = 1 / (2b), about 3.33 for b = 0.15, the denominator 1 -
                            // 4(bx)^2 is zero, so the limit value is used instead.
                            if (Math.Abs(Math.Abs(normalizedDistance) - 1.0 / (2.0 * FilterBeta)) < 1e-12)
                            {
                                dGSincBx = Math.PI / 4.0 * Sinc(Math.PI / (2.0 * FilterBeta));
                            }
                            else
                            {
                                double dNumerator = FilterBeta * normalizedDistance;
                                dGSincBx = Sinc(Math.PI * normalizedDistance) * Math.Cos(Math.PI * dNumerator) /
                                           (1.0 - 4.0 * dNumerator * dNumerator);
                            }

                            _data[i] = dWH * dGSincBx;
                        }

                        // The scale is stored only after the taps are rebuilt for it.
                        _scale = value;
                    }
                }
            }

            private static double Sinc(double x)
            {
                // The argument is already multiplied by pi. It is never zero here because the
                // distances start at 1 / scale.
                return Math.Sin(x)/x;
            }

            public double this[int index] => _data[index];
        }
    }
}
