// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Controls namespace: help identifiers attached to WPF elements.
using System.Windows;

namespace NationalInstruments.InstrumentFramework.Controls
{
    public static class HelpSourceExtensions
    {
        public static readonly DependencyProperty HelpSourceIdProperty =
            DependencyProperty.RegisterAttached("HelpSourceId", typeof(string), typeof(HelpSourceExtensions), new PropertyMetadata(null));

        /// <summary>Attaches a help identifier to the element and returns the element.</summary>
        public static T SetHelpSourceId<T>(this T element, string helpSourceId)
            where T : DependencyObject
        {
            element.SetValue(HelpSourceIdProperty, helpSourceId);
            return element;
        }
    }
}
