using System.Windows.Controls;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    internal partial class AcquisitionControlView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AcquisitionControlView"/> class.
        /// </summary>
        /// <param name="viewModel">Supplies the data context for the view.</param>
        public AcquisitionControlView(AcquisitionControlViewModel viewModel)
        {
            // The XAML must be initialized before the data context is set, so bindings resolve
            // against the view model.
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
