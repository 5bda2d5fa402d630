using NationalInstruments.InstrumentFramework.Scope.Internal;

namespace NationalInstruments.InstrumentFramework.Scope.Triggers.Internal
{
    /// <summary>
    /// View model of the trigger state shown beside the horizontal settings: the text of the current
    /// trigger state, refreshed whenever the state attribute changes.
    /// </summary>
    internal sealed class TriggerStateIndicatorViewModel : BaseViewModel
    {
        private readonly IEnumAttribute<TriggerState> _triggerState;

        public TriggerStateIndicatorViewModel(IEnumAttribute<TriggerState> triggerState, InstrumentViewModel instrumentViewModel)
        {
            Verifier.VerifyArgumentIsNotNull(triggerState, nameof(triggerState));
            Verifier.VerifyArgumentIsNotNull(instrumentViewModel, nameof(instrumentViewModel));
            _triggerState = triggerState;

            // Registered with the instrument view model for the life of the indicator, like the
            // trigger header's action lists.
            IViewModelAttributeActionList attributeActionList = AttributeActionListFactory.CreateViewModelAttributeActionList(NotifyPropertyChanged);
            attributeActionList.Add(triggerState, () => TriggerState);
            instrumentViewModel.AddAttributeActionList(attributeActionList);
        }

        /// <summary>Gets the display text of the trigger state, e.g. "Waiting for trigger".</summary>
        public string TriggerState => _triggerState.CurrentValueAsString;
    }
}
