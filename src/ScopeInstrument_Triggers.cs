using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework.Scope
{
    /// <summary>
    /// Represents the trigger capabilities.
    /// </summary>
    public interface ITriggerCapabilities
    {
        /// <summary>
        /// Gets the sources supported for each TriggerType.
        /// </summary>
        IReadOnlyDictionary<TriggerType, IList<string>> SourcesForTriggerTypes { get; }

        /// <summary>
        /// Gets the couplings appropriate for an input channel. 
        /// </summary>
        IList<TriggerCoupling> TriggerCouplingsForInputChannel { get; }

        /// <summary>
        /// Gets a list of the digital trigger sources that support RIS triggering. If this is empty and ThresholdingIsSupported in DigitalTriggerCapabilities 
        /// is true, ThresholdingIsRequired in DigitalTriggerCapabilities must be true.
        /// </summary>
        IList<string> DigitalTriggerSourcesSupportingRIS { get; }

        /// <summary>
        /// Gets a value indicating if triggers from external signal is supported.
        /// </summary>
        ExternalTriggerCapabilities ExternalTriggerCapabilities { get; }

        /// <summary>
        /// Gets a value indicating whether the driver supports adding a trigger delay value above the pretrigger samples and get the resulting total record length beforehand.
        /// </summary>
        bool TriggerDelayAddsPostTriggerSamples { get; }

        /// <summary>
        /// Gets a value indicating whether RTSI may be used internally by this driver.
        /// </summary>
        bool UsesRTSI { get; }
    }

    /// <summary>
    /// Trigger Coupling settings. The driver may not support all of these couplings, you should check GetTriggerCouplingValue for an actual list of supported settings.
    /// </summary>
    public enum TriggerCoupling
    {
        /// <summary>
        /// Indicates the CouplingSetting represents AC.
        /// </summary>
        AC = 0,

        /// <summary>
        /// Indicates the CouplingSetting represents DC.
        /// </summary>
        DC = 1,

        /// <summary>
        /// Indicates the CouplingSetting represents Ground.
        /// </summary>
        Ground = 2,

        /// <summary>
        /// Indicates the CouplingSetting represents HFReject.
        /// </summary>
        HFReject = 3,

        /// <summary>
        /// Indicates the CouplingSetting represents LFReject.
        /// </summary>
        LFReject = 4,

        /// <summary>
        /// Indicates the CouplingSetting represents ACPlusHFReject.
        /// </summary>
        ACPlusHFReject = 5
    }
}
