/*
 * Checks each view's XAML bindings against its view model type by reflection, without loading WPF.
 * The theory loads the XAML from the source tree and hands the root element to Check. Check walks
 * the element tree recursively, carrying the current data-context type and the item type set by
 * the nearest ItemsSource. Resolve follows a binding path one property at a time, asserting that
 * each step exists, and returns the type of the last step.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using NationalInstruments.InstrumentFramework.Scope.Internal;
using NationalInstruments.InstrumentFramework.Scope.Triggers.Internal;
using Xunit;

namespace Scope.Tests
{
    /// <summary>The views cannot be shown here (WPF): each view's bindings must name members of the view model its code-behind sets as DataContext.</summary>
    public class ViewBindingsTests
    {
        /// <summary>
        /// The test output folder lies five levels below the repository root, so this path depends
        /// on that build layout.
        /// </summary>
        private static readonly string SourceDirectory = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../src"));

        [Theory]
        [InlineData("Internal/VisualizationView.xaml", typeof(VisualizationViewModel))]
        [InlineData("Internal/CustomHeaderView.xaml", typeof(CustomHeaderViewModel))]
        [InlineData("Internal/ItemPickerView.xaml", typeof(ItemPickerViewModel))]
        [InlineData("Internal/MeasurementsConfigurationView.xaml", typeof(MeasurementsConfigurationViewModel))]
        [InlineData("Internal/NewMathChannelDialog.xaml", typeof(NewMathChannelDialogViewModel))]
        [InlineData("Triggers/Internal/TriggerHeaderView.xaml", typeof(TriggerHeaderViewModel))]
        [InlineData("Triggers/Internal/TriggerStateIndicator.xaml", typeof(TriggerStateIndicatorViewModel))]
        public void BindingsNameMembersOfTheViewModel(string view, Type viewModel)
        {
            Check(XDocument.Load(Path.Combine(SourceDirectory, view)).Root, viewModel, null);
        }

        // A DataContext binding sets the context of the element and its children; an item template binds to the items of ItemsSource.
        private static void Check(XElement element, Type context, Type items)
        {
            // Only a plain DataContext attribute is seen; the attribute's binding path gives the
            // new context type.
            var dataContext = element.Attribute("DataContext");
            if (dataContext != null)
            {
                context = Resolve(context, dataContext.Value);
            }

            // Only attribute values starting with "{Binding" are checked; other markup extensions
            // pass unchecked.
            foreach (var binding in element.Attributes().Where(attribute => attribute.Name != "DataContext" && attribute.Value.StartsWith("{Binding", StringComparison.Ordinal)))
            {
                var type = Resolve(context, binding.Value);
                if (binding.Name.LocalName == "ItemsSource")
                {
                    // The item type is T of the first IEnumerable<T> among the bound type's
                    // interfaces and the type itself; First throws if the bound type has none.
                    items = type.GetInterfaces().Append(type).First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IEnumerable<>)).GetGenericArguments()[0];
                }
            }

            foreach (var child in element.Elements())
            {
                // A child named "*.ItemTemplate" binds to the items, and every other child keeps
                // the current context; the item type is passed down to all of them.
                Check(child, child.Name.LocalName.EndsWith(".ItemTemplate", StringComparison.Ordinal) ? items : context, items);
            }
        }

        private static Type Resolve(Type context, string binding)
        {
            // "{Binding Path=Trigger.Level}" becomes "Trigger.Level", which is then split at dots.
            var path = binding.Trim('{', '}').Replace("Binding", string.Empty).Replace("Path=", string.Empty).Trim();
            foreach (var name in path.Split('.'))
            {
                // Interfaces are searched as well because GetProperty on an interface type does
                // not find properties declared on the interfaces it inherits.
                var property = context.GetInterfaces().Append(context).Select(type => type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance)).FirstOrDefault(found => found != null);
                Assert.True(property != null, $"{context.Name} has no {name} ({binding})");
                context = property.PropertyType;
            }

            return context;
        }
    }
}
