using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.InstrumentFramework.Controls.Handles;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    /// <summary>
    /// The graph of the visualization: turns mouse input on the plot area into the pan and zoom
    /// routed events of the host's graph (drag, click, double click, wheel), which the view hands to
    /// its view models.
    /// </summary>
    internal class PanZoomGraph : Graph
    {
        /// <summary>
        /// A press followed by less movement than this, in pixels, is a click rather than a pan.
        /// </summary>
        private const double MinimumPanDistance = 3.0;

        private Point _lastPosition;
        private bool _isPressed;
        private bool _isPanning;

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            RaiseEvent(new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) { RoutedEvent = MouseWheelZoomEvent, Source = this });
            e.Handled = true;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            var position = e.GetPosition(this);
            if (e.ClickCount == 2)
            {
                RaiseClickEvent(MouseDoubleClickPanZoomEvent, e.ChangedButton, position);
                e.Handled = true;
                return;
            }

            if (e.ChangedButton == MouseButton.Left)
            {
                _lastPosition = position;
                _isPressed = true;
                _isPanning = false;
                CaptureMouse();
                e.Handled = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!_isPressed)
            {
                return;
            }

            var position = e.GetPosition(this);
            var change = position - _lastPosition;
            if (!_isPanning && Math.Max(Math.Abs(change.X), Math.Abs(change.Y)) < MinimumPanDistance)
            {
                return;
            }

            // The pan reports the movement since the last event, along the direction that moved most.
            _isPanning = true;
            _lastPosition = position;
            var plotAreaSize = GetPlotAreaSize();
            var args = Math.Abs(change.X) >= Math.Abs(change.Y)
                ? new PanRoutedEventArgs(MouseDownPanEvent, this, PanDirection.Horizontal, change.X, plotAreaSize.Width, null)
                : new PanRoutedEventArgs(MouseDownPanEvent, this, PanDirection.Vertical, change.Y, plotAreaSize.Height, null);
            RaiseEvent(args);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (!_isPressed || e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            _isPressed = false;
            ReleaseMouseCapture();
            if (_isPanning)
            {
                _isPanning = false;
                RaiseEvent(new RoutedEventArgs(PanningCompleteEvent, this));
            }
            else
            {
                RaiseClickEvent(MouseSingleClickPanZoomEvent, e.ChangedButton, e.GetPosition(this));
            }

            e.Handled = true;
        }

        private void RaiseClickEvent(RoutedEvent routedEvent, MouseButton mouseButton, Point position)
        {
            RaiseEvent(new MouseClickPanZoomRoutedEventArgs(routedEvent, this, mouseButton, position.X, GetPlotAreaSize().Width, Enumerable.Empty<PannableItemImmutableInformation>()));
        }
    }
}
