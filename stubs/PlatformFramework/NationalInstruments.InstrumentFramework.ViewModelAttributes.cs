// Stand-in for the host framework's NationalInstruments.InstrumentFramework namespace: view-model attributes (read and write a model attribute through an update strategy), groups, action lists and the settings-panel builder interface.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Numerics;
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.InstrumentFramework.Plugin;
using NationalInstruments.Controls.Shell;
using NationalInstruments.Shell;

namespace NationalInstruments.InstrumentFramework
{
    /// <summary>
    /// Decides how a change made through a view-model attribute reaches the model: the instrument runs the
    /// attribute's update action (which sets the value) and then updates the hardware.
    /// </summary>
    public interface IAttributeUpdateStrategy
    {
        void UpdateHardwareWithAction(UpdateAction updateAction);
    }

    public enum EnumControlType
    {
        ComboBox,
        DropDown,
        Dropdown = DropDown,
        ListBox,
        Label
    }

    /// <summary>An item of a settings panel or tier-two window.</summary>
    public interface IViewModelAttribute
    {
        /// <summary>The group holding the item (null at the top level).</summary>
        IGroupViewModelAttribute Parent { get; }

        /// <summary>Lists that raise the item's property changes when its model attribute changes; the owner registers them with the instrument view model.</summary>
        IEnumerable<IViewModelAttributeActionList> CreateViewModelAttributeActionLists();
    }

    /// <summary>A headed group of items (a block, row or section of the settings panel, a group of a tier-two window).</summary>
    public interface IGroupViewModelAttribute : IViewModelAttribute
    {
        string Label { get; }

        IList<IViewModelAttribute> Items { get; }
    }

    /// <summary>A value shown in a panel; it reads its model attribute and writes through its update strategy.</summary>
    public interface IValueViewModelAttribute : IViewModelAttribute, INotifyPropertyChanged
    {
        string Label { get; }

        IAttribute ModelAttribute { get; }

        IAttributeUpdateStrategy AttributeUpdater { get; }

        ViewModelAttributeOptions Options { get; }

        bool IsReadOnly { get; }

        bool Available { get; }

        /// <summary>The value as text, with units.</summary>
        string DisplayValue { get; }
    }

    public interface IBooleanViewModelAttribute : IValueViewModelAttribute
    {
        /// <summary>Null while the model attribute is not available.</summary>
        bool? CurrentValue { get; set; }

        BooleanControlType ControlType { get; }
    }

    public interface IDoubleViewModelAttribute : IValueViewModelAttribute
    {
        /// <summary>Null while the model attribute is not available.</summary>
        double? CurrentValue { get; set; }

        double Minimum { get; }

        double Maximum { get; }

        NumericTextBoxInteractionModes InteractionModes { get; }
    }

    public interface IStringViewModelAttribute : IValueViewModelAttribute
    {
        string CurrentValue { get; set; }

        StringControlType ControlType { get; }

        /// <summary>Extra text shown with the value (e.g. a channel number beside a color).</summary>
        string Text { get; }
    }

    public interface IEnumViewModelAttribute : IValueViewModelAttribute
    {
        /// <summary>The display texts of the offered values.</summary>
        IReadOnlyList<string> ItemsSource { get; }

        /// <summary>The display text of the current value; setting it selects the value with that text.</summary>
        string SelectedItem { get; set; }

        /// <summary>The current value (boxed); setting it writes through the update strategy.</summary>
        object CurrentValue { get; set; }

        EnumControlType ControlType { get; }
    }

    /// <summary>Actions to run when given attributes change (a view model's property changes or methods).</summary>
    public interface IViewModelAttributeActionList
    {
        IEnumerable<IAttribute> Attributes { get; }

        void Add(IAttribute attribute, Action action);

        /// <summary>Raises a property change for the property the expression names (other expressions are evaluated).</summary>
        void Add<TProperty>(IAttribute attribute, Expression<Func<TProperty>> property);

        /// <summary>Registers on the model attribute behind a view-model attribute.</summary>
        void Add(IViewModelAttribute viewModelAttribute, Action action);

        void Add<TProperty>(IViewModelAttribute viewModelAttribute, Expression<Func<TProperty>> property);

        /// <summary>Runs, in the order added, the actions of the attributes among <paramref name="changedAttributes"/>.</summary>
        void InvokeActions(IEnumerable<IAttribute> changedAttributes);
    }

    public static class AttributeActionListFactory
    {
        public static IViewModelAttributeActionList CreateViewModelAttributeActionList(Action<string> notifyPropertyChanged)
        {
            return new AttributeActionList(notifyPropertyChanged);
        }

        public static IModelAttributeActionList CreateModelAttributeActionList(Action<string> notifyPropertyChanged)
        {
            return new AttributeActionList(notifyPropertyChanged);
        }
    }

    /// <summary>Builds the settings panel: blocks, rows and sections hold the view-model attributes added while they are open.</summary>
    public interface ISettingsPanelViewModelAttributeBuilder
    {
        IAttributeUpdateStrategy AttributeUpdater { get; }

        /// <summary>The group items are added to now (null at the top level).</summary>
        IGroupViewModelAttribute Parent { get; }

        IEnumerable<IViewModelAttribute> ViewModelAttributes { get; }

        IDisposable AddBlock(bool showBlockSeparator, string color, ContextMenuService contextMenuService);

        IDisposable AddRow();

        IDisposable AddRow(SettingsPanelRowLayoutInformation layoutInformation);

        IDisposable AddRow(SettingsPanelRowLayoutInformation layoutInformation, ISettingsPanelGroupTierTwoInformation tierTwoInformation);

        IDisposable AddSection(string label, CustomVisualFactory headerFactory);

        IDisposable AddSection(string label, ISettingsPanelGroupTierTwoInformation tierTwoInformation, CustomVisualFactory headerFactory);

        /// <summary>A row holding only a view the caller creates.</summary>
        void AddCustomRow(CustomVisualFactory visualFactory);

        /// <summary>Adds an item to the current group; null leaves an empty cell.</summary>
        void AddItem(IViewModelAttribute viewModelAttribute);

        void AddCustomItem(VisualFactory visualFactory);

        void AddCustomItem(CustomVisualFactory visualFactory);
    }

    /// <summary>Runs actions registered per attribute.</summary>
    internal sealed class AttributeActionList : IViewModelAttributeActionList, IModelAttributeActionList
    {
        private readonly Action<string> _notifyPropertyChanged;
        private readonly List<KeyValuePair<IAttribute, Action>> _actions = new List<KeyValuePair<IAttribute, Action>>();

        public AttributeActionList(Action<string> notifyPropertyChanged)
        {
            _notifyPropertyChanged = notifyPropertyChanged;
        }

        public IEnumerable<IAttribute> Attributes => _actions.Select(pair => pair.Key).Distinct().ToList();

        public void Add(IAttribute attribute, Action action)
        {
            Verifier.VerifyArgumentIsNotNull(action, nameof(action));
            if (attribute != null)
            {
                _actions.Add(new KeyValuePair<IAttribute, Action>(attribute, action));
            }
        }

        public void Add<TProperty>(IAttribute attribute, Expression<Func<TProperty>> property)
        {
            Verifier.VerifyArgumentIsNotNull(property, nameof(property));
            if (property.Body is MemberExpression member)
            {
                string name = member.Member.Name;
                Add(attribute, () => _notifyPropertyChanged?.Invoke(name));
            }
            else
            {
                var evaluate = property.Compile();
                Add(attribute, () => evaluate());
            }
        }

        public void Add(IViewModelAttribute viewModelAttribute, Action action)
        {
            Add((viewModelAttribute as IValueViewModelAttribute)?.ModelAttribute, action);
        }

        public void Add<TProperty>(IViewModelAttribute viewModelAttribute, Expression<Func<TProperty>> property)
        {
            Add((viewModelAttribute as IValueViewModelAttribute)?.ModelAttribute, property);
        }

        public void InvokeActions(IEnumerable<IAttribute> changedAttributes)
        {
            var changed = new HashSet<IAttribute>(changedAttributes ?? Enumerable.Empty<IAttribute>());
            foreach (var pair in _actions.ToList())
            {
                if (changed.Contains(pair.Key))
                {
                    pair.Value();
                }
            }
        }
    }

    /// <summary>One value offered by an enum view-model attribute.</summary>
    internal sealed class EnumChoice
    {
        public EnumChoice(object value, string text, bool enabled)
        {
            Value = value;
            Text = text ?? string.Empty;
            Enabled = enabled;
        }

        public object Value { get; }

        public string Text { get; }

        public bool Enabled { get; }
    }

    internal abstract class ViewModelAttributeBase : IValueViewModelAttribute
    {
        protected ViewModelAttributeBase(IAttribute model, IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label, ViewModelAttributeOptions options, bool readOnly)
        {
            ModelAttribute = model;
            AttributeUpdater = attributeUpdater;
            Parent = parent;
            Label = label ?? string.Empty;
            Options = options;
            ForcedReadOnly = readOnly;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Label { get; }

        public IAttribute ModelAttribute { get; }

        public IGroupViewModelAttribute Parent { get; }

        public IAttributeUpdateStrategy AttributeUpdater { get; }

        public ViewModelAttributeOptions Options { get; }

        public bool IsReadOnly => ForcedReadOnly || (ModelAttribute != null && ModelAttribute.IsReadOnly);

        public bool Available => ModelAttribute == null || ModelAttribute.Available;

        public virtual string DisplayValue => ModelAttribute?.CurrentValueAsString ?? string.Empty;

        protected bool ForcedReadOnly { get; }

        public IEnumerable<IViewModelAttributeActionList> CreateViewModelAttributeActionLists()
        {
            if (ModelAttribute == null || (Options & ViewModelAttributeOptions.NoBinding) != 0)
            {
                return Enumerable.Empty<IViewModelAttributeActionList>();
            }

            var list = new AttributeActionList(NotifyPropertyChanged);
            list.Add(ModelAttribute, NotifyValueChanged);
            return new IViewModelAttributeActionList[] { list };
        }

        public override string ToString() => string.IsNullOrEmpty(Label) ? DisplayValue : Label + ": " + DisplayValue;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void NotifyValueChanged()
        {
            NotifyPropertyChanged("CurrentValue");
            NotifyPropertyChanged(nameof(DisplayValue));
            NotifyPropertyChanged(nameof(Available));
            NotifyPropertyChanged(nameof(IsReadOnly));
        }

        /// <summary>Sends the update action through the strategy, or runs the setter directly when there is none.</summary>
        protected void Write(Func<UpdateAction> createUpdateAction, Action setDirectly)
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException($"{ModelAttribute?.Name ?? Label} is read-only.");
            }

            if (AttributeUpdater != null)
            {
                AttributeUpdater.UpdateHardwareWithAction(createUpdateAction());
            }
            else
            {
                setDirectly();
            }
        }
    }

    internal sealed class BooleanViewModelAttribute : ViewModelAttributeBase, IBooleanViewModelAttribute
    {
        private readonly IBooleanAttribute _model;

        public BooleanViewModelAttribute(IBooleanAttribute model, IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label, BooleanControlType controlType)
            : base(model, attributeUpdater, parent, label, ViewModelAttributeOptions.None, false)
        {
            _model = model;
            ControlType = controlType;
        }

        public BooleanControlType ControlType { get; }

        public bool? CurrentValue
        {
            get => _model.Available ? _model.CurrentValue : (bool?)null;
            set
            {
                if (value.HasValue)
                {
                    Write(() => _model.CreateUpdateAction(value.Value), () => _model.CurrentValue = value.Value);
                }
            }
        }
    }

    internal sealed class DoubleViewModelAttribute : ViewModelAttributeBase, IDoubleViewModelAttribute
    {
        private readonly IDoubleAttribute _model;
        private readonly Func<double, double> _coerceValue;

        public DoubleViewModelAttribute(IDoubleAttribute model, IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label, NumericTextBoxInteractionModes interactionModes, ViewModelAttributeOptions options, bool readOnly, Func<double, double> coerceValue)
            : base(model, attributeUpdater, parent, label, options, readOnly)
        {
            _model = model;
            InteractionModes = interactionModes;
            _coerceValue = coerceValue;
        }

        public NumericTextBoxInteractionModes InteractionModes { get; }

        public double Minimum => _model.Minimum;

        public double Maximum => _model.Maximum;

        public double? CurrentValue
        {
            get => _model.Available ? _model.CurrentValue : (double?)null;
            set
            {
                if (value.HasValue)
                {
                    double newValue = _coerceValue != null ? _coerceValue(value.Value) : value.Value;
                    Write(() => _model.CreateUpdateAction(newValue), () => _model.CurrentValue = newValue);
                }
            }
        }
    }

    internal sealed class IntegerViewModelAttribute : ViewModelAttributeBase, IIntegerViewModelAttribute
    {
        private readonly IIntegerAttribute _model;

        public IntegerViewModelAttribute(IIntegerAttribute model, IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label, bool readOnly)
            : base(model, attributeUpdater, parent, label, ViewModelAttributeOptions.None, readOnly)
        {
            _model = model;
        }

        public long Minimum => _model.Minimum;

        public long Maximum => _model.Maximum;

        public long? CurrentValue
        {
            get => _model.Available ? _model.CurrentValue : (long?)null;
            set
            {
                if (value.HasValue)
                {
                    Write(() => _model.CreateUpdateAction(value.Value), () => _model.CurrentValue = value.Value);
                }
            }
        }
    }

    internal sealed class StringViewModelAttribute : ViewModelAttributeBase, IStringViewModelAttribute
    {
        private readonly IStringAttribute _model;

        public StringViewModelAttribute(IStringAttribute model, IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label, StringControlType controlType, ViewModelAttributeOptions options, bool readOnly, string text)
            : base(model, attributeUpdater, parent, label, options, readOnly)
        {
            _model = model;
            ControlType = controlType;
            Text = text ?? string.Empty;
        }

        public StringControlType ControlType { get; }

        public string Text { get; }

        public string CurrentValue
        {
            get => _model.CurrentValue;
            set => Write(() => _model.CreateUpdateAction(value), () => _model.CurrentValue = value);
        }
    }

    internal sealed class EnumViewModelAttribute : ViewModelAttributeBase, IEnumViewModelAttribute
    {
        private readonly Func<IReadOnlyList<EnumChoice>> _getChoices;
        private readonly Func<object, UpdateAction> _createUpdateAction;

        public EnumViewModelAttribute(IAttribute model, IAttributeUpdateStrategy attributeUpdater, IGroupViewModelAttribute parent, string label, EnumControlType controlType, ViewModelAttributeOptions options, bool readOnly, Func<IReadOnlyList<EnumChoice>> getChoices, Func<object, UpdateAction> createUpdateAction)
            : base(model, attributeUpdater, parent, label, options, readOnly)
        {
            ControlType = controlType;
            _getChoices = getChoices;
            _createUpdateAction = createUpdateAction;
        }

        public EnumControlType ControlType { get; }

        public IReadOnlyList<string> ItemsSource => _getChoices().Select(choice => choice.Text).ToList();

        public string SelectedItem
        {
            get => ModelAttribute.CurrentValueAsString;
            set
            {
                var choice = _getChoices().FirstOrDefault(c => string.Equals(c.Text, value, StringComparison.Ordinal));
                if (choice == null)
                {
                    throw new ArgumentException($"{ModelAttribute.Name}: '{value}' is not offered.");
                }

                CurrentValue = choice.Value;
            }
        }

        public object CurrentValue
        {
            get => ModelAttribute.Value;
            set
            {
                var choice = _getChoices().FirstOrDefault(c => Equals(c.Value, value));
                if (choice == null || !choice.Enabled)
                {
                    throw new ArgumentException($"{ModelAttribute.Name}: '{value}' is not offered.");
                }

                Write(() => _createUpdateAction(choice.Value), () => ModelAttribute.Value = choice.Value);
            }
        }

        protected override void NotifyValueChanged()
        {
            base.NotifyValueChanged();
            NotifyPropertyChanged(nameof(SelectedItem));
            NotifyPropertyChanged(nameof(ItemsSource));
        }
    }

    /// <summary>A group (block, row, section) of view-model attributes.</summary>
    internal sealed class GroupViewModelAttribute : ViewModelAttributeBase, IGroupViewModelAttribute
    {
        public GroupViewModelAttribute(string kind, string label, IGroupViewModelAttribute parent, IAttributeUpdateStrategy attributeUpdater, object layoutInformation, object tierTwoInformation)
            : base(null, attributeUpdater, parent, label, ViewModelAttributeOptions.None, true)
        {
            Kind = kind;
            LayoutInformation = layoutInformation;
            TierTwoInformation = tierTwoInformation;
        }

        public string Kind { get; }

        public object LayoutInformation { get; }

        public object TierTwoInformation { get; }

        public IList<IViewModelAttribute> Items { get; } = new List<IViewModelAttribute>();

        public override string DisplayValue => $"{Kind} ({Items.Count} items)";
    }

    /// <summary>An item whose view the owner creates (through a visual factory).</summary>
    internal sealed class CustomVisualViewModelAttribute : ViewModelAttributeBase
    {
        public CustomVisualViewModelAttribute(object visualFactory, IGroupViewModelAttribute parent, IAttributeUpdateStrategy attributeUpdater)
            : base(null, attributeUpdater, parent, string.Empty, ViewModelAttributeOptions.None, true)
        {
            VisualFactory = visualFactory;
        }

        public object VisualFactory { get; }

        public override string DisplayValue => "(custom view)";
    }

    /// <summary>Keeps the open groups of a builder and the top-level list.</summary>
    internal sealed class ViewModelAttributeTree
    {
        private readonly List<IViewModelAttribute> _topLevel = new List<IViewModelAttribute>();
        private readonly Stack<GroupViewModelAttribute> _open = new Stack<GroupViewModelAttribute>();

        public ViewModelAttributeTree(IAttributeUpdateStrategy attributeUpdater)
        {
            AttributeUpdater = attributeUpdater;
        }

        public IAttributeUpdateStrategy AttributeUpdater { get; }

        public IGroupViewModelAttribute Current => _open.Count > 0 ? _open.Peek() : null;

        public IReadOnlyList<IViewModelAttribute> TopLevel => _topLevel;

        public void Add(IViewModelAttribute item)
        {
            if (item == null)
            {
                return;
            }

            if (_open.Count > 0)
            {
                _open.Peek().Items.Add(item);
            }
            else
            {
                _topLevel.Add(item);
            }
        }

        public IDisposable Open(string kind, string label, object layoutInformation, object tierTwoInformation)
        {
            var group = new GroupViewModelAttribute(kind, label, Current, AttributeUpdater, layoutInformation, tierTwoInformation);
            Add(group);
            _open.Push(group);
            return new Closer(this, group);
        }

        private sealed class Closer : IDisposable
        {
            private readonly ViewModelAttributeTree _tree;
            private readonly GroupViewModelAttribute _group;
            private bool _closed;

            public Closer(ViewModelAttributeTree tree, GroupViewModelAttribute group)
            {
                _tree = tree;
                _group = group;
            }

            public void Dispose()
            {
                if (_closed)
                {
                    return;
                }

                _closed = true;
                if (_tree._open.Count > 0 && ReferenceEquals(_tree._open.Peek(), _group))
                {
                    _tree._open.Pop();
                }
            }
        }
    }
}
