/*
 * Presents a labelled picker that edits a double-valued enum attribute of the instrument. The
 * constructor reads ValueAttribute, which builds the view-model wrapper on first use, to get that
 * wrapper's action lists. It stores those lists and adds them to the instrument view model.
 * UnregisterAttributeNotificationLists later removes the same stored lists.
 */
using System.Collections.Generic;
using NationalInstruments.InstrumentFramework.Controls;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    internal sealed class ItemPickerViewModel : BaseViewModel
    {
        private readonly IEnumAttribute<double> _doubleEnumAttribute;
        private readonly InstrumentViewModel _instrumentViewModel;
        private IEnumViewModelAttribute? _valueAttribute;
        /// <summary>
        /// Holds the exact list objects that were added, so that removal later hands back the same
        /// instances.
        /// </summary>
        private readonly IList<IViewModelAttributeActionList> _attributeActionLists = new List<IViewModelAttributeActionList>();

        public ItemPickerViewModel(
            IEnumAttribute<double> doubleEnumAttribute,
            InstrumentViewModel instrumentViewModel,
            string labelText,
            ItemPickerVisual itemPickerVisual)
            : base()
        {
            _doubleEnumAttribute = doubleEnumAttribute;
            _instrumentViewModel = instrumentViewModel;
            LabelText = labelText;
            ItemPickerVisual = itemPickerVisual;
            RegisterAttributeNotificationLists();
        }

        public string LabelText { get; }

        public ItemPickerVisual ItemPickerVisual { get; }

        public IEnumViewModelAttribute ValueAttribute
        {
            get
            {
                // Built once against the instrument view model's instrument and then reused, so
                // the bound value and the registered action lists come from one wrapper.
                _valueAttribute ??= _doubleEnumAttribute.CreateEnumViewModelAttribute(_instrumentViewModel.Instrument);
                return _valueAttribute;
            }
        }

        public void UnregisterAttributeNotificationLists()
        {
            foreach (IViewModelAttributeActionList attributeActionList in _attributeActionLists)
            {
                _instrumentViewModel.RemoveAttributeActionList(attributeActionList);
            }
        }

        private void RegisterAttributeNotificationLists()
        {
            foreach (IViewModelAttributeActionList attributeActionList in ValueAttribute.CreateViewModelAttributeActionLists())
            {
                _attributeActionLists.Add(attributeActionList);
            }

            foreach (IViewModelAttributeActionList attributeActionList in _attributeActionLists)
            {
                _instrumentViewModel.AddAttributeActionList(attributeActionList);
            }
        }
    }
}
