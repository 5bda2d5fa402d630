using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework.Scope.Triggers;

/// <summary>
/// Describes the external trigger capabilities.
/// </summary>
public sealed class ExternalTriggerCapabilities
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ExternalTriggerCapabilities"/> class.
    /// </summary>
    /// <param name="triggerCouplings">Possible trigger couplings for external trigger.</param>
    /// <param name="rangeForInputImpedance">Vertical range value dependent upon input impedance value.</param>
    public ExternalTriggerCapabilities(IList<TriggerCoupling> triggerCouplings, IReadOnlyDictionary<InputImpedance, IVerticalRange> rangeForInputImpedance)
    {
        // Both collections are kept as given, not copied, so later changes made by the caller show
        // through these properties.
        this.TriggerCouplings = triggerCouplings;
        // Each input impedance maps to the vertical range the external trigger uses with it. An
        // impedance that is not a key has no range.
        this.RangeForInputImpedance = rangeForInputImpedance;
    }

    /// <summary>
    /// Gets the list of trigger couplings.
    /// </summary>
    /// <value>The list of trigger couplings.</value>
    public IList<TriggerCoupling> TriggerCouplings { get; }

    /// <summary>
    /// Gets a dictionary containing vertical ranges tailored to the input impedance delineated in the key value pair.
    /// </summary>
    public IReadOnlyDictionary<InputImpedance, IVerticalRange> RangeForInputImpedance { get; }
}
