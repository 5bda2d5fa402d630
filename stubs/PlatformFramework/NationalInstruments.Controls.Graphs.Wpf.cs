// Stand-in for the host framework's NationalInstruments.Controls.Graphs namespace (element part): the header view of
// the pin selection section.
using System.Windows.Controls;

namespace NationalInstruments.Controls.Graphs
{
    /// <summary>The pin selection section header; shows its data context (the pin selection header view model).</summary>
    public class PinSelectionHeaderView : UserControl
    {
    }
}
