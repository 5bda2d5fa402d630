// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Controls.Menu namespace (view-model part):
// menu items, the menu builder and factory, the instrument's context menu provider and the attached property that
// gives an element its context menu service.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace NationalInstruments.InstrumentFramework.Controls.Menu
{
    /// <summary>A context menu entry: a command with a header, a group of entries, or a separator.
    /// Entries are ordered by <see cref="Weight"/>.</summary>
    public interface IMenuItem
    {
        string Header { get; }

        ICommand Command { get; }

        object CommandParameter { get; }

        object Icon { get; }

        double Weight { get; }

        bool IsSeparator { get; }

        IList<IMenuItem> Children { get; }
    }

    /// <summary>Collects menu items; items added inside a group go under that group.</summary>
    public interface IMenuBuilder
    {
        void AddMenu(IMenuItem menuItem);

        /// <summary>Adds the group item; items added until the result is disposed become its children.</summary>
        IDisposable AddMenuGroup(IMenuItem groupItem);
    }

    public class MenuBuilder : IMenuBuilder
    {
        private readonly List<IMenuItem> _menuItems = new List<IMenuItem>();
        private readonly Stack<IMenuItem> _openGroups = new Stack<IMenuItem>();

        /// <summary>The top-level items, ordered by weight (equal weights keep the order they were added in).</summary>
        public IEnumerable<IMenuItem> MenuItems => _menuItems.OrderBy(item => item.Weight).ToList();

        public void AddMenu(IMenuItem menuItem)
        {
            Verifier.VerifyArgumentIsNotNull(menuItem, nameof(menuItem));
            if (_openGroups.Count > 0)
            {
                _openGroups.Peek().Children.Add(menuItem);
            }
            else
            {
                _menuItems.Add(menuItem);
            }
        }

        public IDisposable AddMenuGroup(IMenuItem groupItem)
        {
            AddMenu(groupItem);
            _openGroups.Push(groupItem);
            return new GroupScope(this, groupItem);
        }

        /// <summary>Merges two item lists into one ordered by weight.</summary>
        public static IEnumerable<IMenuItem> MergeMenuLists(IEnumerable<IMenuItem> first, IEnumerable<IMenuItem> second)
        {
            IEnumerable<IMenuItem> items = (first ?? Enumerable.Empty<IMenuItem>()).Concat(second ?? Enumerable.Empty<IMenuItem>());
            return items.OrderBy(item => item.Weight).ToList();
        }

        private sealed class GroupScope : IDisposable
        {
            private readonly MenuBuilder _builder;
            private readonly IMenuItem _group;
            private bool _disposed;

            public GroupScope(MenuBuilder builder, IMenuItem group)
            {
                _builder = builder;
                _group = group;
            }

            public void Dispose()
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                if (_builder._openGroups.Count > 0 && ReferenceEquals(_builder._openGroups.Peek(), _group))
                {
                    _builder._openGroups.Pop();
                }
            }
        }
    }

    public static class MenuItemFactory
    {
        public static IMenuItem CreateMenuItem(ICommand command, string header, double weight)
        {
            return new MenuItemModel(header, command, null, null, weight, false);
        }

        public static IMenuItem CreateMenuItem(ICommand command, string header, double weight, object commandParameter)
        {
            return new MenuItemModel(header, command, commandParameter, null, weight, false);
        }

        public static IMenuItem CreateMenuItem(ICommand command, object icon, string header, double weight)
        {
            return new MenuItemModel(header, command, null, icon, weight, false);
        }

        /// <summary>A group header, with no command of its own.</summary>
        public static IMenuItem CreateMenuItem(string header, double weight)
        {
            return new MenuItemModel(header, null, null, null, weight, false);
        }

        public static IMenuItem CreateSeparator(double weight)
        {
            return new MenuItemModel(null, null, null, null, weight, true);
        }

        private sealed class MenuItemModel : IMenuItem
        {
            public MenuItemModel(string header, ICommand command, object commandParameter, object icon, double weight, bool isSeparator)
            {
                Header = header;
                Command = command;
                CommandParameter = commandParameter;
                Icon = icon;
                Weight = weight;
                IsSeparator = isSeparator;
            }

            public string Header { get; }

            public ICommand Command { get; }

            public object CommandParameter { get; }

            public object Icon { get; }

            public double Weight { get; }

            public bool IsSeparator { get; }

            public IList<IMenuItem> Children { get; } = new List<IMenuItem>();

            public override string ToString() => IsSeparator ? "----" : Header;
        }
    }

    /// <summary>Gives the instrument-wide context menu items (those the instrument view model collects).</summary>
    public class ContextMenuProvider
    {
        private readonly Func<IEnumerable<IMenuItem>> _collectMenuItems;

        public ContextMenuProvider(Func<IEnumerable<IMenuItem>> collectMenuItems)
        {
            _collectMenuItems = collectMenuItems ?? throw new ArgumentNullException(nameof(collectMenuItems));
        }

        public IEnumerable<IMenuItem> GetContextMenuItems()
        {
            return (_collectMenuItems() ?? Enumerable.Empty<IMenuItem>()).OrderBy(item => item.Weight).ToList();
        }
    }

    /// <summary>The attached property through which an element names the service that builds its context menu.</summary>
    public static class ContextMenuServiceExtensions
    {
        public static readonly DependencyProperty ContextMenuServiceProperty = DependencyProperty.RegisterAttached(
            "ContextMenuService",
            typeof(ContextMenuService),
            typeof(ContextMenuServiceExtensions),
            new PropertyMetadata(null));
    }
}
