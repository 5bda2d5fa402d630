// Stand-in for the host framework's NationalInstruments.Controls namespace (view-model part): the averaging control's
// view model and the tier-two list items, modes and auxiliary command sources of the instrument panels.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using NationalInstruments.Controls.Graphs;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.Shell;

namespace NationalInstruments.Controls
{
    public interface IAveragingControlViewModel
    {
        void UnregisterAttributeActionLists();
    }

    /// <summary>
    /// Averaging control: the averaging mode, the number of averages wanted, the count of waveforms averaged so far
    /// ("averaged / wanted") and a command that restarts the averaging.
    /// </summary>
    public class AveragingControlViewModel<T> : BaseViewModel, IAveragingControlViewModel
    {
        private readonly IInstrumentViewModel _instrumentViewModel;
        private readonly Func<long> _numberOfAveragesValue;
        private readonly IIntegerAttribute _numberOfAveragedWaveforms;
        private readonly IBooleanAttribute _resetNumberOfAveragedWaveforms;
        private readonly List<IViewModelAttributeActionList> _attributeActionLists = new List<IViewModelAttributeActionList>();

        /// <summary>The number of averages is chosen from a list.</summary>
        public AveragingControlViewModel(
            IInstrumentViewModel instrumentViewModel,
            IEnumAttribute<T> averagingMode,
            IEnumAttribute<int> numberOfAverages,
            IIntegerAttribute numberOfAveragedWaveforms,
            string averagedWaveformsLabel,
            IBooleanAttribute resetNumberOfAveragedWaveforms)
            : this(instrumentViewModel, averagingMode, numberOfAverages, () => numberOfAverages.CurrentValue,
                   numberOfAverages.CreateEnumViewModelAttribute(instrumentViewModel.Instrument),
                   numberOfAveragedWaveforms, averagedWaveformsLabel, resetNumberOfAveragedWaveforms)
        {
        }

        /// <summary>The number of averages is typed in.</summary>
        public AveragingControlViewModel(
            IInstrumentViewModel instrumentViewModel,
            IEnumAttribute<T> averagingMode,
            IIntegerAttribute numberOfAverages,
            IIntegerAttribute numberOfAveragedWaveforms,
            string averagedWaveformsLabel,
            IBooleanAttribute resetNumberOfAveragedWaveforms)
            : this(instrumentViewModel, averagingMode, numberOfAverages, () => numberOfAverages.CurrentValue,
                   numberOfAverages.CreateIntegerViewModelAttribute(instrumentViewModel.Instrument, null, string.Empty),
                   numberOfAveragedWaveforms, averagedWaveformsLabel, resetNumberOfAveragedWaveforms)
        {
        }

        private AveragingControlViewModel(
            IInstrumentViewModel instrumentViewModel,
            IEnumAttribute<T> averagingMode,
            IAttribute numberOfAverages,
            Func<long> numberOfAveragesValue,
            IViewModelAttribute numberOfAveragesViewModelAttribute,
            IIntegerAttribute numberOfAveragedWaveforms,
            string averagedWaveformsLabel,
            IBooleanAttribute resetNumberOfAveragedWaveforms)
        {
            Verifier.VerifyArgumentIsNotNull(instrumentViewModel, nameof(instrumentViewModel));
            _instrumentViewModel = instrumentViewModel;
            _numberOfAveragesValue = numberOfAveragesValue;
            _numberOfAveragedWaveforms = numberOfAveragedWaveforms;
            _resetNumberOfAveragedWaveforms = resetNumberOfAveragedWaveforms;
            AveragedWaveformsLabel = averagedWaveformsLabel;

            AveragingMode = averagingMode.CreateEnumViewModelAttribute(instrumentViewModel.Instrument);
            NumberOfAverages = numberOfAveragesViewModelAttribute;
            ResetCommand = new RelayCommand(_ => Reset(), _ => _instrumentViewModel.Instrument != null);

            _attributeActionLists.AddRange(AveragingMode.CreateViewModelAttributeActionLists());
            _attributeActionLists.AddRange(NumberOfAverages.CreateViewModelAttributeActionLists());
            IViewModelAttributeActionList countList = AttributeActionListFactory.CreateViewModelAttributeActionList(NotifyPropertyChanged);
            countList.Add(numberOfAveragedWaveforms, () => AveragedWaveforms);
            countList.Add(numberOfAverages, () => AveragedWaveforms);
            _attributeActionLists.Add(countList);
            foreach (IViewModelAttributeActionList list in _attributeActionLists)
            {
                _instrumentViewModel.AddAttributeActionList(list);
            }
        }

        public IEnumViewModelAttribute AveragingMode { get; }

        public IViewModelAttribute NumberOfAverages { get; }

        public string AveragedWaveformsLabel { get; }

        /// <summary>"averaged / wanted", e.g. "3 / 16".</summary>
        public string AveragedWaveforms => _numberOfAveragedWaveforms.CurrentValue + " / " + _numberOfAveragesValue();

        public ICommand ResetCommand { get; }

        public void UnregisterAttributeActionLists()
        {
            foreach (IViewModelAttributeActionList list in _attributeActionLists)
            {
                _instrumentViewModel.RemoveAttributeActionList(list);
            }

            _attributeActionLists.Clear();
        }

        private void Reset()
        {
            _instrumentViewModel.Instrument.UpdateHardwareWithAction(_resetNumberOfAveragedWaveforms.CreateUpdateAction(true));
        }
    }

    /// <summary>How a tier-two window is shown: as the instrument settings window, or as its own window.</summary>
    public enum InstrumentPanelsTierTwoMode
    {
        InstrumentSettings,
        Window,
    }

    public static class InstrumentPanelsTierTwoListItemFactory
    {
        public static IInstrumentPanelsTierTwoListItem CreateInstrumentPanelsTierTwoListItem(string label, string identifier, ViewModelAttributeListCreatorDelegate attributeListCreator)
        {
            return new TierTwoListItem(label, identifier, attributeListCreator, false);
        }

        /// <summary>An item with no label of its own (a window holding one item).</summary>
        public static IInstrumentPanelsTierTwoListItem CreateInstrumentPanelsTierTwoListItem(string identifier, ViewModelAttributeListCreatorDelegate attributeListCreator)
        {
            return new TierTwoListItem(string.Empty, identifier, attributeListCreator, false);
        }

        public static IInstrumentPanelsTierTwoListItem CreateInstrumentPanelsTierTwoSeparator()
        {
            return new TierTwoListItem(string.Empty, string.Empty, null, true);
        }

        private sealed class TierTwoListItem : IInstrumentPanelsTierTwoListItem
        {
            private readonly ViewModelAttributeListCreatorDelegate _attributeListCreator;

            public TierTwoListItem(string label, string identifier, ViewModelAttributeListCreatorDelegate attributeListCreator, bool isSeparator)
            {
                Label = label ?? string.Empty;
                Identifier = identifier ?? string.Empty;
                _attributeListCreator = attributeListCreator;
                IsSeparator = isSeparator;
            }

            public string Label { get; }

            public string Identifier { get; }

            public bool IsSeparator { get; }

            public IEnumerable<IViewModelAttribute> CreateViewModelAttributes()
            {
                return _attributeListCreator?.Invoke() ?? Enumerable.Empty<IViewModelAttribute>();
            }
        }
    }

    /// <summary>A button outside the tier-two windows that opens a window (a key of the instrument's tier-two information)
    /// on one of its items.</summary>
    public class InstrumentPanelsAuxiliaryTierTwoCommandSource
    {
        public InstrumentPanelsAuxiliaryTierTwoCommandSource(FrameworkElement commandSource, string tierTwoWindowIdentifier, string tierTwoItemIdentifier)
        {
            CommandSource = commandSource;
            TierTwoWindowIdentifier = tierTwoWindowIdentifier;
            TierTwoItemIdentifier = tierTwoItemIdentifier;
        }

        public FrameworkElement CommandSource { get; }

        public string TierTwoWindowIdentifier { get; }

        public string TierTwoItemIdentifier { get; }
    }
}
