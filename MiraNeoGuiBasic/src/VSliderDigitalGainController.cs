/*
 * Draws a vertical slider for a colour gain and turns vertical drags into integer gain values on a
 * fixed scale of STEPS units. Gain 0 sits at the runner area's end, and each unit moves the runner
 * one step toward the area's begin. The class supplies its own vertical main line, runner, tick
 * and label shapes, placing the runner right of the line at OFFSET and sizing it to the text
 * "999". Recompute draws from the gain unless a drag is under way, when the cached pointer
 * position is used. Mouse up clears the selection and refreshes, snapping the runner back to the
 * stored gain.
 */
using MiraNeoParameters;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using System.Windows.Media;

namespace MiraNeoGuiBasic
{
    public class VSliderDigitalGainController : SliderBaseController
    {
        #region MV

        /// <summary>
        /// This is the number of gain steps spanning the runner area. Recompute and
        /// UpdateColorGainValue both divide by it, so the two mappings agree.
        /// </summary>
        private static int STEPS = 60;
        /// <summary>
        /// This is the horizontal gap between the vertical line and the runner. The tick line spans
        /// it.
        /// </summary>
        private static float OFFSET = 6;

        protected ColorGainItem colorGain;
        protected double _positionColorGain;

        protected enum SelectedPartEnum { None, DigitalGain };

        protected bool _bInteraction = false;

        protected bool _bUpdate { get { return _selectedPart != SelectedPartEnum.None; } }

        protected Rect _hitAreaColorGain;

        protected SelectedPartEnum _selectedPart;
        #endregion MV

        #region Init

        public VSliderDigitalGainController(ColorGainItem colorItem)
        {
            colorGain = colorItem;   

            // Only parameter changes redraw this slider; no enabled event is subscribed.
            colorGain.ParameterChangedEvent += Refresh;

            Refresh();

            _viewModel.MouseHoverMoveEvent += ViewModel_MouseHoverMoveEvent;
            _viewModel.MouseDownEvent += ViewModel_MouseDownEvent;
            _viewModel.MouseUpEvent += ViewModel_MouseUpEvent;
            _viewModel.MousePressedMoveEvent += ViewModel_MousePressedMoveEvent;
            _viewModel.MousePressedDeltaEvent += ViewModel_MousePressedDeltaEvent;

            // The runner is sized to fit three characters of label text as measured by
            // MaxTextSize.
            Size s = MaxTextSize("999");
            _RunnerSize = s;

        }
        #endregion Init
        #region Overrides
        protected override SliderContainer Recompute()
        {
            SliderContainer container = new SliderContainer();
            container.Lines = new List<LineObject>();
            container.Labels = new List<LabelObject>();
            container.Runners = new List<RunnerObject>();

            container.Lines.Add(CreateMainLine());

            int RangeCount = STEPS;

            double PositionGainText;

            string GainText;

            // There is no empty-range case here, so interaction is always on.
            _bInteraction = true;
            double step = _RunnerAreaSize / RangeCount;

            // Dividing by STEPS rather than STEPS minus one puts gain STEPS exactly at the area's
            // begin. For example, a 300 px area gives step 5, so gain 12 sits 60 px above the area
            // end.
            PositionGainText = _RunnerAreaEnd-colorGain.Gain * step;

            GainText = colorGain.ToString();

            if (_bUpdate)
            {
                PositionGainText = _positionColorGain;
            }
            else
            {
                _positionColorGain = PositionGainText;
            }

            RunnerObject ro = CreateRunnerColorGain(PositionGainText);
            container.Lines.Add(CreateBubbleColorGain(PositionGainText));

            // The hit area is the runner's drawn rectangle, with its top-left corner at the
            // runner's Pos.
            _hitAreaColorGain = new Rect(ro.Pos, new Size(ro.Width, ro.Height));

            container.Runners.Add(ro);
            container.Labels.Add(CreateLabel(GainText, ro));

            return container;
        }
        #endregion Overrides

        #region Create pictograms
        protected LineObject CreateMainLine()
        {
            return new LineObject()
            {
                From = new Point(0, _RunnerAreaBegin),
                To = new Point(0, _RunnerAreaEnd),
                LineColor = _ControlColor,
                Thickness = 2
            };
        }


        protected RunnerObject CreateRunnerColorGain(double position)
        {
            return new RunnerObject()
            {
                Pos = new Point(OFFSET, position - _RunnerSize.Height / 2),
                Width = _RunnerSize.Width,
                Height = _RunnerSize.Height,
                FillColor = Brushes.White,
                RadiusX = 6.5,
                RadiusY = 6.5
            };
        }

        /// <summary>
        /// This draws a short horizontal tick from the main line to the runner at the position's
        /// height.
        /// </summary>
        protected LineObject CreateBubbleColorGain(double position)
        {
            double step = position;

            return new LineObject()
            {
                From = new Point(0, step),
                To = new Point(OFFSET, step),
                LineColor = _ControlColor,
                Thickness = 3
            };
        }

        /// <summary>
        /// The label shares the runner's top-left corner and width, so the text is drawn inside the
        /// runner.
        /// </summary>
        protected LabelObject CreateLabel(string text, RunnerObject ro)
        {
            return new LabelObject()
            {
                Pos= ro.Pos,
                FontColor =Brushes.Black,
                FontWeight= _FontWeight,
                FontSize=_FontSize,
                Text = text,
                Width= _RunnerSize.Width
            };
        }
        #endregion Create pictograms

        #region EventsHandlers

        private void ViewModel_MouseHoverMoveEvent(Point pos)
        {
            if (_bInteraction == false)
            {
                _viewModel.CursorView = Cursors.Arrow;
                return;
            }

            if (_hitAreaColorGain.Contains(pos))
                _viewModel.CursorView = Cursors.SizeAll;
            else
                _viewModel.CursorView = Cursors.Arrow;


        }

        private void ViewModel_MouseDownEvent(Point pos)
        {
            if (_bInteraction == false)
                return;

            _selectedPart = SelectedPartEnum.None;

            if (_hitAreaColorGain.Contains(pos))
            {
                _selectedPart = SelectedPartEnum.DigitalGain;
                return;
            }
        }
        private void ViewModel_MouseUpEvent(Point pos)
        {
            _selectedPart = SelectedPartEnum.None;
            Refresh();
        }

        private void ViewModel_MousePressedMoveEvent(Point pos)
        {
            if (_bInteraction == false)
                return;

            if (_selectedPart == SelectedPartEnum.None)
                return;

            // Only Y matters for this vertical slider. The view model raises this handler before
            // the delta handler on each pressed move.
            double y = KeepInRange(pos.Y, _RunnerAreaBegin, _RunnerAreaEnd);

            if (_selectedPart == SelectedPartEnum.DigitalGain)
            {
                _positionColorGain = y;
                UpdateColorGainValue();
                Refresh();

            }
        }

        private void ViewModel_MousePressedDeltaEvent(Vector delta)
        {
            if (_bInteraction == false)
                return;

            if (_selectedPart == SelectedPartEnum.None)
                return;

            double d = delta.Y;

            if (_selectedPart == SelectedPartEnum.DigitalGain)
            {
                // The delta is added to the cached position and clamped to the area before the
                // gain is recomputed.
                _positionColorGain += d;
                _positionColorGain = KeepInRange(_positionColorGain, _RunnerAreaBegin, _RunnerAreaEnd);
                UpdateColorGainValue();
            }

            Refresh();
        }


        #endregion EventsHandlers

        #region Helpers
        protected void UpdateColorGainValue()
        {
            double step = _RunnerAreaSize / STEPS;
            // Distance up from the area end is divided by step and rounded. For example, step 5
            // and a runner 62 px above the end give 12.4, which rounds to 12.
            int newValue = (int)Math.Round((_RunnerAreaEnd - _positionColorGain) / step);
            colorGain.SetNewValue(newValue);
        }
        #endregion Helpers
    }
}
