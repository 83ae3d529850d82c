/*
 * Draws a horizontal range slider whose two runners mark the begin and end indices of a gate, and
 * turns mouse drags back into index changes on the two items. Recompute maps both indices to pixel
 * positions, builds the line, runner and label shapes, and stores the hit rectangles that the
 * mouse handlers test. Between a mouse down on a part and the next mouse up, the cached pixel
 * positions replace the index-derived ones, so runners follow the pointer instead of snapping to
 * steps. Dragging one runner updates its own item and moves the other item's limit. Dragging the
 * bar between them shifts both runners by the mouse delta.
 */
using MiraNeoParameters;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace MiraNeoGuiBasic
{
    public class SliderGateController : SliderBaseController
    {
        #region MV
        protected GateBeginIndexItem _gateBegin;
        protected GateEndIndexItem _gateEnd;

        /// <summary>
        /// These are the runner pixel positions. When nothing is selected, Recompute copies them
        /// from the indices. While a part is dragged, the mouse writes them directly.
        /// </summary>
        protected double _positionGateBegin;
        protected double _positionGateEnd;

        protected enum SelectedPartEnum { None, GateBegin, GateEnd, Gate };

        /// <summary>
        /// This is false when the items report an empty range. While it is false, mouse down and
        /// drag do nothing and hover shows the arrow cursor.
        /// </summary>
        protected bool _bInteraction = false;

        /// <summary>
        /// This is true only between a mouse down on a runner or the bar and the next mouse up.
        /// Recompute checks it to keep the dragged positions.
        /// </summary>
        protected bool _bUpdate { get { return _selectedPart != SelectedPartEnum.None; } }

        /// <summary>
        /// These rectangles are rebuilt on every Recompute from the positions actually drawn, so
        /// hit tests always match the picture.
        /// </summary>
        protected Rect _hitAreaGateBegin;
        protected Rect _hitAreaGateEnd;
        protected Rect _hitAreaGate;

        protected SelectedPartEnum _selectedPart;
        #endregion MV

        #region Init

        public SliderGateController(GateBeginIndexItem gateBegin, GateEndIndexItem gateEnd)
        {
            _gateBegin = gateBegin;
            _gateEnd = gateEnd;

            // Both items' parameter and enabled events redraw the slider, so changes made
            // elsewhere show up here.
            _gateBegin.ParameterChangedEvent += Refresh;
            _gateBegin.EnabledChangedEvent += Refresh;

            _gateEnd.ParameterChangedEvent += Refresh;
            _gateEnd.EnabledChangedEvent += Refresh;

            Refresh();

            _viewModel.MouseHoverMoveEvent += ViewModel_MouseHoverMoveEvent;
            _viewModel.MouseDownEvent += ViewModel_MouseDownEvent;
            _viewModel.MouseUpEvent += ViewModel_MouseUpEvent;
            _viewModel.MousePressedMoveEvent += ViewModel_MousePressedMoveEvent;
            _viewModel.MousePressedDeltaEvent += ViewModel_MousePressedDeltaEvent;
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

            int RangeCount = _gateBegin.RangeCount;
            double PositionGateBegin;
            double PositionGateEnd;
            string LabelBeginText;
            string LabelEndText;


            // With no range there is nothing to pick. The runners sit at the two ends of the area,
            // the labels show dashes, and interaction is switched off.
            if (RangeCount == 0)
            {
                _bInteraction = false;
                PositionGateBegin = _RunnerAreaBegin;
                PositionGateEnd = _RunnerAreaEnd;
                LabelBeginText = "---";
                LabelEndText = "---";
            }
            else
            {
                _bInteraction = true;
                // Indices map linearly onto the runner area, first index at _RunnerAreaBegin and
                // last at _RunnerAreaEnd; for example a 200 px area with 11 values gives step 20,
                // so index 3 sits 60 px in. A RangeCount of 1 parks the runners at the start.
                double step = RangeCount > 1 ? _RunnerAreaSize / (RangeCount - 1) : 0;
                PositionGateBegin = _RunnerAreaBegin + _gateBegin.Index * step;
                PositionGateEnd = _RunnerAreaBegin + _gateEnd.Index * step;
                LabelBeginText = _gateBegin.ToString();
                LabelEndText = _gateEnd.ToString();
            }

            // While dragging, the pointer-driven positions are drawn so the runner does not jump
            // between steps. Otherwise the cache is resynced from the indices, so the next drag
            // starts from the true spot.
            if (_bUpdate)
            {
                PositionGateBegin = _positionGateBegin; 
                PositionGateEnd = _positionGateEnd; 
            }
            else
            {
                _positionGateBegin = PositionGateBegin; 
                _positionGateEnd = PositionGateEnd; 
            }

            _hitAreaGateBegin = CreateRunnerHitArea(PositionGateBegin);
            _hitAreaGateEnd = CreateRunnerHitArea(PositionGateEnd);
            _hitAreaGate = CreateGateHitArea(PositionGateBegin, PositionGateEnd);

            container.Lines.Add(CreateGateLine(PositionGateBegin, PositionGateEnd));

            container.Runners.Add(CreateRunner(PositionGateBegin));
            container.Runners.Add(CreateRunner(PositionGateEnd));

            container.Labels.Add(CreateLabel(LabelBeginText, PositionGateBegin));
            container.Labels.Add(CreateLabel(LabelEndText, PositionGateEnd));

            return container;
        }
        #endregion Overrides

        #region EventsHandlers

        private void ViewModel_MouseHoverMoveEvent(Point pos)
        {
            if (_bInteraction == false)
            {
                _viewModel.CursorView = Cursors.Arrow;
                return;
            }

            // The move cursor appears over the bar between the runners as well as over either
            // runner.
            if (_hitAreaGateBegin.Contains(pos) || _hitAreaGateEnd.Contains(pos) || _hitAreaGate.Contains(pos))
                _viewModel.CursorView = Cursors.SizeAll;
            else
                _viewModel.CursorView = Cursors.Arrow;
        }
        private void ViewModel_MouseDownEvent(Point pos)
        {
            if (_bInteraction == false)
                return;

            // The selection is cleared first, so a click outside every area leaves drags inert.
            // Runners are tested before the bar, so where their areas overlap, the runner wins.
            _selectedPart = SelectedPartEnum.None;

            if (_hitAreaGateBegin.Contains(pos))
            {
                _selectedPart = SelectedPartEnum.GateBegin;
                return;
            }

            if (_hitAreaGateEnd.Contains(pos))
            {
                _selectedPart = SelectedPartEnum.GateEnd;
                return;
            }

            if (_hitAreaGate.Contains(pos))
            {
                _selectedPart = SelectedPartEnum.Gate;
                return;
            }

        }
        private void ViewModel_MouseUpEvent(Point pos)
        {
            // Clearing the selection before Refresh makes Recompute take positions from the stored
            // indices again. Runners then snap to their rounded steps.
            _selectedPart = SelectedPartEnum.None;
            Refresh();
        }

        private void ViewModel_MousePressedMoveEvent(Point pos)
        {
            if (_bInteraction == false)
                return;

            if (_selectedPart == SelectedPartEnum.None)
                return;

            double d = pos.X;

            switch (_selectedPart)
            {
                case SelectedPartEnum.GateBegin:
                    // The begin runner is kept at least one runner width left of the end runner,
                    // and the end runner one width right of the begin. A bar drag is handled by
                    // the delta handler instead.
                    _positionGateBegin = KeepInRange(d, _RunnerAreaBegin, _positionGateEnd - _RunnerSize.Width);
                    UpdateGateBeginValue();
                    Refresh();
                    break;

                case SelectedPartEnum.GateEnd:
                    _positionGateEnd = KeepInRange(d, _positionGateBegin + _RunnerSize.Width, _RunnerAreaEnd);
                    UpdateGateEndValue();
                    Refresh();
                    break;
            }
        }
        private void ViewModel_MousePressedDeltaEvent(Vector delta)
        {
            if (_bInteraction == false)
                return;

            // Only a bar drag moves both runners together. Single-runner drags come through the
            // absolute-position handler.
            if (_selectedPart != SelectedPartEnum.Gate)
                return;

            double d = delta.X;
            // The shift is clamped so the leading runner stops at the area edge and the gate keeps
            // its width. For example, with the end at 190, area end 200 and a delta of 15, both
            // runners move by 10. When moving right, end is updated first, so begin's maximum is
            // raised before begin takes its new index. When moving left, the mirror order applies.
            if (d > 0)
            {
                d = Math.Min(d, _RunnerAreaEnd - _positionGateEnd);

                _positionGateBegin += d;
                _positionGateEnd += d;

                UpdateGateEndValue();
                UpdateGateBeginValue();
            }
            else
            {
                d = Math.Max(d, _RunnerAreaBegin - _positionGateBegin);

                _positionGateBegin += d;
                _positionGateEnd += d;

                UpdateGateBeginValue();
                UpdateGateEndValue();
            }

            Refresh();
        }
        #endregion EventsHandlers

        #region Helpers
        protected void UpdateGateBeginValue()
        {
            // This is the inverse of the Recompute mapping: pixel offset divided by step, then
            // rounded. For example, step 20 and offset 67 give 3.35, which rounds to index 3.
            double step = _RunnerAreaSize / (_gateBegin.RangeCount - 1);
            int newValue = (int)Math.Round((_positionGateBegin - _RunnerAreaBegin) / step);

            _gateBegin.SetNewValue(newValue);

            // The end item's minimum becomes one above begin's index, so the two indices cannot
            // meet.
            _gateEnd.ChangeMinimum(_gateBegin.Index + 1);
        }

        protected void UpdateGateEndValue()
        {
            double step = _RunnerAreaSize / (_gateEnd.RangeCount - 1);
            int newValue = (int)Math.Round((_positionGateEnd - _RunnerAreaBegin) / step);
            _gateEnd.SetNewValue(newValue);

            // The begin item's maximum becomes one below end's index, mirroring the minimum set
            // when begin moves.
            _gateBegin.ChangeMaximum(_gateEnd.Index - 1);
        }       
        #endregion Helpers
    }
}
