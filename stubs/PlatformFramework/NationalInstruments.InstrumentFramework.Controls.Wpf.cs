// Stand-in for the host framework's NationalInstruments.InstrumentFramework.Controls namespace (element part): the
// instrument panels' shared resources, the plot colour palette and the wrapper of a visual under the mouse.
using System;
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.InstrumentFramework.Controls
{
    /// <summary>The default plot colours, one per channel index, as colour strings ("#AARRGGBB").</summary>
    public static class PlotColors
    {
        private static readonly string[] _colors =
        {
            "#FFF5D738", // yellow
            "#FF3FC7F0", // cyan
            "#FFE66BD6", // magenta
            "#FF5CD65C", // green
            "#FFFF8C33", // orange
            "#FF8C8CFF", // violet
            "#FFFF5C5C", // red
            "#FFB3B3B3", // grey
        };

        /// <summary>The colour for a channel index; the palette repeats after eight channels.</summary>
        public static string GetPlotColorStringForIndex(int index)
        {
            int slot = index % _colors.Length;
            return _colors[slot < 0 ? slot + _colors.Length : slot];
        }
    }

    /// <summary>A visual of the host's panels, as the source of a routed event.</summary>
    public struct PlatformVisual
    {
        public PlatformVisual(FrameworkElement element)
        {
            AsFrameworkElement = element;
        }

        public FrameworkElement AsFrameworkElement { get; }
    }

    /// <summary>The styles and sizes the instrument panels share, by key.</summary>
    public static class InstrumentPanelsResources
    {
        public const string LeftmostCellStyle = "LeftmostCellStyle";
        public const string RightmostCellStyle = "RightmostCellStyle";

        private static readonly Lazy<ResourceDictionary> _instance = new Lazy<ResourceDictionary>(CreateResources);

        public static ResourceDictionary Instance => _instance.Value;

        private static ResourceDictionary CreateResources()
        {
            var resources = new ResourceDictionary();
            foreach (var key in new[] { LeftmostCellStyle, RightmostCellStyle, "TierTwoGroupLabelStyle", "TierTwoGroupSeparatorStyle" })
            {
                resources[key] = new Style(typeof(FrameworkElement));
            }

            var buttonStyle = new Style(typeof(Control));
            buttonStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(2)));
            resources["TierTwoButtonStyle"] = buttonStyle;
            var wideButtonStyle = new Style(typeof(Control), buttonStyle);
            wideButtonStyle.Setters.Add(new Setter(FrameworkElement.MinWidthProperty, 120.0));
            resources["TierTwoWideButtonStyle"] = wideButtonStyle;
            resources["AutoGridLength"] = GridLength.Auto;
            return resources;
        }
    }

    public static class WindowExtensions
    {
        /// <summary>Opens the window just below the given element.</summary>
        public static void AddPositionableWindowBehavior(this Window window, FrameworkElement anchor)
        {
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Loaded += (sender, e) =>
            {
                var position = anchor.PointToScreen(new Point(0, anchor.ActualHeight));
                window.Left = position.X;
                window.Top = position.Y;
            };
        }
    }
}
