using NationalInstruments.InstrumentFramework.Core;
using NationalInstruments.InstrumentFramework.Core.Widgets;
using NationalInstruments.InstrumentFramework.Devices_Internal;
using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.InstrumentFramework.Scope.Internal;
using NationalInstruments.Core;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NationalInstruments.InstrumentFramework.Scope.Triggers.Internal
{
    #region TriggerHeaderView

    /// <summary>
    /// View for the top-level trigger settings.
    /// </summary>
    internal partial class TriggerHeaderView : UserControl
    {
        #region Public Constructors

        #region TriggerHeaderView

        /// <summary>
        /// Constructs a new instance of class <see cref="TriggerHeaderView"/>, given a view model
        /// with the trigger settings.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public TriggerHeaderView(TriggerHeaderViewModel viewModel)
        {
            InitializeComponent();

            // Set after InitializeComponent so the bindings declared in the markup resolve against
            // this view model.
            DataContext = viewModel;
        }

        #endregion

        #endregion
    }

    #endregion

    #region TriggerHeaderViewModel

    /// <summary>
    /// View model for the top-level trigger settings.
    /// </summary>
    internal sealed class TriggerHeaderViewModel
    {
        #region Public Constructors

        #region TriggerHeaderViewModel

        /// <summary>
        /// Constructs a new instance of class <see cref="TriggerHeaderViewModel"/>, given a parent
        /// instrument view model, settings, and a force trigger command.
        /// </summary>
        /// <param name="instrumentViewModel">The parent instrument view model.</param>
        /// <param name="triggerSettings">The trigger settings.</param>
        /// <param name="forceTriggerCommand">The force trigger command.</param>
        public TriggerHeaderViewModel(
            IInstrumentViewModel instrumentViewModel,
            TriggerSettings triggerSettings,
            ICommand forceTriggerCommand)
        {
            // The cast requires the concrete InstrumentViewModel: any other IInstrumentViewModel
            // implementation makes the constructor throw InvalidCastException here, before any
            // setting is read.
            _instrumentViewModel = (InstrumentViewModel)instrumentViewModel;

            ForceTriggerCommand = forceTriggerCommand;

            // Only the identifier string is kept, for the view to bind to; the help source object
            // itself is not held.
            ForceTriggerHelpIdentifier = triggerSettings.ForceTrigger.HelpSource.Identifier;

            // The attribute is built against the parent's instrument, so its values follow that
            // instrument's trigger type.
            TriggerType = triggerSettings.TriggerType.CreateEnumViewModelAttribute(instrumentViewModel.Instrument);

            // Runs last because it reads TriggerType, which must already be assigned; if this call
            // moves above the assignment, TriggerType is still null and the loop throws.
            RegisterAttributeActionLists();
        }

        #endregion

        #endregion

        #region Private Methods

        #region RegisterAttributeActionLists

        private void RegisterAttributeActionLists()
        {
            // Each action list created by the trigger type attribute is handed to the parent
            // instrument view model; if none are created, nothing is registered.
            foreach (var actionList in TriggerType.CreateViewModelAttributeActionLists())
            {
                _instrumentViewModel.AddAttributeActionList(actionList);
            }
        }

        #endregion

        #endregion

        #region Public Properties

        #region ForceTriggerCommand

        /// <summary>
        /// Gets the force trigger command.
        /// </summary>
        public ICommand ForceTriggerCommand
        {
            get;
        }

        #endregion

        #region ForceTriggerHelpIdentifier

        /// <summary>
        /// Gets the help identifier of the force trigger.
        /// </summary>
        public string ForceTriggerHelpIdentifier
        {
            get;
        }

        #endregion

        #region TriggerType

        /// <summary>
        /// Gets the trigger type view model attribute.
        /// </summary>
        public IEnumViewModelAttribute TriggerType
        {
            get;
        }

        #endregion

        #endregion

        #region Private Fields

        /// <summary>
        /// Kept as the concrete type because the action lists are added through it.
        /// </summary>
        private readonly InstrumentViewModel _instrumentViewModel;

        #endregion
    }

    #endregion
}
