/*
 * Code-behind for a user control that loads its markup and binds it to the given header view
 * model.
 */
using System.Windows.Controls;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    public partial class CustomHeaderView : UserControl
    {
        public CustomHeaderView(BaseInstrumentHeaderViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
