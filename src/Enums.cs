namespace NationalInstruments.InstrumentFramework.Scope
{
    /// <summary> Represents the configuration of the input impedance of the channel during acquisition. </summary>
    public enum InputImpedance
    {
        /// <summary>
        /// Explicit values keep each member's number fixed, so reordering members does not change
        /// stored or exchanged settings.
        /// </summary>
        Plus50Ohms = 0,
        Plus2250Ohms = 1,
        Plus100kOhms = 2,
        Plus1MOhm = 3
    }

    /// <summary> Represents the configuration of the input coupling of the channel during acquisition. </summary>
    public enum ChannelCoupling
    {
        /// <summary>
        /// Numbered explicitly so the values stay stable when members are added or reordered.
        /// </summary>
        AC = 0,
        DC = 1,
        Ground = 2
    }

    /// <summary> Represents the sampling mode used during an acquisition. </summary>
    public enum SamplingMode
    {
        /// <summary>
        /// The two sampling modes keep fixed numbers; new modes should take new values rather than
        /// reuse these.
        /// </summary>
        Realtime = 0,
        RandomInterleavedSampling = 1
    }

    /// <summary> Represents the events used to synchronize between PXIe chassis. </summary>
    public enum Event
    {
        /// <summary>
        /// Event values are fixed because drivers expose and route these events by value for
        /// chassis synchronization.
        /// </summary>
        StartTrigger = 0,
        ReadyForStart = 1,
        ReferenceTrigger = 2,
        ReadyForReference = 3,
        EndOfAcquisition = 4
    }

    /// <summary> Represents how the device is gated during an acquisition. </summary>
    public enum Gating
    {
        /// <summary>
        /// Custom gating pairs with the two custom gating position help identifiers.
        /// </summary>
        Screen = 0,
        Record = 1,
        Custom = 2
    }
}
