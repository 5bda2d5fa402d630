namespace NationalInstruments.InstrumentFramework.Scope.Measurement
{
    /// <summary>
    /// Specifies the types of measurements and calculations the driver supports.
    /// </summary>
    /// <remarks>
    /// <para>For additional information, refer to Oscilloscope Driver Measurements.</para>
    /// </remarks>
    public enum ScopeMeasurementType
    {
        /// <summary>
        /// Computes the number of seconds it takes to complete one cycle. For more information, see Period.
        /// </summary>
        Period = 0,

        /// <summary>
        /// Computes the number of periods per second. For more information, see Frequency.
        /// </summary>
        Frequency = 1,

        /// <summary>
        /// <para>Computes the duration of a positive pulse at the <em>RefPercent</em> level. For more information, see Positive Pulse Width.</para>
        /// </summary>
        PositivePulseWidth = 2,

        /// <summary>
        /// <para>Computes the duration of a negative pulse at the <em>RefPercent</em> level. For more information, see Negative Pulse Width.</para>
        /// </summary>
        NegativePulseWidth = 3,

        /// <summary>
        /// <para>Computes the ratio of the positive pulse width to the period. For more information, see Positive Duty Cycle.</para>
        /// </summary>
        PositiveDutyCycle = 4,

        /// <summary>
        /// <para>Computes the ratio of the negative pulse width to the period. For more information, see Negative Duty Cycle.</para>
        /// </summary>
        NegativeDutyCycle = 5,

        /// <summary>
        /// <para>Computes the time required for the signal to rise from the <em><c>LowRef</c></em> level to <em>HighRef</em> level. For more information, see Rise Time.</para>
        /// </summary>
        RiseTime = 6,

        /// <summary>
        /// <para>Computes the time required for the signal to fall from the <em><c>HighRef</c></em> level to <em>LowRef</em> level. For more information, see Fall Time.</para>
        /// </summary>
        FallTime = 7,

        /// <summary>
        /// <para>Computes the ratio of the <em><c>Vertical Range</c></em> to the <em><c>Rise</c></em> time. For more information, see Rise Rate.</para>
        /// </summary>
        RiseRate = 8,

        /// <summary>
        /// <para>Computes the ratio of the <em><c>Vertical Range</c></em> to the <em><c>Fall</c></em> time. For more information, see Fall Rate.</para>
        /// </summary>
        FallRate = 9,

        /// <summary>
        /// <para>Determines the <em>highReference</em> level by finding the midpoint between the histogram peaks.</para>
        /// </summary>
        VHigh = 10,

        /// <summary>
        /// <para>Determines the <em>lowReference</em> level by finding the midpoint between the histogram peaks.</para>
        /// </summary>
        VLow = 11,

        /// <summary>
        /// <para>Computes the difference between the <em><c>Maximum</c></em> and <em><c>Minimum</c></em> values. For more information, see Amplitude.</para>
        /// </summary>
        Amplitude = 12,

        /// <summary>
        /// <para>Computes the maximum value of the waveform. For more information, see Maximum.</para>
        /// </summary>
        Maximum = 13,

        /// <summary>
        /// <para>Computes the minimum value of the waveform. For more information, see Minimum.</para>
        /// </summary>
        Minimum = 14,

        /// <summary>
        /// <para>Computes the difference in voltage between the <em><c>Maximum</c></em> and <em><c>Minimum</c></em> values. For more information, see Peak To Peak.</para>
        /// </summary>
        PeakToPeak = 15,

        /// <summary>
        /// <para>Computes the <em>Positive Undershoot</em> as a percentage of the overall amplitude.</para>
        /// </summary>
        PositiveUndershoot = 16,

        /// <summary>
        /// <para>Computes the Negative Undershoot as a percentage of the overall amplitude.</para>
        /// </summary>
        NegativeUndershoot = 17,

        /// <summary>
        /// <para>Computes the Positive Overshoot as a percentage of the overall amplitude.</para>
        /// </summary>
        PositiveOvershoot = 18,

        /// <summary>
        /// <para>Computes the Negative Overshoot as a percentage of the overall amplitude.</para>
        /// </summary>
        NegativeOvershoot = 19,

        /// <summary>
        /// <para>Computes the root mean square value of the waveform. For more information, see RMS.</para>
        /// </summary>
        Rms = 20,

        /// <summary>
        /// <para>Computes the arithmetic mean of the waveform. For more information, see Mean.</para>
        /// </summary>
        Mean = 21,

        /// <summary>
        /// <para>Computes the median value of the waveform. For more information, see Median.</para>
        /// </summary>
        Median = 22,

        /// <summary>
        /// <para>Computes the root mean square amplitude value of the waveform. For more information, see Cycle RMS.</para>
        /// </summary>
        CycleRms = 23,

        /// <summary>
        /// <para>Computes the arithmetic mean amplitude value of the waveform. For more information, see Cycle Mean.</para>
        /// </summary>
        CycleMean = 24,

        /// <summary>
        /// <para>Reports and updates attribute value of the Low Reference on the current scope channel.</para>
        /// </summary>
        LowReference = 25,

        /// <summary>
        /// <para>Reports and updates attribute value of the Mid Reference on the current scope channel.</para>
        /// </summary>
        MidReference = 26,

        /// <summary>
        /// <para>Reports and updates attribute value of the High Reference on the current scope channel.</para>
        /// </summary>
        HighReference = 27,

        /// <summary>
        /// Computes the horizontal difference between the <em><c>MidReference</c></em> level of the current channel's waveform and the <em><c>MidReference</c></em> level of another channel's waveform. For more information, see Delta Time.
        /// </summary>
        DeltaTime = 28,

        /// <summary>
        /// Computes the <em><c>Setup</c></em> time when a crosspoint clock provides the <em><c>MidReference</c></em> level on the first clock edge after (Alignment = 'First After Crosspoint') or before (Alignment = 'First Before Crosspoint') crosspoint transition of another waveform. For more information, see Setup Time.
        /// </summary>
        SetupTime = 29,

        /// <summary>
        /// Computes the <em><c>Hold</c></em> time when a crosspoint clock provides the <em><c>MidReference</c></em> level on the first clock edge after (Alignment = 'First After Crosspoint') or before (Alignment = 'First Before Crosspoint') crosspoint transition of another waveform. For more information, see Hold Time.
        /// </summary>
        HoldTime = 30,

        /// <summary>
        /// Computes the voltage at the crosspoint of the current channel's waveform and another channel's waveform.
        /// </summary>
        CrossPointVoltage = 31,

        /// <summary>
        /// <para>Computes the frequency of the highest signal component of the waveform. For more information, see FFT Highest Tone Frequency.
        /// </para>
        /// </summary>
        FFTHighestToneFrequency = 32,

        /// <summary>
        /// <para>Computes the Amplitude of the highest signal component of the waveform. For more information, see FFT Highest Tone Amplitude.</para>
        /// </summary>
        FFTHighestToneAmplitude = 33,
    }
}
