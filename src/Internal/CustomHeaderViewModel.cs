/*
 * Header view model that adds a probe compensation toggle, built from the instrument memento's
 * setting and tied to the instrument, and registers that toggle's action lists with the instrument
 * view model.
 */
namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    internal sealed class CustomHeaderViewModel : BaseInstrumentHeaderViewModel
    {
        /// <summary>
        /// The cast throws InvalidCastException unless the instrument view model implements
        /// IInstrumentPanelsInstrumentViewModel.
        /// </summary>
        public CustomHeaderViewModel(InstrumentViewModel instrumentViewModel) : base((IInstrumentPanelsInstrumentViewModel)instrumentViewModel)
        {
            EnableProbeCompensation = instrumentViewModel.InstrumentMemento.EnableProbeCompensation.CreateBooleanViewModelAttribute(instrumentViewModel.Instrument);

            foreach (var actionList in EnableProbeCompensation.CreateViewModelAttributeActionLists())
            {
                instrumentViewModel.AddAttributeActionList(actionList);
            }
        }

        public IBooleanViewModelAttribute EnableProbeCompensation { get; }
    }
}
