namespace NationalInstruments.InstrumentFramework.Scope.Triggers.Internal
{
    /// <summary> Specifies the kind of event that triggers the acquisition. </summary>
    public enum TriggerType
    {
        /// <summary>
        /// Unsupported stands for a type the driver reports that the plug-in cannot configure.
        /// </summary>
        Immediate = 0,
        AnalogEdge = 1,
        Digital = 2,
        Software = 3,
        Glitch = 4,
        Hysteresis = 5,
        Runt = 6,
        Width = 7,
        Window = 8,
        Video = 9,
        Unsupported = 10
    }
}
