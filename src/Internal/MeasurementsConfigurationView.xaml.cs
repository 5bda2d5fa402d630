/*
 * WPF code-behind that builds the control's XAML-defined content, then binds that content to the
 * supplied view model.
 */
using System.Windows.Controls;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    partial class MeasurementsConfigurationView : UserControl
    {
        public MeasurementsConfigurationView(MeasurementsConfigurationViewModel viewModel)
        {
            InitializeComponent();
            // XAML bindings without their own source resolve against this view model.
            DataContext = viewModel;
        }
    }
}
