// Stand-in for the host framework's NationalInstruments.Controls.Shell namespace (element part): the shell's button
// and toggle button, and the message box buttons and results.
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace NationalInstruments.Controls.Shell
{
    public enum NIMessageBoxButton
    {
        OK,
        OKCancel,
    }

    public enum NIMessageBoxResult
    {
        None,
        OK,
        Cancel,
    }

    public class ShellButton : Button
    {
    }

    public class ShellToggleButton : ToggleButton
    {
    }
}
