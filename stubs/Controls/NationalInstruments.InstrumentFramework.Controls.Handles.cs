// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Controls.Handles namespace (controls
// assembly part): the handle the user drags beside a graph; its data context is the handle's view model.
using System.Windows.Controls;

namespace NationalInstruments.InstrumentFramework.Controls.Handles
{
    public class Handle : Control
    {
    }
}
