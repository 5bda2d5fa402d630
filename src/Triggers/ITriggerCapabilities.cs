using System;
using System.Collections.Generic;
using NationalInstruments.InstrumentFramework.Scope.Triggers.Internal;

namespace NationalInstruments.InstrumentFramework.Scope.Triggers
{
    /// <summary>
    /// <para>An ITriggerCapabilities interface. </para>
    /// <para>Methods and properties in this interface define valid ranges of trigger settings for a particular module.</para>
    /// </summary>
    public interface ITriggerCapabilities
    {
        /// <summary>
        /// Gets a list of valid trigger types for the device.
        /// </summary>
        IList<TriggerType> TriggerTypes { get; }

        /// <summary>
        /// Gets a list of valid trigger couplings for the device.
        /// </summary>
        IList<TriggerCoupling> TriggerCouplingsForInputChannel { get; }

        /// <summary>
        /// Gets a list of valid digital trigger sources for the device.
        /// </summary>
        IList<String> DigitalTriggerSources { get; }

        /// <summary>
        /// Gets a list of valid digital trigger sources for the device that support RIS.
        /// </summary>
        IList<String> DigitalTriggerSourcesSupportingRIS { get; }

        /// <summary>
        /// Gets a value indicating whether the device has an external trigger.
        /// </summary>
        bool HasExternalTrigger { get; }

        /// <summary>
        /// Gets capabilities of the external trigger if the device has one.
        /// </summary>
        ExternalTriggerCapabilities ExternalTriggerCapabilities { get; }

        /// <summary>
        /// Gets a value indicating whether the trigger delay adds post-trigger samples.
        /// </summary>
        bool TriggerDelayAddsPostTriggerSamples { get; }

        /// <summary>
        /// Gets a value indicating whether a RTSI cable is used to update the attributes on all chassis.
        /// </summary>
        bool UsesRTSI { get; }
    }
}
