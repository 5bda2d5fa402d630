/*
 * Code-behind that binds the item picker control to the view model passed in, and passes teardown
 * on to it so that its attribute action lists are removed.
 */
using System.Windows.Controls;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Interaction logic for ItemPickerView.xaml
    /// </summary>
    public partial class ItemPickerView : UserControl
    {
        internal ItemPickerView(ItemPickerViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        public void UnregisterAttributeNotificationLists()
        {
            ((ItemPickerViewModel)DataContext).UnregisterAttributeNotificationLists();
        }
    }
}
