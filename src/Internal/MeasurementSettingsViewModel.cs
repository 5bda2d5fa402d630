/*
 * Builds the second-tier settings panel for measurement settings. The delegate it returns creates
 * a builder-backed list of view-model attributes: gating and reference-level controls plus a reset
 * button inside a group, then a separator and a remove-all button after it. Which controls appear
 * depends on the current gating and reference-level unit values, which are read at the moment the
 * delegate runs. Reset applies defaults through an instrument update action. Remove-all first asks
 * for confirmation in a modal box, then clears measurements on the results area view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using NationalInstruments.InstrumentFramework.Scope.Resources;
using NationalInstruments.InstrumentFramework.Scope.Measurement;
using NationalInstruments.Shell;
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Core;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// Represents a ViewModel for Measurement Settings.
    /// This class manages the creation of Tier 2 settings for Measurement Settings.
    /// </summary>
    public sealed class MeasurementSettingsViewModel
    {
        #region Fields

        /// <summary>
        /// Key that SetDoNotShowKey pairs with this class's type, so the message box can record the
        /// do-not-show choice for the remove-all confirmation.
        /// </summary>
        private const string DoNotShowRemoveAllMeasurementsWarningKey = "DoNotShowRemoveAllMeasurementsWarningKey";
        private readonly MeasurementSettings _measurementSettings;

        /// <summary>
        /// Fetched once, when the type is first used, and shared by all instances. The cast throws
        /// if the resource is not a Style.
        /// </summary>
        private static readonly Style _tierTwoGroupLabelStyle = (Style)InstrumentPanelsResources.Instance["TierTwoGroupLabelStyle"];
        private static readonly Style _tierTwoGroupSeparatorStyle = (Style)InstrumentPanelsResources.Instance["TierTwoGroupSeparatorStyle"];

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of class <see cref="MeasurementSettingsViewModel"/>
        /// </summary>
        /// <param name="measurementSettings">The model that holds acquired settings.</param>
        internal MeasurementSettingsViewModel(MeasurementSettings measurementSettings)
        {
            _measurementSettings = measurementSettings;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a delegate that creates the list of ViewModelAttributes representing AttributeViewModel objects.
        /// </summary>
        /// <param name="instrument">instrument</param>
        /// <param name="resultsAreaViewModel">resultsAreaViewModel</param>
        internal ViewModelAttributeListCreatorDelegate CreateAttributeListCreatorDelegate(IInstrument instrument, ResultsAreaViewModel resultsAreaViewModel) =>
            () =>
            {
                // A new builder is made on each invocation, so every call of the delegate yields a
                // fresh list built from the settings' current values.
                TierTwoViewModelAttributeBuilder tierTwoBuilder = new TierTwoViewModelAttributeBuilder(instrument);

                // Items added before the group scope is disposed form the measurement settings
                // group. The separator and remove-all button are added after the using block, so
                // they fall outside it.
                using (tierTwoBuilder.AddGroup(Strings.MeasurementSettings))
                {
                    AddGatingViewModelAttributes(tierTwoBuilder);
                    AddReferenceLevelViewModelAttributes(tierTwoBuilder);
                    // The factory takes a lambda, so the button is only created when its visual is
                    // requested. The lambda captures the instrument for the reset command.
                    tierTwoBuilder.AddCustomItem(new CustomVisualFactory(() => CreateResetToDefaultsButton(instrument)));
                }

                // These two items are added in the order they are displayed: the separator comes
                // first, then the remove-all button.
                tierTwoBuilder.AddCustomItem(new CustomVisualFactory(() => CreateSeparator()));
                tierTwoBuilder.AddCustomItem(new CustomVisualFactory(() => CreateRemoveAllButton(resultsAreaViewModel)));
                return tierTwoBuilder.ViewModelAttributes;
            };

        private void AddGatingViewModelAttributes(TierTwoViewModelAttributeBuilder builder)
        {
            builder.AddItem(_measurementSettings.Gating.CreateEnumViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.Gating, EnumControlType.ComboBox));

            // The two position fields exist only while gating is Custom. Both pass
            // CoerceCustomGatingPositionValue, so the settings model adjusts an entered value
            // before it is accepted.
            if (_measurementSettings.Gating.CurrentValue == Gating.Custom)
            {
                builder.AddItem(_measurementSettings.CustomGatingPosition1.CreateCoercibleDoubleViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.CustomGatingPosition1Label, NumericTextBoxInteractionModes.ArrowKeys | NumericTextBoxInteractionModes.ButtonClicks | NumericTextBoxInteractionModes.TextInput, ViewModelAttributeOptions.None, _measurementSettings.CoerceCustomGatingPositionValue));
                builder.AddItem(_measurementSettings.CustomGatingPosition2.CreateCoercibleDoubleViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.CustomGatingPosition2Label, NumericTextBoxInteractionModes.ArrowKeys | NumericTextBoxInteractionModes.ButtonClicks | NumericTextBoxInteractionModes.TextInput, ViewModelAttributeOptions.None, _measurementSettings.CoerceCustomGatingPositionValue));
            }
        }

        private void AddReferenceLevelViewModelAttributes(TierTwoViewModelAttributeBuilder builder)
        {
            // The label is built lazily by the factory. The top margin of 13 offsets it from the
            // item above.
            var referenceLevelTextBox = new CustomVisualFactory(() => new TextBlock
            {
                Text = Strings.ReferenceLevel,
                Style = _tierTwoGroupLabelStyle,
                Margin = new Thickness(0, 13, 5, 0)
            });

            // GridLength.Auto sizes the label's slot to its content.
            builder.AddCustomItem(referenceLevelTextBox, GridLength.Auto);

            builder.AddItem(_measurementSettings.ReferenceLevelUnit.CreateEnumViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.ReferenceLevelUnit, EnumControlType.ComboBox));

            // The high/low method selector is shown only when the unit is Percentage.
            if (_measurementSettings.ReferenceLevelUnit.CurrentValue == ReferenceLevelUnit.Percentage)
            {
                builder.AddItem(_measurementSettings.HighLowMethod.CreateEnumViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.HighLowMethod, EnumControlType.ComboBox));
            }

            // The percentage attributes are the default. Only a Volts unit swaps them for the volt
            // attributes, so any other unit value shows the percentage fields.
            IDoubleAttribute high = _measurementSettings.HighReferenceLevelPercentage;
            IDoubleAttribute mid = _measurementSettings.MidReferenceLevelPercentage;
            IDoubleAttribute low = _measurementSettings.LowReferenceLevelPercentage;

            if (_measurementSettings.ReferenceLevelUnit.CurrentValue == ReferenceLevelUnit.Volts)
            {
                high = _measurementSettings.HighReferenceLevelVolts;
                mid = _measurementSettings.MidReferenceLevelVolts;
                low = _measurementSettings.LowReferenceLevelVolts;
            }

            // The same three labels are used for either unit; only the bound attribute differs.
            builder.AddItem(high.CreateDoubleViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.ReferenceLevelHighRef, NumericTextBoxInteractionModes.ArrowKeys | NumericTextBoxInteractionModes.ButtonClicks | NumericTextBoxInteractionModes.TextInput));
            builder.AddItem(mid.CreateDoubleViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.ReferenceLevelMidRef, NumericTextBoxInteractionModes.ArrowKeys | NumericTextBoxInteractionModes.ButtonClicks | NumericTextBoxInteractionModes.TextInput));
            builder.AddItem(low.CreateDoubleViewModelAttribute(builder.AttributeUpdater, builder.Parent, Strings.ReferenceLevelLowRef, NumericTextBoxInteractionModes.ArrowKeys | NumericTextBoxInteractionModes.ButtonClicks | NumericTextBoxInteractionModes.TextInput));
        }

        private FrameworkElement CreateResetToDefaultsButton(IInstrument instrument)
        {
            // ConfigureDefaults runs inside an update action with CommitMeasurements behavior, so
            // the reset goes through the instrument's hardware update path instead of editing the
            // settings directly. The command parameter is ignored.
            RelayCommand commandResetDefaults = new RelayCommand(_ => instrument.UpdateHardwareWithAction(new UpdateAction(new Action(() => _measurementSettings.ConfigureDefaults()), UpdateBehavior.CommitMeasurements)));

            ShellButton button = new ShellButton
            {
                Style = (Style)InstrumentPanelsResources.Instance["TierTwoButtonStyle"],
                Content = Strings.ResetToDefault,
                Command = commandResetDefaults,
            };

            // The help ID links this button to its help content.
            button.SetHelpSourceId("Scope.MeasurementSettings.ResetToDefaults");

            return button;
        }

        /// <summary>
        /// Static because it only needs the shared separator style. Top alignment keeps the
        /// rectangle at the top of its slot.
        /// </summary>
        private static FrameworkElement CreateSeparator()
        {
            return new Rectangle
            {
                Style = _tierTwoGroupSeparatorStyle,
                VerticalAlignment = VerticalAlignment.Top,
            };
        }

        private FrameworkElement CreateRemoveAllButton(ResultsAreaViewModel resultsAreaViewModel)
        {
            // The command ignores its parameter and always opens the confirmation before anything
            // is removed.
            var button = new ShellButton
            {
                Style = (Style)InstrumentPanelsResources.Instance["TierTwoButtonStyle"],
                Content = Strings.RemoveAll,
                Command = new RelayCommand(obj => ShowRemoveAllConfirmationDialog(resultsAreaViewModel)),
            };

            button.SetHelpSourceId("Scope.MeasurementSettings.RemoveAll");

            return button;
        }

        private void ShowRemoveAllConfirmationDialog(ResultsAreaViewModel resultsAreaViewModel)
        {
            NIMessageBoxWindow messageBox = new NIMessageBoxWindow
            {
                Button = NIMessageBoxButton.OKCancel,
                Caption = Strings.DeleteAllMeasurements,
                MessageBoxText = Strings.DeleteAllMeasurementsAreYouSure,
                ShowCloseButton = false,
            };

            // With the do-not-show key set, the message box can remember the user's choice for
            // this warning.
            messageBox.SetDoNotShowKey(GetType(), DoNotShowRemoveAllMeasurementsWarningKey);

            // ShowModal blocks until the box closes. Only an OK result removes the measurements;
            // Cancel leaves them untouched.
            messageBox.ShowModal();
            if (messageBox.Result == NIMessageBoxResult.OK)
            {
                resultsAreaViewModel.RemoveAllMeasurements();
            }
        }
        #endregion
    }
}
