/*
 * Converts a resource name into a WPF ControlTemplate for one-way binding by looking the name up
 * in the shared ScopeResources instance.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using NationalInstruments.InstrumentFramework.Scope.Internal;

namespace NationalInstruments.InstrumentFramework.Scope.Resources
{
    internal sealed partial class ResourceNameToControlTemplateConverter : IValueConverter
    {
        /// <summary>
        /// A non-string value, or a resource that is not a ControlTemplate, gives null instead of
        /// throwing.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is string name ? ScopeResources.Instance[name] as System.Windows.Controls.ControlTemplate : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
