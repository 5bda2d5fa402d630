/*
 * Exposes the acquisition run controls to a view. Three relay commands (setup, run/stop and
 * single) forward to the instrument view model, and all three are gated by the inherited
 * CanExecuteRunCommand. A setup-mode menu is built from the setup command. Running a setup records
 * the chosen mode as ActiveSetupMode, which raises change notices for both the mode and its short
 * label, so the label follows the last setup taken. The object registers as a finalize observer in
 * its constructor, and FinalizeViewModel later nulls the instrument reference and every command.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using NationalInstruments.InstrumentFramework.Scope.Resources;
using NationalInstruments.InstrumentFramework.Scope.Triggers.Internal;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// View model class for the run control.
    /// </summary>
    internal sealed class AcquisitionControlViewModel : BaseRunButtonViewModel, IFinalizeViewModelObserver
    {
        /// <summary>
        /// Mapping for setup mode to display string.
        /// </summary>
        private readonly IReadOnlyDictionary<SetupMode, string> _displayStringForSetupMode = new Dictionary<SetupMode, string>
        {
            { SetupMode.AutoSetup, Strings.AutoSetup },
            { SetupMode.DefaultSetup, Strings.DefaultSetup }
        };

        /// <summary>
        /// Mapping for setup mode to command string.
        /// </summary>
        private readonly IReadOnlyDictionary<SetupMode, string> _commandStringForSetupMode = new Dictionary<SetupMode, string>
        {
            { SetupMode.AutoSetup, Strings.AutoSetupShort },
            { SetupMode.DefaultSetup, Strings.DefaultSetupShort }
        };

        /// <summary>
        /// Target of every command handler below; set in the constructor and cleared in
        /// FinalizeViewModel.
        /// </summary>
        private InstrumentViewModel _instrumentViewModel;
        private ICommand _setupCommand;
        private ICommand _runStopCommand;
        private ICommand _singleCommand;
        /// <summary>
        /// Built on the first read of SetupModeItemsSource and reused after that.
        /// </summary>
        private IReadOnlyList<MenuItem> _setupModeItemsSource;
        private SetupMode _activeSetupMode;
        private bool _isRunning;

        /// <summary>
        /// The commands are created before ActiveSetupMode is set, so the initial label notice
        /// fires once the object is already usable.
        /// </summary>
        public AcquisitionControlViewModel(InstrumentViewModel instrumentViewModel) : base(instrumentViewModel)
        {
            _instrumentViewModel = instrumentViewModel;
            // Registers with the instrument view model as a finalize observer; that interface's
            // member, FinalizeViewModel below, releases the commands.
            _instrumentViewModel.AddFinalizeObserver(this);
            // All three commands share CanExecuteRunCommand from the base class, so they become
            // enabled or disabled together.
            SetupCommand = new RelayCommand(RunSetup, CanExecuteRunCommand);
            RunStopCommand = new RelayCommand(ExecuteRunStopCommand, CanExecuteRunCommand);
            SingleCommand = new RelayCommand(RunSingle, CanExecuteRunCommand);
            // Starts with the auto-setup short label before any setup has run.
            ActiveSetupMode = SetupMode.AutoSetup;
        }

        /// <summary>
        /// Is the instrument running?
        /// </summary>
        public bool IsRunning
        {
            get { return _isRunning; }
            set
            {
                _isRunning = value;
                // Raises the notice on every assignment, even when the value is unchanged; nothing
                // in this class assigns it.
                this.NotifyPropertyChanged("IsRunning");
            }
        }

        /// <summary>
        /// Gets the RunStop command.
        /// </summary>
        public ICommand RunStopCommand
        {
            get
            {
                return _runStopCommand;
            }

            private set
            {
                _runStopCommand = value;
                // The private setters raise notices so that bindings also see the null values
                // assigned in FinalizeViewModel.
                this.NotifyPropertyChanged("RunStopCommand");
            }
        }

        /// <summary>
        /// Gets the single command.
        /// </summary>
        public ICommand SingleCommand
        {
            get
            {
                return _singleCommand;
            }

            private set
            {
                _singleCommand = value;
                this.NotifyPropertyChanged("SingleCommand");
            }
        }

        /// <summary>
        /// Gets the Setup command.
        /// </summary>
        public ICommand SetupCommand
        {
            get
            {
                return _setupCommand;
            }

            private set
            {
                _setupCommand = value;
                this.NotifyPropertyChanged(nameof(SetupCommand));
            }
        }

        /// <summary>
        /// Gets the setup mode menu item source.
        /// </summary>
        public IEnumerable<MenuItem> SetupModeItemsSource
        {
            get
            {
                // The menu items capture the SetupCommand instance current at first read; a later
                // replacement of SetupCommand does not reach them.
                if (_setupModeItemsSource == null)
                {
                    _setupModeItemsSource = new List<MenuItem>
                    {
                        new MenuItem
                        {
                            // CommandParameter carries the mode so RunSetup can tell the two items
                            // apart.
                            Header = _displayStringForSetupMode[SetupMode.AutoSetup],
                            Command = SetupCommand,
                            CommandParameter = SetupMode.AutoSetup
                        },
                        new MenuItem
                        {
                            Header = _displayStringForSetupMode[SetupMode.DefaultSetup],
                            Command = SetupCommand,
                            CommandParameter = SetupMode.DefaultSetup
                        }
                    };
                }

                return _setupModeItemsSource;
            }
        }

        /// <summary>
        /// Gets the current value for the text associated with this control.
        /// </summary>
        public string ActiveSetupModeString
        {
            // Looks up the short label for the current mode; every mode assigned to
            // ActiveSetupMode needs an entry in the command-string map.
            get { return _commandStringForSetupMode[ActiveSetupMode]; }
        }

        /// <summary>
        /// Gets the current value for the setup mode recently taken.
        /// </summary>
        public SetupMode ActiveSetupMode
        {
            get { return _activeSetupMode; }
            private set
            {
                _activeSetupMode = value;
                NotifyPropertyChanged("ActiveSetupMode");
                // ActiveSetupModeString is computed and has no setter, so its notice is raised
                // here alongside the mode's own.
                NotifyPropertyChanged("ActiveSetupModeString");
            }
        }

        /// <inheritdoc/>
        public void FinalizeViewModel()
        {
            // After this, the command properties are null and the view loses its commands.
            _instrumentViewModel = null;
            RunStopCommand = null;
            SetupCommand = null;
            SingleCommand = null;
        }

        /// <summary>
        /// Run the setup (Auto setup or Default setup)
        /// </summary>
        /// <param name="commandParameter">Indicates which setup to run.</param>
        private void RunSetup(object commandParameter)
        {
            // The parameter must be a boxed SetupMode, which the menu items supply; a mode matched
            // by neither case runs no setup but is still recorded below.
            var setupMode = (SetupMode)commandParameter;
            switch (setupMode)
            {
                case SetupMode.AutoSetup:
                    _instrumentViewModel.AutoSetup();
                    break;
                case SetupMode.DefaultSetup:
                    _instrumentViewModel.DefaultConfiguration();
                    break;
            }

            // Example: picking the DefaultSetup item calls DefaultConfiguration, sets
            // ActiveSetupMode to DefaultSetup, and the label becomes Strings.DefaultSetupShort.
            ActiveSetupMode = setupMode;
        }

        private void RunSingle(object commandParameter)
        {
            // The parameter is ignored; the instrument view model is asked to switch to the
            // WaitingOnSingle run mode.
            _instrumentViewModel.ChangeRunMode(RunMode.WaitingOnSingle);
        }

        /// <summary>
        /// Execute the RunSTop command.
        /// </summary>
        /// <param name="commandParameter">Parameters passed using the command.</param>
        private void ExecuteRunStopCommand(object commandParameter)
        {
            // No run state is kept here; UpdateRunMode on the instrument view model decides the
            // next mode.
            _instrumentViewModel.UpdateRunMode();
        }
    }
}
