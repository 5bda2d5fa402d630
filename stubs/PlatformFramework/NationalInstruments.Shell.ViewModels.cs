// Stand-in for the host framework's NationalInstruments.Shell namespace (view-model part): the attribute observer,
// the builder of a tier-two window's attribute list and its delegate, the string control kinds, and the
// user-addable state of a document type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using NationalInstruments.InstrumentFramework;
using NationalInstruments.InstrumentFramework.Converters;

namespace NationalInstruments.Shell
{
    /// <summary>Told which attributes of an instrument changed.</summary>
    public interface IInstrumentAttributeObserver
    {
        void OnChangeAttributes(IInstrument instrument, IReadOnlyCollection<IAttribute> attributes);
    }

    /// <summary>Builds the view-model attributes a tier-two window shows.</summary>
    public delegate IEnumerable<IViewModelAttribute> ViewModelAttributeListCreatorDelegate();

    /// <summary>How a string attribute is shown.</summary>
    public enum StringControlType
    {
        TextBox,
        Label,
    }

    /// <summary>Whether users may add a document of a type.</summary>
    public enum UserAddableState
    {
        NotUserAddable,
        UserAddable,
    }

    /// <summary>
    /// Builds the view-model attributes of a tier-two window: items and custom visuals, grouped under headed groups.
    /// </summary>
    public class TierTwoViewModelAttributeBuilder : ITierTwoViewModelAttributeBuilder
    {
        private readonly List<IViewModelAttribute> _viewModelAttributes = new List<IViewModelAttribute>();
        private readonly Stack<TierTwoGroup> _openGroups = new Stack<TierTwoGroup>();

        public TierTwoViewModelAttributeBuilder(IInstrument instrument)
        {
            Verifier.VerifyArgumentIsNotNull(instrument, nameof(instrument));
            Instrument = instrument;
        }

        public IInstrument Instrument { get; }

        /// <summary>What the attributes' view models write their changes through (the instrument).</summary>
        public IAttributeUpdateStrategy AttributeUpdater => Instrument;

        /// <summary>The group items are added to now (null outside any group).</summary>
        public IGroupViewModelAttribute Parent => _openGroups.Count > 0 ? _openGroups.Peek() : null;

        /// <summary>The top-level view-model attributes: groups, and items added outside a group.</summary>
        public IEnumerable<IViewModelAttribute> ViewModelAttributes => _viewModelAttributes.ToList();

        /// <summary>Opens a group; items added until the result is disposed go into it.</summary>
        public IDisposable AddGroup(string label)
        {
            var group = new TierTwoGroup(label, Parent);
            Add(group);
            _openGroups.Push(group);
            return new GroupScope(this, group);
        }

        public void AddItem(IViewModelAttribute viewModelAttribute)
        {
            if (viewModelAttribute != null)
            {
                Add(viewModelAttribute);
            }
        }

        public void AddCustomItem(VisualFactory visualFactory)
        {
            if (visualFactory != null)
            {
                Add(new CustomItem(visualFactory, null, Parent));
            }
        }

        public void AddCustomItem(VisualFactory visualFactory, GridLength height)
        {
            if (visualFactory != null)
            {
                Add(new CustomItem(visualFactory, height, Parent));
            }
        }

        /// <summary>A value item with the boolean that switches it to manual; the value is edited only while the boolean is true.</summary>
        public void AddAutoInvertedBooleanCompositeItem(IViewModelAttribute valueViewModelAttribute, IBooleanAttribute manualAttribute)
        {
            if (valueViewModelAttribute != null)
            {
                Add(new AutoInvertedBooleanCompositeItem(valueViewModelAttribute, manualAttribute, Parent));
            }
        }

        private void Add(IViewModelAttribute item)
        {
            if (_openGroups.Count > 0)
            {
                _openGroups.Peek().Items.Add(item);
            }
            else
            {
                _viewModelAttributes.Add(item);
            }
        }

        private sealed class GroupScope : IDisposable
        {
            private readonly TierTwoViewModelAttributeBuilder _builder;
            private readonly TierTwoGroup _group;
            private bool _disposed;

            public GroupScope(TierTwoViewModelAttributeBuilder builder, TierTwoGroup group)
            {
                _builder = builder;
                _group = group;
            }

            public void Dispose()
            {
                if (!_disposed && _builder._openGroups.Count > 0 && ReferenceEquals(_builder._openGroups.Peek(), _group))
                {
                    _builder._openGroups.Pop();
                }

                _disposed = true;
            }
        }

        /// <summary>A headed group of items.</summary>
        private sealed class TierTwoGroup : IGroupViewModelAttribute
        {
            public TierTwoGroup(string label, IGroupViewModelAttribute parent)
            {
                Label = label ?? string.Empty;
                Parent = parent;
            }

            public string Label { get; }

            public IGroupViewModelAttribute Parent { get; }

            public IList<IViewModelAttribute> Items { get; } = new List<IViewModelAttribute>();

            public IEnumerable<IViewModelAttributeActionList> CreateViewModelAttributeActionLists()
            {
                return Items.SelectMany(item => item.CreateViewModelAttributeActionLists()).ToList();
            }
        }

        /// <summary>A visual the plug-in builds itself, created when the window shows it.</summary>
        private sealed class CustomItem : IViewModelAttribute
        {
            public CustomItem(VisualFactory visualFactory, object height, IGroupViewModelAttribute parent)
            {
                VisualFactory = visualFactory;
                Height = height;
                Parent = parent;
            }

            public VisualFactory VisualFactory { get; }

            /// <summary>The row height (a GridLength), or null for automatic.</summary>
            public object Height { get; }

            public IGroupViewModelAttribute Parent { get; }

            public IEnumerable<IViewModelAttributeActionList> CreateViewModelAttributeActionLists()
            {
                return Enumerable.Empty<IViewModelAttributeActionList>();
            }
        }

        private sealed class AutoInvertedBooleanCompositeItem : IViewModelAttribute
        {
            public AutoInvertedBooleanCompositeItem(IViewModelAttribute value, IBooleanAttribute manual, IGroupViewModelAttribute parent)
            {
                Value = value;
                Manual = manual;
                Parent = parent;
            }

            public IViewModelAttribute Value { get; }

            /// <summary>Shown inverted, as "auto": the value is computed while it is false.</summary>
            public IBooleanAttribute Manual { get; }

            public IGroupViewModelAttribute Parent { get; }

            public IEnumerable<IViewModelAttributeActionList> CreateViewModelAttributeActionLists()
            {
                return Value.CreateViewModelAttributeActionLists();
            }
        }
    }
}
