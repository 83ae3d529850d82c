/*
 * Draws a one-runner horizontal slider for a slice index and turns horizontal drags into new index
 * values. Recompute maps the index linearly onto the runner area, draws the runner and its label,
 * and records the runner's hit rectangle. While the runner is dragged, the pointer-driven position
 * is kept so motion is smooth. On mouse up the selection clears and a refresh snaps the runner to
 * the stored index. Mouse down and drag are also refused while the slice item reports itself
 * disabled.
 */
using MiraNeoParameters;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace MiraNeoGuiBasic
{
    public class SliderSliceController : SliderBaseController
    {
        #region MV
        protected SliceIndexItem _slice;

        /// <summary>
        /// This holds the runner's pixel position. It follows the index when idle and follows the
        /// pointer while dragged.
        /// </summary>
        protected double _positionSlice;

        protected enum SelectedPartEnum { None, Slice };

        protected bool _bInteraction = false;

        /// <summary>
        /// This is true only between a mouse down on the runner and the next mouse up.
        /// </summary>
        protected bool _bUpdate { get { return _selectedPart != SelectedPartEnum.None; } }

        protected Rect _hitAreaSlice;

        protected SelectedPartEnum _selectedPart;
        #endregion MV

        #region Init

        public SliderSliceController(SliceIndexItem slice)
        {
            _slice = slice;
            // Parameter and enabled changes on the item redraw the slider.
            _slice.ParameterChangedEvent += Refresh;
            _slice.EnabledChangedEvent += Refresh;

            Refresh();

            _viewModel.MouseHoverMoveEvent += ViewModel_MouseHoverMoveEvent;
            _viewModel.MouseDownEvent += ViewModel_MouseDownEvent;
            _viewModel.MouseUpEvent += ViewModel_MouseUpEvent;
            _viewModel.MousePressedMoveEvent += ViewModel_MousePressedMoveEvent;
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

            int RangeCount = _slice.RangeCount;

            double PositionSlice;
            string LabelSliceText;


            // An empty range leaves the runner at the start with a dashed label and turns
            // interaction off.
            if (RangeCount == 0)
            {
                _bInteraction = false;

                PositionSlice = _RunnerAreaBegin;
                LabelSliceText = "---";
            }
            else
            {
                _bInteraction = true;
                // Same linear mapping as the gate slider; a RangeCount of 1 parks the runner
                // at the start.
                double step = RangeCount > 1 ? _RunnerAreaSize / (RangeCount - 1) : 0;

                PositionSlice = _RunnerAreaBegin + _slice.Index * step;
                LabelSliceText = _slice.ToString();
            }

            // During a drag the cached pointer position is drawn. Otherwise the cache is refreshed
            // from the index.
            if (_bUpdate)
            {
                PositionSlice = _positionSlice;
            }
            else
            {
                _positionSlice = PositionSlice;
            }

            _hitAreaSlice = CreateRunnerHitArea(PositionSlice);

            container.Runners.Add(CreateRunner(PositionSlice));

            container.Labels.Add(CreateLabel(LabelSliceText, PositionSlice));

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

            if (_hitAreaSlice.Contains(pos))
                _viewModel.CursorView = Cursors.SizeAll;
            else
                _viewModel.CursorView = Cursors.Arrow;
        }
        private void ViewModel_MouseDownEvent(Point pos)
        {
            // Disabled items ignore presses, so no selection starts and later drags do nothing.
            if (_bInteraction == false || _slice.IsEnabled == false)
                return;

            _selectedPart = SelectedPartEnum.None;

            if (_hitAreaSlice.Contains(pos))
            {
                _selectedPart = SelectedPartEnum.Slice;
                return;
            }
        }
        private void ViewModel_MouseUpEvent(Point pos)
        {
            // With the selection cleared, Refresh rebuilds the position from the index, snapping
            // the runner to its step.
            _selectedPart = SelectedPartEnum.None;
            Refresh();
        }

        private void ViewModel_MousePressedMoveEvent(Point pos)
        {
            if (_bInteraction == false || _slice.IsEnabled == false)
                return;

            if (_selectedPart== SelectedPartEnum.None)
                return;

            double d = pos.X;

            if (_selectedPart == SelectedPartEnum.Slice)
            {
                // The runner may travel the whole area. The new index is computed from the clamped
                // pixel position.
                _positionSlice = KeepInRange(d, _RunnerAreaBegin,_RunnerAreaEnd);
                UpdateSliceValue();
                Refresh();
            }
        }
        #endregion EventsHandlers

        #region Helpers
        protected void UpdateSliceValue()
        {
            // Pixel offset divided by step is rounded to the nearest index. For example, a 200 px
            // area with 11 values gives step 20, so an offset of 47 becomes 2.35, which rounds to
            // 2.
            double step = _RunnerAreaSize / (_slice.RangeCount - 1);
            int newValue = (int)Math.Round((_positionSlice - _RunnerAreaBegin) / step);
            _slice.SetNewValue(newValue);
        }
        #endregion Helpers
    }
}
