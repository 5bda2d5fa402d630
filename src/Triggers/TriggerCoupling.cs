namespace NationalInstruments.InstrumentFramework.Scope.Triggers
{
    /// <summary>
    /// <para>Specifies the input coupling of the trigger.</para>
    /// </summary>
    /// <remarks>
    /// <para>For additional information, refer to Trigger Types and Configurations.</para>
    /// </remarks>
    public enum TriggerCoupling
    {
        /// <summary>
        /// Ignores the DC component of the waveform, allowing only AC signals to pass.
        /// </summary>
        AC = 0,

        /// <summary>
        /// Allows both AC and DC signals to pass into the trigger circuit.
        /// </summary>
        DC = 1,

        /// <summary>
        /// Grounds the trigger circuit and forces a 0 V signal to be used as the trigger source.
        /// </summary>
        Ground = 2,

        /// <summary>
        /// Passes low frequency components of a waveform, while attenuating the higher frequency components.
        /// </summary>
        HFReject = 3,

        /// <summary>
        /// Ignores low frequency components of a waveform, and allow high frequency components of a waveform to pass.
        /// </summary>
        LFReject = 4,

        /// <summary>
        /// Ignores the DC component of a waveform while passing high frequency components lower than 30 kHz.
        /// </summary>
        ACPlusHFReject = 5
    }
}
