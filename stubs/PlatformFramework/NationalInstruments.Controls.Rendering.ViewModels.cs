// Stand-in for the host framework's NationalInstruments.Controls.Rendering namespace (display container part): the
// view-model attributes a display container binds to.
using System.Collections.Generic;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Converters;

namespace NationalInstruments.Controls.Rendering
{
    /// <summary>View-model attributes of a display container: its height and whether its content is collapsed.</summary>
    public class DisplayContainerViewModelAttributes
    {
        public DisplayContainerViewModelAttributes(IInstrumentViewModel instrumentViewModel, DisplayContainerAttributes attributes)
        {
            Verifier.VerifyArgumentIsNotNull(instrumentViewModel, nameof(instrumentViewModel));
            Verifier.VerifyArgumentIsNotNull(attributes, nameof(attributes));
            Height = attributes.Height.CreateDoubleViewModelAttribute(instrumentViewModel.Instrument, null, "Height");
            IsContentCollapsed = attributes.IsContentCollapsed.CreateBooleanViewModelAttribute(instrumentViewModel.Instrument);
            var lists = new List<IViewModelAttributeActionList>();
            lists.AddRange(Height.CreateViewModelAttributeActionLists());
            lists.AddRange(IsContentCollapsed.CreateViewModelAttributeActionLists());
            foreach (IViewModelAttributeActionList list in lists)
            {
                instrumentViewModel.AddAttributeActionList(list);
            }
        }

        public IDoubleViewModelAttribute Height { get; }

        public IBooleanViewModelAttribute IsContentCollapsed { get; }
    }
}
