using System.Windows;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Controls;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Interaction logic for NewMathChannelDialog.xaml
    /// </summary>
    internal partial class NewMathChannelDialog : BaseWindow
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="NewMathChannelDialog"/> class.
        /// </summary>
        /// <param name="dialogViewModel">The newMathChannelDialogViewModel object</param>
        internal NewMathChannelDialog(NewMathChannelDialogViewModel dialogViewModel)
        {
            // The DataContext is set after InitializeComponent so the XAML resources exist before
            // bindings resolve.
            InitializeComponent();

            // Assign the DataContext after the Resource has been loaded
            DataContext = dialogViewModel;

            // Owning the dialog by the main window keeps it over that window.
            this.Owner = Application.Current.MainWindow;
            // The view model closes the window through this event; it is detached in OnClosed so
            // the view model does not keep the closed window alive.
            dialogViewModel.RequestClose += RequestWindowClose;

            this.AddEscapableWindowBehavior();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Called after the window has been closed; allows derived classes to take further action.
        /// </summary>
        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            ((NewMathChannelDialogViewModel)DataContext).RequestClose -= RequestWindowClose;
        }
        #endregion

        #region PrivateMethods
        /// <summary>
        /// Create and Cancel both come here, so either path closes the window.
        /// </summary>
        private void RequestWindowClose(object sender, System.EventArgs eventArgs)
        {
            this.Close();
        }
       
        #endregion
    }
}
