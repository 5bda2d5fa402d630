// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Controls.Menu namespace (event part): the
// routed event arguments of a context menu request.
using System.Windows;

namespace NationalInstruments.InstrumentFramework.Controls.Menu
{
    /// <summary>Raised when the user asks for a context menu; OriginalSource is the element under the mouse.</summary>
    public class CreateContextMenuRoutedEventArgs : RoutedEventArgs
    {
        public CreateContextMenuRoutedEventArgs(RoutedEvent routedEvent, object originalSource)
            : base(routedEvent, originalSource)
        {
        }
    }
}
