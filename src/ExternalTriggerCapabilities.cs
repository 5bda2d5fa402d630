using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework.Scope
{
    /// <summary>
    /// This object contains those assets necessary to
    /// configure the trigger coupling of a trigger.
    /// </summary>
    public sealed class ExternalTriggerCapabilities
    {
        /// <summary>
        /// Construct an ExternalTriggerCapabilities object.
        /// </summary>
        /// <param name="triggerCouplings">
        /// A list of the valid coupling values that can be used with an instrument.
        /// </param>
        /// <param name="rangeForInputImpedance">
        /// A dictionary of vertical ranges associated with each valid input impedance value
        /// for an instrument's external trigger.
        /// </param>
        public ExternalTriggerCapabilities(
            IList<TriggerCoupling> triggerCouplings,
            IReadOnlyDictionary<InputImpedance, IVerticalRange> rangeForInputImpedance)
        {
            // The list and dictionary are stored as given, not copied, so later changes by the
            // caller show through these properties. Neither argument is checked for null.
            TriggerCouplings = triggerCouplings;
            // Only impedances present as keys have a range; looking up any other impedance through
            // the indexer throws.
            RangeForInputImpedance = rangeForInputImpedance;
        }

        /// <summary>
        /// Gets the list of valid coupling values that can be used with an instrument.
        /// </summary>
        public IList<TriggerCoupling> TriggerCouplings { get; }

        /// <summary>
        /// Gets a dictionary of vertical ranges associated with each valid input impedance value
        /// for an instrument's external trigger.
        /// </summary>
        public IReadOnlyDictionary<InputImpedance, IVerticalRange> RangeForInputImpedance { get; }
    }
}
