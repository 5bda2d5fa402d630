/*
 * Keeps a scope graph's visible time window as a center time plus a span, and turns panning into
 * changes of that center. The center is read and written through a GraphPositionViewModel built
 * over the center-time attribute, while the span is read directly from its attribute. PanTo and
 * PanDifference begin a pan on the first real move and push each coerced center. EndPan closes the
 * pan and may ask the instrument for an update, so each run of PanTo calls should be finished with
 * EndPan.
 */
using System;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;

namespace NationalInstruments.InstrumentFramework.Scope.Internal
{
    internal sealed class TimeRange
    {
        private readonly IInstrumentViewModel _instrumentViewModel;
        private readonly GraphPositionViewModel _graphPositionViewModel;
        private readonly IDoubleAttribute _timeSpanAttribute;
        private readonly Func<bool> _viewportPanFinishedRequiresUpdateConfiguration;

        public TimeRange(
            InstrumentViewModel instrumentViewModel,
            IDoubleAttribute centerTimeAttribute,
            IDoubleAttribute timeSpanAttribute,
            Func<bool> viewportPanFinishedRequiresUpdateConfiguration)
        {
            Verifier.VerifyArgumentIsNotNull(instrumentViewModel, nameof(instrumentViewModel));
            Verifier.VerifyArgumentIsNotNull(centerTimeAttribute, nameof(centerTimeAttribute));
            Verifier.VerifyArgumentIsNotNull(timeSpanAttribute, nameof(timeSpanAttribute));
            Verifier.VerifyArgumentIsNotNull(viewportPanFinishedRequiresUpdateConfiguration, nameof(viewportPanFinishedRequiresUpdateConfiguration));

            _instrumentViewModel = instrumentViewModel;
            // The position model receives a constant-zero function and two identity functions in
            // place of value conversions.
            _graphPositionViewModel = new GraphPositionViewModel(
                instrumentViewModel,
                centerTimeAttribute,
                () => 0,
                value => value,
                value => value);
            _timeSpanAttribute = timeSpanAttribute;
            _viewportPanFinishedRequiresUpdateConfiguration = viewportPanFinishedRequiresUpdateConfiguration;
        }

        public bool IsPanning { get; private set; }

        public IRange Range
        {
            get
            {
                // The position is refreshed from the model first, so the range follows the
                // attribute's current value.
                _graphPositionViewModel.UpdatePositionFromModel();

                double center = _graphPositionViewModel.Position;
                double span = _timeSpanAttribute.CurrentValue;

                // A NaN center or span gives an empty range at zero rather than NaN bounds.
                if (double.IsNaN(center) || double.IsNaN(span))
                {
                    return new NationalInstruments.Controls.Range<double>(0, 0);
                }

                // For example, a center of 5 and a span of 2 give the range 4 to 6.
                return new NationalInstruments.Controls.Range<double>(center - (span / 2.0), center + (span / 2.0));
            }
        }

        public void EndPan()
        {
            // Without an active pan this does nothing, so a repeated EndPan won't run the
            // completed command twice.
            if (IsPanning)
            {
                _graphPositionViewModel.PositionChangeCompletedCommand.Execute(null);
                IsPanning = false;

                if (_viewportPanFinishedRequiresUpdateConfiguration())
                {
                    UpdateConfiguration();
                }
            }
        }

        public void PanTo(double newTimeCenterInSeconds)
        {
            // The target is clamped into the allowed position range.
            double coercedTimeCenterInSeconds = _graphPositionViewModel.PositionRange.CoerceWithinRange(newTimeCenterInSeconds);

            // A target that clamps to the current center, such as dragging past a limit, returns
            // before any started command runs.
            if (coercedTimeCenterInSeconds == _graphPositionViewModel.Position)
            {
                return;
            }

            // The started command runs once per pan, not on every move.
            if (!IsPanning)
            {
                _graphPositionViewModel.PositionChangeStartedCommand.Execute(null);
                IsPanning = true;
            }

            _graphPositionViewModel.Position = coercedTimeCenterInSeconds;
            _graphPositionViewModel.PositionChangedCommand.Execute(null);
        }

        public void PanDifference(double timeChangeInSeconds)
        {
            // For example, a center of 3 with a change of -0.5 calls PanTo(2.5), which is still
            // clamped.
            PanTo(_graphPositionViewModel.Position + timeChangeInSeconds);
        }

        private void UpdateConfiguration()
        {
            // The action itself does nothing; the ReconfigureOnRun behavior carries the request.
            var updateAction = new UpdateAction(
                () => { },
                UpdateBehavior.ReconfigureOnRun);

            _instrumentViewModel.Instrument.UpdateHardwareWithAction(updateAction);
        }
    }
}
