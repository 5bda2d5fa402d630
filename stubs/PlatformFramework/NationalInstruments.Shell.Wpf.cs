// Stand-in for the host framework's NationalInstruments.Shell namespace (element part): visual factories of the
// settings panel and the tool bar button.
using System;
using System.Windows.Controls;

namespace NationalInstruments.Shell
{
    /// <summary>Creates a visual on demand for the settings panel. The delegate runs only when the panel asks for
    /// the visual, so building the panel's attributes touches no WPF element.</summary>
    public class VisualFactory
    {
        private readonly Func<object> _createVisual;

        public VisualFactory(Func<object> createVisual)
        {
            Verifier.VerifyArgumentIsNotNull(createVisual, nameof(createVisual));
            _createVisual = createVisual;
        }

        public object CreateVisual()
        {
            return _createVisual();
        }
    }

    /// <summary>A visual factory for a visual the plug-in builds itself.</summary>
    public class CustomVisualFactory : VisualFactory
    {
        public CustomVisualFactory(Func<object> createVisual)
            : base(createVisual)
        {
        }
    }

    public class ShellToolBarButton : Button
    {
    }
}
