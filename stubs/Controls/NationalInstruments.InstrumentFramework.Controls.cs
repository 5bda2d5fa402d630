// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Controls namespace (controls assembly
// part): the graph position renderer and the instrument panel check box the plug-in's XAML names.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace NationalInstruments.InstrumentFramework.Controls
{
    /// <summary>When an instrument panel control is shown.</summary>
    public enum VisibilityMode
    {
        Always,
        FocusedWidget,
    }

    /// <summary>Draws a position (cursor, trigger position) as a line across a graph's plot area; a child of the graph.</summary>
    public class GraphPositionRenderer : FrameworkElement
    {
    }

    /// <summary>A check box bound to a boolean view model attribute: checking it sets the attribute's value.</summary>
    public class InstrumentPanelCheckBox : CheckBox
    {
        public static readonly DependencyProperty AttributeViewModelProperty = DependencyProperty.Register(
            nameof(AttributeViewModel),
            typeof(IBooleanViewModelAttribute),
            typeof(InstrumentPanelCheckBox),
            new PropertyMetadata(null, OnAttributeViewModelChanged));

        public static readonly DependencyProperty VisibilityModeProperty = DependencyProperty.Register(
            nameof(VisibilityMode), typeof(VisibilityMode), typeof(InstrumentPanelCheckBox), new PropertyMetadata(VisibilityMode.Always));

        public IBooleanViewModelAttribute AttributeViewModel
        {
            get { return (IBooleanViewModelAttribute)GetValue(AttributeViewModelProperty); }
            set { SetValue(AttributeViewModelProperty, value); }
        }

        public VisibilityMode VisibilityMode
        {
            get { return (VisibilityMode)GetValue(VisibilityModeProperty); }
            set { SetValue(VisibilityModeProperty, value); }
        }

        private static void OnAttributeViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var checkBox = (InstrumentPanelCheckBox)d;
            if (e.NewValue == null)
            {
                BindingOperations.ClearBinding(checkBox, IsCheckedProperty);
                return;
            }

            checkBox.SetBinding(IsCheckedProperty, new Binding("CurrentValue") { Source = e.NewValue, Mode = BindingMode.TwoWay });
        }
    }
}
