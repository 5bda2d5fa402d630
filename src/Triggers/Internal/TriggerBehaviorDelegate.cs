/*
 * Bundles one trigger's behavior as five delegates supplied together at construction and exposed
 * as read-only properties. Callers can then configure, query, export and build view-model
 * attributes for a trigger through one object instead of a subclass. The constructor stores each
 * delegate as given, with no null check.
 */
using System.Collections.Generic;

namespace NationalInstruments.InstrumentFramework.Scope.Triggers.Internal
{
    internal sealed class TriggerBehaviorDelegate
    {
        internal delegate void AddSettingsPanelViewModelAttributesDelegate(ISettingsPanelViewModelAttributeBuilder builder, TriggerSettings parent, IInstrument instrument);
        internal delegate IEnumerable<IAttributeDisplayInformation> CollectAttributesForTestStandExportDelegate();
        internal delegate void ConfigureTriggerDelegate(IDriverOperations driverOperations);
        internal delegate IEnumerable<IViewModelAttribute> CreateTierTwoViewModelAttributesDelegate(IAttributeUpdateStrategy attributeUpdateStrategy, IGroupViewModelAttribute parent);
        internal delegate void QueryTriggerDelegate(IDriverOperations driverOperations, BatchedAttributeSetter attributeSetter);

        #region constructors
        /// <summary>
        /// Argument order is configure, query, tier-two attributes, settings panel, then export.
        /// Each parameter has its own delegate type, so a delegate or lambda passed in the wrong
        /// position fails to compile.
        /// </summary>
        internal TriggerBehaviorDelegate(ConfigureTriggerDelegate configureTriggerDelegate, QueryTriggerDelegate queryTriggerDelegate, CreateTierTwoViewModelAttributesDelegate createTierTwoViewModelAttributesDelegate,
                                         AddSettingsPanelViewModelAttributesDelegate addSettingsPanelViewModelAttributesDelegate, CollectAttributesForTestStandExportDelegate collectAttributesForTestStandExportDelegate)
        {
            Configure = configureTriggerDelegate;
            Query = queryTriggerDelegate;
            CreateTierTwoViewModelAttributes = createTierTwoViewModelAttributesDelegate;
            AddSettingsPanelViewModelAttributes = addSettingsPanelViewModelAttributesDelegate;
            CollectAttributesForTestStandExport = collectAttributesForTestStandExportDelegate;
        }
        #endregion

        #region internal properties
        /// <summary>
        /// Getter-only auto-properties fix each delegate once the constructor returns; invoking one
        /// that was passed as null throws NullReferenceException.
        /// </summary>
        internal ConfigureTriggerDelegate Configure { get; }
        internal QueryTriggerDelegate Query { get; }
        internal CreateTierTwoViewModelAttributesDelegate CreateTierTwoViewModelAttributes { get; }
        internal AddSettingsPanelViewModelAttributesDelegate AddSettingsPanelViewModelAttributes { get; }
        internal CollectAttributesForTestStandExportDelegate CollectAttributesForTestStandExport { get; }
        #endregion
    }  // End Class
}       // End Namespace
