// Stand-in for the host framework's NationalInstruments.Controls namespace (graph and element part): the graph axis,
// graticule division modes, numeric text box interaction modes, the averaging control view, plot renderer helpers and
// render target options. Also maps the host's controls XAML namespace onto NationalInstruments.Controls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using NationalInstruments.Controls.Data;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.Core;

[assembly: XmlnsDefinition("http://schemas.ni.com/controls/2009/xaml/presentation", "NationalInstruments.Controls")]
[assembly: XmlnsPrefix("http://schemas.ni.com/controls/2009/xaml/presentation", "ni")]

namespace NationalInstruments.Controls
{
    /// <summary>How a numeric text box lets the user change its value.</summary>
    [Flags]
    public enum NumericTextBoxInteractionModes
    {
        None = 0,
        ArrowKeys = 1,
        ButtonClicks = 2,
        TextInput = 4,
        NudgeButtons = 8,
        AutoIncrementOnCommit = 16,
        EditSendBackSelect = 32,
        MouseAndKeyboard = ArrowKeys | ButtonClicks | TextInput,
        AutoIncrementAndText = AutoIncrementOnCommit | NudgeButtons | TextInput,
    }

    /// <summary>Graticule divisions: the given number of divisions, bounded by one more gridline.</summary>
    public class GraticuleRangeDivisionsMode : RangeDivisionsMode
    {
        public GraticuleRangeDivisionsMode(double divisions)
            : base(divisions + 1)
        {
            if (double.IsNaN(divisions) || divisions < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(divisions));
            }

            Divisions = divisions;
        }

        public double Divisions { get; }
    }

    /// <summary>The major divisions (gridlines and labels) of an axis.</summary>
    public class AxisDivisions
    {
        private RangeDivisionsMode _mode = RangeDivisionsMode.Auto;

        /// <summary>The division mode; null stands for automatic divisions.</summary>
        public RangeDivisionsMode Mode
        {
            get { return _mode; }
            set { _mode = value ?? RangeDivisionsMode.Auto; }
        }
    }

    /// <summary>An axis of a graph over double values.</summary>
    public class AxisDouble : FrameworkElement
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            nameof(Orientation), typeof(Orientation), typeof(AxisDouble), new PropertyMetadata(Orientation.Horizontal));

        public static readonly DependencyProperty RangeProperty = DependencyProperty.Register(
            nameof(Range), typeof(Range<double>), typeof(AxisDouble));

        public static readonly DependencyProperty AdjusterProperty = DependencyProperty.Register(
            nameof(Adjuster), typeof(RangeAdjuster), typeof(AxisDouble));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public Range<double> Range
        {
            get { return (Range<double>)GetValue(RangeProperty); }
            set { SetValue(RangeProperty, value); }
        }

        public RangeAdjuster Adjuster
        {
            get { return (RangeAdjuster)GetValue(AdjusterProperty); }
            set { SetValue(AdjusterProperty, value); }
        }

        public AxisDivisions MajorDivisions { get; } = new AxisDivisions();
    }

    /// <summary>The view of an averaging control; its data context is the averaging view model.</summary>
    public class AveragingControlView : UserControl
    {
        public AveragingControlView(IAveragingControlViewModel viewModel)
        {
            Verifier.VerifyArgumentIsNotNull(viewModel, nameof(viewModel));
            DataContext = viewModel;
        }
    }

    public static class PlotRendererUtilities
    {
        public static PlotRenderer CreateLinePlotRenderer(Brush stroke, int strokeThickness)
        {
            return new LinePlotRenderer { Stroke = stroke, StrokeThickness = strokeThickness };
        }

        /// <summary>Creates a line renderer from a colour string such as "#FF00FF00" or "Red".</summary>
        public static PlotRenderer CreateLinePlotRenderer(string color, int strokeThickness)
        {
            Verifier.VerifyArgumentIsNotNullOrEmpty(color, nameof(color));
            var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            return CreateLinePlotRenderer(brush, strokeThickness);
        }
    }

    /// <summary>The drawing settings a renderer hands to its render target; a bound setting is read from the
    /// owner's dependency property each time it is asked for.</summary>
    public sealed class RenderTargetOptions : IDisposable
    {
        private readonly object _owner;
        private readonly List<RenderTargetOption> _options;

        public RenderTargetOptions(object owner, params RenderTargetOption[] options)
        {
            Verifier.VerifyArgumentIsNotNull(owner, nameof(owner));
            Verifier.VerifyArgumentIsNotNull(options, nameof(options));
            _owner = owner;
            _options = options.ToList();
        }

        public bool TryGetValue(RenderTargetOptionsProperty property, out object value)
        {
            var option = _options.LastOrDefault(o => o.Property == property);
            if (option == null)
            {
                value = null;
                return false;
            }

            value = option.Source != null && _owner is DependencyObject dependencyObject
                ? dependencyObject.GetValue(option.Source)
                : option.Value;
            return true;
        }

        public void Dispose()
        {
            _options.Clear();
        }
    }
}
