namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary> Specifies how an item picker is drawn in the settings panel. </summary>
    internal enum ItemPickerVisual
    {
        /// <summary>A boxed picker, used for time per division.</summary>
        Box,

        /// <summary>A picker on a single line, used for volts per division of a channel.</summary>
        Line,
    }
}
