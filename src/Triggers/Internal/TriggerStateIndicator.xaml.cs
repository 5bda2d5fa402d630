using System.Windows.Controls;

namespace NationalInstruments.InstrumentFramework.Scope.Triggers.Internal
{
    /// <summary>
    /// Shows the trigger state in the header of the horizontal settings section.
    /// </summary>
    internal partial class TriggerStateIndicator : UserControl
    {
        public TriggerStateIndicator(TriggerStateIndicatorViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
