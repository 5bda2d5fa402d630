/*
 * Builds the trigger header's view-model state from a Triggers model, exposing a supplied
 * force-trigger command and help identifier and wrapping the trigger type as an enum attribute
 * whose action lists register with the owning instrument view model.
 */
using System.Windows.Input;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.Scope.SourceModel;
using IAttribute = NationalInstruments.Scope.SourceModel.IAttribute;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
	internal class TriggerHeaderViewModel
	{
		private readonly InstrumentViewModel instrumentViewModel;

		public TriggerHeaderViewModel(IInstrumentViewModel instrumentViewModel, Triggers triggers, ICommand forceTriggerCommand)
		{
			// The cast throws InvalidCastException unless the argument is the concrete
			// InstrumentViewModel.
			this.instrumentViewModel = (InstrumentViewModel)instrumentViewModel;

			ForceTriggerCommand = forceTriggerCommand;
		    ForceTriggerHelpIdentifier = triggers.ForceTrigger.HelpSource.Identifier;
			TriggerType = triggers.TriggerType.CreateEnumViewModelAttribute(instrumentViewModel.Instrument);

			// Must run after TriggerType is assigned, since it reads it.
			RegisterAttributeActionLists();
		}

		public ICommand ForceTriggerCommand { get; }

	    public string ForceTriggerHelpIdentifier { get; }

		public IEnumViewModelAttribute TriggerType { get; }

		private void RegisterAttributeActionLists()
		{
			foreach (var actionList in TriggerType.CreateViewModelAttributeActionLists())
				instrumentViewModel.AddAttributeActionList(actionList);
		}
	}
}
