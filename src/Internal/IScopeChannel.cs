using System.Collections.Generic;
using NationalInstruments.InstrumentFramework.Controls.Menu;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    using IAttribute = NationalInstruments.InstrumentFramework.IAttribute;

    /// <summary>Represents a single, unified channel on the oscilloscope. </summary>
    internal interface IScopeChannel : IChannel
    {
        /// <summary>Gets the measurement collection for this channel.</summary>
        BaseMeasurementCollection MeasurementCollection { get; }

        /// <summary>Creates the attribute list creator delegate for measurements.</summary>
        /// <param name="instrumentViewModel">The instrument view model.</param>
        /// <param name="measurementsConfigurationViewFactory">The factory that creates the Measurements Configuration view.</param>
        ViewModelAttributeListCreatorDelegate CreateAttributeListCreatorDelegateForMeasurements(InstrumentViewModel instrumentViewModel, VisualFactory measurementsConfigurationViewFactory);

        /// <summary>Creates the settings panel view model attributes for channel.</summary>
        /// <param name="builder">The builder.</param>
        /// <param name="showBlockSeparator">if set to <c>true</c> [show block separator].</param>
        /// <param name="itemPickerViewFactory">The item picker view factory.</param>
        /// <param name="tierOneIndicatorViewFactory">The tier one indicator view factory.</param>
        /// <param name="contextMenuService">The context menu service</param>
        void CreateSettingsPanelViewModelAttributesForChannel(ISettingsPanelViewModelAttributeBuilder builder, bool showBlockSeparator, VisualFactory itemPickerViewFactory, VisualFactory tierOneIndicatorViewFactory, ContextMenuService contextMenuService);

        /// <summary>Returns a list of tier one indicator attributes used by the channel.</summary>
        IEnumerable<IAttribute> GetTierOneIndicatorAttributes();

        /// <summary>Resets the channel's statistics.</summary>
        void ResetChannelStatistics();
    }
}
