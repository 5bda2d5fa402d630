// Stand-in for the host framework's NationalInstruments.Utilities namespace: tier-one indicator view of a settings group.
using System.Windows.Controls;
using NationalInstruments.Controls.Graphs;

namespace NationalInstruments.Utilities
{
    /// <summary>Shows a settings group's summary (tier one) in its detailed (tier two) window; bound to its view model.</summary>
    public class TierOneIndicatorForTierTwoView : UserControl
    {
        public TierOneIndicatorForTierTwoView(TierOneIndicatorForTierTwoViewModel viewModel)
        {
            ViewModel = viewModel;
            DataContext = viewModel;
        }

        public TierOneIndicatorForTierTwoViewModel ViewModel { get; }

        /// <summary>Stops following the indicated attributes (the view is being dropped).</summary>
        public void UnregisterAttributeNotificationLists()
        {
            ViewModel?.UnregisterAttributeNotificationLists();
        }
    }
}
