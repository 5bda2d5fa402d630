namespace NationalInstruments.InstrumentFramework.Scope.Triggers.Internal
{
    /// <summary> Extension methods for <see cref="TriggerType"/>. </summary>
    public static class TriggerTypeExtensions
    {
        /// <summary>
        /// Returns true for the types that trigger on the analog source (and so have a level on it).
        /// </summary>
        public static bool IsAnalog(this TriggerType triggerType)
        {
            switch (triggerType)
            {
                case TriggerType.AnalogEdge:
                case TriggerType.Glitch:
                case TriggerType.Hysteresis:
                case TriggerType.Runt:
                case TriggerType.Width:
                case TriggerType.Window:
                    return true;
                default:
                    return false;
            }
        }
    }
}
