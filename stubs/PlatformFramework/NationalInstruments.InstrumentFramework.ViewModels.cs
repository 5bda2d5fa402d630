// Stand-in for the host framework's NationalInstruments.InstrumentFramework namespace: base view models,
// the instrument view model contract, graph position / handle view models and the context menu service.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using NationalInstruments.Controls;
using NationalInstruments.InstrumentFramework.Controls.Menu;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework
{
    /// <summary>Base of the host's view models: property change notification.</summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Stores the value and notifies when it changed; returns whether it changed.</summary>
        protected bool SetBoundProperty<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }
    }

    /// <summary>Told when the instrument view model is torn down.</summary>
    public interface IFinalizeViewModelObserver
    {
        void FinalizeViewModel();
    }

    /// <summary>The view model the host creates for an instrument and keeps informed of its life.</summary>
    public interface IInstrumentViewModel : IInstrumentAttributeObserver
    {
        IInstrument Instrument { get; }

        void AddAttributeActionList(IViewModelAttributeActionList attributeActionList);

        void RemoveAttributeActionList(IViewModelAttributeActionList attributeActionList);

        void AddFinalizeObserver(IFinalizeViewModelObserver observer);

        void OnStart(IInstrument instrument);

        void OnStop(IInstrument instrument, bool goalStateIsStarted, bool previousStateIsStarted);

        void OnAddChannels(IChannelCollection channelCollection, IEnumerable<IChannel> newChannels);

        void OnRemoveChannels(IChannelCollection channelCollection, IEnumerable<IChannel> channels);

        /// <summary>Tells every finalize observer, then drops the attribute action lists.</summary>
        void FinalizeViewModel();
    }

    /// <summary>An instrument view model shown in the host's instrument panels.</summary>
    public interface IInstrumentPanelsInstrumentViewModel : IInstrumentViewModel
    {
    }

    /// <summary>Persistence of the traces drawn on a graph. None and Disabled are the same value as Off.</summary>
    public enum PersistenceMode
    {
        Off = 0,
        Normal,
        Infinite,
        None = Off,
        Disabled = Off,
    }

    /// <summary>Base of the run / stop button view model: the run commands may run while an instrument exists.</summary>
    public abstract class BaseRunButtonViewModel : BaseViewModel
    {
        private readonly IInstrumentViewModel _instrumentViewModel;

        protected BaseRunButtonViewModel(IInstrumentViewModel instrumentViewModel)
        {
            _instrumentViewModel = instrumentViewModel;
            CanExecuteRunCommand = parameter => _instrumentViewModel?.Instrument != null;
        }

        protected Func<object, bool> CanExecuteRunCommand { get; }
    }

    /// <summary>Base of a custom section of the instrument panel header.</summary>
    public abstract class BaseInstrumentHeaderViewModel : BaseViewModel
    {
        protected BaseInstrumentHeaderViewModel(IInstrumentPanelsInstrumentViewModel instrumentViewModel)
        {
            InstrumentViewModel = instrumentViewModel;
        }

        public IInstrumentPanelsInstrumentViewModel InstrumentViewModel { get; }
    }

    /// <summary>Builds the context menu items of an element when its context menu opens.</summary>
    public class ContextMenuService
    {
        private readonly Func<CreateContextMenuRoutedEventArgs, IEnumerable<IMenuItem>> _menuItemsCreator;

        public ContextMenuService(Func<CreateContextMenuRoutedEventArgs, IEnumerable<IMenuItem>> menuItemsCreator)
        {
            _menuItemsCreator = menuItemsCreator ?? throw new ArgumentNullException(nameof(menuItemsCreator));
        }

        public IEnumerable<IMenuItem> GetMenuItems(CreateContextMenuRoutedEventArgs args)
        {
            return _menuItemsCreator(args) ?? Enumerable.Empty<IMenuItem>();
        }
    }

    /// <summary>
    /// A position on a graph (in divisions) that follows a double attribute through two conversions.
    /// While dragged, the attribute follows the position; when the drag ends, the value goes to the
    /// instrument through a hardware update.
    /// </summary>
    public class GraphPositionViewModel : BaseViewModel
    {
        private readonly Func<double> _defaultPosition;
        private readonly Func<double, double> _modelToPosition;
        private readonly Func<double, double> _positionToModel;
        private double _position;

        public GraphPositionViewModel(
            IInstrumentViewModel instrumentViewModel,
            IDoubleAttribute attribute,
            Func<double> defaultPosition,
            Func<double, double> modelToPosition,
            Func<double, double> positionToModel)
        {
            InstrumentViewModel = instrumentViewModel ?? throw new ArgumentNullException(nameof(instrumentViewModel));
            Attribute = attribute ?? throw new ArgumentNullException(nameof(attribute));
            _defaultPosition = defaultPosition ?? (() => 0d);
            _modelToPosition = modelToPosition ?? (value => value);
            _positionToModel = positionToModel ?? (position => position);

            PositionChangeStartedCommand = new RelayCommand(_ => IsPositionChanging = true);
            PositionChangedCommand = new RelayCommand(_ => WritePositionToModel());
            PositionChangeCompletedCommand = new RelayCommand(_ => PositionChangeCompletedDefaultAction());
            UpdatePositionFromModel();
        }

        protected IInstrumentViewModel InstrumentViewModel { get; }

        protected IDoubleAttribute Attribute { get; }

        public bool IsPositionChanging { get; private set; }

        public double Position
        {
            get => _position;
            set => SetBoundProperty(ref _position, value, nameof(Position));
        }

        /// <summary>The positions the attribute's range allows.</summary>
        public IRange PositionRange
        {
            get
            {
                double a = _modelToPosition(Attribute.Minimum);
                double b = _modelToPosition(Attribute.Maximum);
                return new Range<double>(Math.Min(a, b), Math.Max(a, b));
            }
        }

        public ICommand PositionChangeStartedCommand { get; }

        public ICommand PositionChangedCommand { get; }

        public ICommand PositionChangeCompletedCommand { get; set; }

        /// <summary>Reads the position back from the attribute (the default position when it is not available).</summary>
        public void UpdatePositionFromModel()
        {
            Position = Attribute.Available ? _modelToPosition(Attribute.CurrentValue) : _defaultPosition();
        }

        /// <summary>Ends the drag and sends the value to the instrument.</summary>
        public void PositionChangeCompletedDefaultAction()
        {
            IsPositionChanging = false;
            double value = _positionToModel(Position);
            IInstrument instrument = InstrumentViewModel.Instrument;
            if (instrument == null)
            {
                Attribute.CurrentValue = value;
                return;
            }

            instrument.UpdateHardwareWithAction(new UpdateAction(() => Attribute.CurrentValue = value));
        }

        private void WritePositionToModel()
        {
            Attribute.CurrentValue = _positionToModel(Position);
        }
    }

    /// <summary>A draggable handle on a graph: a graph position with a label, a value text and a colour.</summary>
    public class HandleViewModel : GraphPositionViewModel
    {
        private readonly IViewModelAttributeActionList _attributeActionList;
        private string _text;
        private string _valueText;
        private string _fill;
        private bool _isEnabled = true;
        private double _offset;

        public HandleViewModel(
            IInstrumentViewModel instrumentViewModel,
            IDoubleAttribute attribute,
            Func<double> defaultPosition,
            Func<double, double> modelToPosition,
            Func<double, double> positionToModel)
            : base(instrumentViewModel, attribute, defaultPosition, modelToPosition, positionToModel)
        {
            // The handle follows the attribute: a change of the attribute moves the handle.
            _attributeActionList = AttributeActionListFactory.CreateViewModelAttributeActionList(NotifyPropertyChanged);
            _attributeActionList.Add(attribute, UpdatePositionFromModel);
            instrumentViewModel.AddAttributeActionList(_attributeActionList);
        }

        public string Text
        {
            get => _text;
            set => SetBoundProperty(ref _text, value, nameof(Text));
        }

        public string ValueText
        {
            get => _valueText;
            set => SetBoundProperty(ref _valueText, value, nameof(ValueText));
        }

        /// <summary>The handle colour, as a colour string.</summary>
        public string Fill
        {
            get => _fill;
            set => SetBoundProperty(ref _fill, value, nameof(Fill));
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetBoundProperty(ref _isEnabled, value, nameof(IsEnabled));
        }

        /// <summary>Offset of the handle from its position, in divisions.</summary>
        public double Offset
        {
            get => _offset;
            set => SetBoundProperty(ref _offset, value, nameof(Offset));
        }

        public ICommand DoubleClickOnHandleCommand { get; set; }

        public void UnregisterAttributeActionLists()
        {
            InstrumentViewModel.RemoveAttributeActionList(_attributeActionList);
        }
    }
}
