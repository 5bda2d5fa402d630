using System.Collections.Generic;

using NationalInstruments.InstrumentFramework.Debug;
using NationalInstruments.InstrumentFramework.DesignMetadata;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Defines ManualTimingSettings Class
    /// </summary>
    internal interface IManualTimingSettings : IConfigurationExchange
    {
        /// <summary>
        /// Gets the manual override mode
        /// </summary>
        IBooleanAttribute ManualOverride { get; }

        /// <summary>
        /// Gets the manual length mode
        /// </summary>
        IBooleanAttribute UseManualRecordLength { get; }

        /// <summary>
        /// Gets the manual sample rate mode
        /// </summary>
        IBooleanAttribute UseManualSampleRate { get; }

        /// <summary>
        /// Gets the manual resolution bandwidth mode
        /// </summary>
        IBooleanAttribute UseManualRBW { get; }

        /// <summary>
        /// Gets a value indicating whether any of the Manual Timing Attributes have been set by the user.
        /// </summary>
        bool TimingConfigurationIsManual { get; }

        /// <summary>
        /// Sets the manual override attribute to false.
        /// </summary>
        void ResetAllManualModes();

        /// <summary>
        /// Configures the hardware driver based on the modified attributes.
        /// </summary>
        void Configure(IEnumerable<IAttribute> changedAttributes);

        /// <summary>
        /// Force manual override attributes to be not read-only in interactive and read only in authored.
        /// </summary>
        void ConfigureManualOverrideForDebugStateChange(InstrumentDebugState debugState);

        /// <summary>
        /// Collects the attributes that would need to be synchronized to another scope instance.
        /// </summary>
        /// <returns>The attributes that need synchronization.</returns>
        IEnumerable<IAttribute> CollectSynchronizedTimingAttributes();

        /// <summary>
        /// Collect the attributes that will change the user interface layout of the device driver
        /// </summary>
        /// <returns>Attributes causing layout changes</returns>
        IEnumerable<IAttribute> GetAttributesCausingLayoutChange();

        /// <summary>
        /// Ensures channel manual sample rates are valid.
        /// </summary>
        /// <param name="channelsAdded">Added expected channel(s) during a repeated configuration/logical channel add.</param>
        void OnChannelsAdded(IEnumerable<IChannel> channelsAdded);

        /// <summary>
        /// Handles Removed expected channels in a repeated configuration/logical channel remove.
        /// </summary>
        /// <param name="channelsRemoved">Removed expected channel(s) during a repeated configuration/logical channel remove.</param>
        void OnChannelsRemoved(IEnumerable<IChannel> channelsRemoved);
    }
}
