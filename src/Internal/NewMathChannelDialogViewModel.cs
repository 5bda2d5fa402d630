using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using NationalInstruments.Core;
using NationalInstruments.InstrumentFramework.Resources;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// This class manages UpdateActions in response to user actions for the New Math Channel dialog.
    /// </summary>
    internal sealed class NewMathChannelDialogViewModel : BaseViewModel
    {
        #region Fields
        /// <summary>
        /// Sets the order of choices in the dialog; every entry must also be a key in the map
        /// below, or creating that operation throws.
        /// </summary>
        private static readonly List<string> _supportedOperations = new List<string> { Strings.Addition, Strings.Subtraction, Strings.Multiplication, Strings.Division, Strings.AdditionOverTwo, Strings.SubtractionOverTwo };
        private static readonly Dictionary<string, MathOperation> _mathOperationsForString = new Dictionary<string, MathOperation>
        {
            { Strings.Addition, MathOperation.Add },
            { Strings.Subtraction, MathOperation.Subtract },
            { Strings.Multiplication, MathOperation.Multiply },
            { Strings.Division, MathOperation.Divide },
            { Strings.AdditionOverTwo, MathOperation.AddOverTwo },
            { Strings.SubtractionOverTwo, MathOperation.SubtractOverTwo }
        };

        private readonly IInstrument _instrument;
        private readonly IReadOnlyList<Channel> _sources;
        #endregion

        #region Events

        /// <summary>
        /// Occurs when the dialog should be closed.
        /// </summary>
        public event EventHandler RequestClose;
        #endregion

        #region Commands

        /// <summary>
        /// Creates a new Math channel with the given parameters.
        /// </summary>
        public ICommand CreateChannelCommand { get; }

        public ICommand CancelCommand { get; }

        #endregion

        #region Constructors
        /// <summary>
        /// Constructs a new NewMathChannelDialogViewModel object
        /// </summary>
        /// <param name="instrument">Scope instrument</param>
        public NewMathChannelDialogViewModel(IInstrument instrument)
        {
            _instrument = instrument;

            // Only hardware channels that match the user filter are offered as sources; Sort uses
            // the channels' own ordering.
            var sources = ((InstrumentMemento)_instrument.Memento)
                .GetHardwareChannels()
                .Where(ch => ch.MatchesUserFilter)
                .ToList();
            _instrument.QueryService<IPinMapService>().First();
            sources.Sort();
            _sources = sources;

            // With no sources both are null; with one source, A and B are the same channel, so an
            // operation on a channel with itself is the default.
            SourceA = _sources.FirstOrDefault();
            SourceB = _sources.Count > 1 ? _sources[1] : SourceA;
            Operation = Strings.Addition;

            CreateChannelCommand = new RelayCommand(CreateChannel);
            CancelCommand = new RelayCommand(Close);
        }
        #endregion

        #region Properties

        /// <summary>
        /// All available operations for the dialog.
        /// </summary>
        public IEnumerable<string> Operations => _supportedOperations;

        /// <summary>
        /// All available sources for the dialog.
        /// </summary>
        public IEnumerable<Channel> Sources => _sources;

        /// <summary>
        /// The operation between SourceA and SourceB to be used for the new math channel.
        /// </summary>
        public string Operation { get; set; }

        public Channel SourceA { get; set; }

        public Channel SourceB { get; set; }

        #endregion

        #region Methods

        private void CreateChannel(object obj)
        {
            if (SourceA == null || SourceB == null)
            {
                return;
            }

            var updateAction = new UpdateAction(() =>
            {
                // Sources are passed by their current names, so the new channel refers to the
                // names as they were when it was created.
                _instrument.ChannelQueueManager.AddChannel(new BinaryArithmeticMathChannelSpecification(
                    SourceA.Name.CurrentValue,
                    SourceB.Name.CurrentValue,
                    _mathOperationsForString[Operation]));

                ScopeCeipLogger.LogCreatedScopeMathChannel();
            }, UpdateBehavior.UpdateResultsBoundForNewChannel);

            // The channel is queued through the instrument's update path; the dialog closes
            // straight after the request is made.
            _instrument.UpdateHardwareWithAction(updateAction);

            OnRequestClose();
        }

        private void Close(object obj)
        {
            OnRequestClose();
        }

        private void OnRequestClose()
        {
            RequestClose?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
