/*
 * Drives a vertical slider that has two runners on one track: a threshold runner left of the
 * centre line and an opacity runner right of it. Each runner maps its vertical pixel position to
 * an integer value in 100 steps. Recompute turns the current item values into lines, runners and
 * labels, and records the runner rectangles as the hit areas that the mouse handlers test. Mouse
 * down picks which runner is dragged. Pressed-move and pressed-delta events then move that
 * runner's stored pixel position, convert it back into a value on the item and call Refresh. While
 * a runner is selected, Recompute keeps the dragged pixel positions instead of deriving them from
 * the values, and mouse up releases that hold.
 */
using MiraNeoParameters;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace MiraNeoGuiBasic
{
    public class VSliderThresholdOpacityController : SliderBaseController
    {
        /// <summary>
        /// The two runners display and edit these items, and the constructor routes the items'
        /// change events to Refresh.
        /// </summary>
        protected MipThresholdItem threshold;
        protected TextureOpacityItem opacity;

        /// <summary>
        /// These hold the Y coordinates of the runner centres in pixels. Recompute overwrites them
        /// from the item values whenever no runner is selected, and the drag handlers write them
        /// directly while one is.
        /// </summary>
        protected double _positionThreshold = 0.0f;
        protected double _positionOpacity = 0.0f;

        /// <summary>
        /// This is the number of value steps across the runner area. Recompute divides
        /// _RunnerAreaSize by it, so each step is one hundredth of the track.
        /// </summary>
        private const int STEPS = 100;

        /// <summary>
        /// This is the horizontal gap in pixels between the centre line and each runner, and the
        /// bubble lines bridge it.
        /// </summary>
        private static float OFFSET = 6.0f;

        /// <summary>
        /// Recompute sets this flag. Every mouse handler except mouse up returns early while it is
        /// false.
        /// </summary>
        protected bool _bInteraction = false;

        /// <summary>
        /// These are the runner rectangles as last built by Recompute. Hover and mouse down use
        /// them to find which runner is under the pointer.
        /// </summary>
        protected Rect _hitAreaThreshold = new Rect();
        protected Rect _hitAreaOpacity = new Rect();

        private readonly SolidColorBrush White = new SolidColorBrush(Colors.White);
        private readonly SolidColorBrush Snow = new SolidColorBrush(Colors.Snow);
        /// <summary>
        /// The brush is static, so all instances share one black label brush.
        /// </summary>
        private static SolidColorBrush _FontColor = new SolidColorBrush(Colors.Black);

        /// <summary>
        /// This records which runner a drag is moving; None means no drag is in progress.
        /// </summary>
        protected enum SelectedPartEnum
        {
            None,
            Threshold,
            Opacity
        }

        protected SelectedPartEnum _selectedPart = SelectedPartEnum.None;

        public VSliderThresholdOpacityController(MipThresholdItem thresholdItem, TextureOpacityItem opacityItem)
        {
            threshold = thresholdItem;
            opacity = opacityItem;

            // External changes to either value, and switching opacity on or off, reach Refresh
            // through these subscriptions.
            threshold.ParameterChangedEvent += Refresh;
            opacity.ParameterChangedEvent += Refresh;
            opacity.EnabledChangedEvent += Refresh;
            Refresh();

            _viewModel.MouseHoverMoveEvent += ViewModel_MouseHoverMoveEvent;

            _viewModel.MouseDownEvent += ViewModel_MouseDownEvent;
            _viewModel.MouseUpEvent += ViewModel_MouseUpEvent;
            _viewModel.MousePressedMoveEvent += ViewModel_MousePressedMoveEvent;
            _viewModel.MousePressedDeltaEvent += ViewModel_MousePressedDeltaEvent;

            // The runner width is the width of the three-character sample plus 20 percent, and its
            // height is unchanged. For example, a sample 30 wide gives a runner 36 wide. Labels
            // take this same width.
            var size = MaxTextSize("999");
            _RunnerSize = new Size(size.Width + 0.2 * size.Width, size.Height);
        }

        /// <summary>
        /// This is true exactly while a runner is selected for dragging. Recompute reads it to
        /// decide whether the stored pixels or the item values set the runner positions.
        /// </summary>
        protected bool _bUpdate
        {
            get { return _selectedPart != SelectedPartEnum.None; }
        }

        protected override SliderContainer Recompute()
        {
            SliderContainer sc = new SliderContainer();
            sc.Lines = new List<LineObject>();
            sc.Labels = new List<LabelObject>();
            sc.Runners = new List<RunnerObject>();

            sc.Lines.Add(CreateMainLine());

            int ITEMS = STEPS;
            double position1;
            double position2;
            string content1;
            string content2;
            RunnerObject fo1;
            RunnerObject fo2;
            if (ITEMS == 0)
            {
                _bInteraction = false;
                position1 = _RunnerAreaBegin;
                position2 = _RunnerAreaEnd;
                content1 = "---";
                content2 = "---";
            }
            else
            {
                _bInteraction = true;
                // Example: with _RunnerAreaSize 200 and _RunnerAreaEnd 210, a step is 2 pixels, so
                // a threshold of 25 puts the runner centre at 210 - 50 = 160. Value 0 sits at
                // _RunnerAreaEnd, and larger values move the runner up.
                double ELEMENT_SIZE = _RunnerAreaSize / ITEMS;
                position1 = _RunnerAreaEnd - threshold.Threshold * ELEMENT_SIZE;
                position2 = _RunnerAreaEnd - opacity.Opacity * ELEMENT_SIZE;

                content1 = threshold.ToString();
                content2 = opacity.ToString();
            }

            //protect from changing by pixel recalculating
            if (_bUpdate)
            {
                // During a drag, the pixel positions written by the mouse handlers take priority
                // over the values. The runner therefore follows the pointer between steps instead
                // of snapping to the rounded value.
                position1 = _positionThreshold;
                position2 = _positionOpacity;
            }
            else
            {
                // When no runner is selected, the value-derived positions are stored, so a later
                // drag starts from where the runner is drawn.
                _positionThreshold = position1;
                _positionOpacity = position2;
            }

            fo1 = CreateThresholdRunner(position1);
            fo2 = CreateRunnerOpacity(position2);
            sc.Lines.Add(CreateBubbleLineOpacity(position2));
            sc.Lines.Add(CreateBubbleLineThrshold(position1));
            // The hit areas come from the runner rectangles just built, so hit testing matches the
            // drawn runners.
            _hitAreaThreshold = new Rect(fo1.Pos, new Size(fo1.Width, fo1.Height));
            _hitAreaOpacity = new Rect(fo2.Pos, new Size(fo2.Width, fo2.Height));
            sc.Runners.Add(fo1);
            sc.Runners.Add(fo2);
            sc.Labels.Add(CreateLabel(content1, fo1));
            sc.Labels.Add(CreateLabel(content2, fo2));

            return sc;
        }

        /// <summary>
        /// This builds a rectangle at the left edge, vertically centred on _RunnerAreaEnd -
        /// position, and writes it to the trace output.
        /// </summary>
        protected Rect CreateThresholdRunnerHitArea(double position)
        {
            Rect area = new Rect(0, (_RunnerAreaEnd - position) - _RunnerSize.Height / 2, _RunnerSize.Width, _RunnerSize.Height);
            Trace.WriteLine(string.Format("Position {0} Threshold Area {1}", position, area));
            return area;
        }

        /// <summary>
        /// This matches the threshold variant but starts 2 pixels right of the centre line.
        /// </summary>
        protected Rect CreateOpacityRunnerHitArea(double position)
        {
            Rect area = new Rect(_RunnerAreaMiddle + 2, (_RunnerAreaEnd - position) - _RunnerSize.Height / 2, _RunnerSize.Width, _RunnerSize.Height);
            Trace.WriteLine(string.Format("Position {0} Opacity Area {1}", position, area));
            return area;
        }

        /// <summary>
        /// This is the vertical track along the centre line from _RunnerAreaBegin to
        /// _RunnerAreaEnd.
        /// </summary>
        protected LineObject CreateMainLine()
        {
            return new LineObject
            {
                From = new Point(_RunnerAreaMiddle, _RunnerAreaBegin),
                To = new Point(_RunnerAreaMiddle, _RunnerAreaEnd),
                LineColor = _ControlColor,
                Thickness = 1.0,
            };
        }

        /// <summary>
        /// The runner's right edge sits OFFSET left of the centre line, and the runner is
        /// vertically centred on position.
        /// </summary>
        protected RunnerObject CreateThresholdRunner(double position)
        {
            return new RunnerObject
            {
                Pos = new Point(_RunnerAreaMiddle - _RunnerSize.Width - OFFSET, position - _RunnerSize.Height / 2),
                Width = _RunnerSize.Width,
                Height = _RunnerSize.Height,
                FillColor = Brushes.White,
                RadiusX = 6.5,
                RadiusY = 6.5,
            };
        }

        protected RunnerObject CreateRunnerOpacity(double position)
        {
            RunnerObject o = new RunnerObject
            {
                Pos = new Point(_RunnerAreaMiddle + OFFSET, position - _RunnerSize.Height / 2),
                Width = _RunnerSize.Width,
                Height = _RunnerSize.Height,
                FillColor = Brushes.White,
                RadiusX = 6.5,
                RadiusY = 6.5,
            };
            // A disabled opacity runner is drawn gray, and the hover and mouse-down checks also
            // ignore it while it is disabled.
            if (opacity.IsEnabled)
            {
                o.FillColor = Brushes.White;
            }
            else
            {
                o.FillColor = Brushes.Gray;
            }
            return o;
        }

        /// <summary>
        /// This short, thick line bridges the OFFSET gap from the centre line to the opacity
        /// runner, and it turns gray while opacity is disabled.
        /// </summary>
        protected LineObject CreateBubbleLineOpacity(double position)
        {
            double y = position;
            LineObject o = new LineObject
            {
                From = new Point(_RunnerAreaMiddle, y),
                To = new Point(_RunnerAreaMiddle + OFFSET, y),
                Thickness = 3,
            };
            if (opacity.IsEnabled)
            {
                o.LineColor = _ControlColor;
            }
            else
            {
                o.LineColor = Brushes.Gray;
            }
            return o;
        }

        /// <summary>
        /// This mirrors the opacity bubble line on the left side and always uses the control color.
        /// </summary>
        protected LineObject CreateBubbleLineThrshold(double position)
        {
            double y = position;
            return new LineObject
            {
                From = new Point(_RunnerAreaMiddle - OFFSET, y),
                To = new Point(_RunnerAreaMiddle, y),
                LineColor = _ControlColor,
                Thickness = 3,
            };
        }

        /// <summary>
        /// This is the segment of the centre line from position down to _RunnerAreaEnd, drawn
        /// thicker than the main line.
        /// </summary>
        protected LineObject CreateThresholdLine(double position)
        {
            return new LineObject
            {
                From = new Point(_RunnerAreaMiddle, position),
                To = new Point(_RunnerAreaMiddle, _RunnerAreaEnd),
                LineColor = _ControlColor,
                Thickness = 1.5,
            };
        }

        /// <summary>
        /// This builds the same segment as CreateThresholdLine.
        /// </summary>
        protected LineObject CreateOpacityLine(double position)
        {
            return new LineObject
            {
                From = new Point(_RunnerAreaMiddle, position),
                To = new Point(_RunnerAreaMiddle, _RunnerAreaEnd),
                LineColor = _ControlColor,
                Thickness = 1.5,
            };
        }

        /// <summary>
        /// The label shares the runner's top-left corner and width, so the value text lies over the
        /// runner.
        /// </summary>
        protected LabelObject CreateLabel(string text, RunnerObject ro)
        {
            return new LabelObject
            {
                Pos = ro.Pos,
                FontColor = _FontColor,
                FontWeight = _FontWeight,
                FontSize = _FontSize,
                Text = text,
                Width = _RunnerSize.Width,
            };
        }

        /// <summary>
        /// The move cursor shows over the threshold runner, or over the opacity runner only while
        /// opacity is enabled, because &amp;&amp; binds before ||.
        /// </summary>
        private void ViewModel_MouseHoverMoveEvent(Point pos)
        {
            if (_bInteraction == false)
            {
                _viewModel.CursorView = Cursors.Arrow;
                return;
            }

            if (_hitAreaThreshold.Contains(pos) || opacity.IsEnabled && _hitAreaOpacity.Contains(pos))
            {
                _viewModel.CursorView = Cursors.SizeAll;
                return;
            }
            _viewModel.CursorView = Cursors.Arrow;
        }

        private void ViewModel_MouseDownEvent(Point pos)
        {
            if (_bInteraction == false)
            {
                return;
            }

            // The selection is reset first, so a click outside both runners leaves None. Threshold
            // is tested first and wins where the two rectangles overlap.
            _selectedPart = SelectedPartEnum.None;
            if (_hitAreaThreshold.Contains(pos))
            {
                _selectedPart = SelectedPartEnum.Threshold;
            }
            else if (opacity.IsEnabled && _hitAreaOpacity.Contains(pos))
            {
                _selectedPart = SelectedPartEnum.Opacity;
            }
        }

        private void ViewModel_MouseUpEvent(Point pos)
        {
            // With _selectedPart back at None, the next Recompute derives positions from the item
            // values again, which snaps the runner to its stored step.
            _selectedPart = SelectedPartEnum.None;
            Refresh();
        }

        private void ViewModel_MousePressedMoveEvent(Point pos)
        {
            if (_bInteraction == false)
            {
                return;
            }

            if (_selectedPart == SelectedPartEnum.None)
            {
                return;
            }

            if (_selectedPart == SelectedPartEnum.Opacity)
            {
                if (opacity.IsEnabled == false)
                {
                    return;
                }
            }

            // This is an absolute move: the pointer's Y, clamped to the runner area, becomes the
            // new runner centre.
            double position = KeepInRange(pos.Y, _RunnerAreaBegin, _RunnerAreaEnd);
            switch (_selectedPart)
            {
                case SelectedPartEnum.Threshold:
                    _positionThreshold = position;
                    UpdateThresholdValue();
                    Refresh();
                    break;

                case SelectedPartEnum.Opacity:
                    _positionOpacity = position;
                    UpdateOpacityValue();
                    Refresh();
                    break;
            }
        }

        private void ViewModel_MousePressedDeltaEvent(Vector delta)
        {
            if (_bInteraction == false)
            {
                return;
            }

            if (_selectedPart == SelectedPartEnum.None)
            {
                return;
            }

            // This is a relative move: only the vertical component counts, and it is added to the
            // stored position and then clamped. The else branch handles Opacity, since None has
            // already returned.
            double value = delta.Y;

            if (_selectedPart == SelectedPartEnum.Threshold)
            {
                _positionThreshold += value;
                _positionThreshold = KeepInRange(_positionThreshold, _RunnerAreaBegin, _RunnerAreaEnd);
                UpdateThresholdValue();
            }
            else
            {
                _positionOpacity += value;
                _positionOpacity = KeepInRange(_positionOpacity, _RunnerAreaBegin, _RunnerAreaEnd);
                UpdateOpacityValue();
            }
            Refresh();
        }

        protected void UpdateThresholdValue()
        {
            // This inverts the mapping in Recompute, and the 100 matches STEPS. Example: with
            // _RunnerAreaEnd 210 and a 2-pixel step, position 161 gives 49 / 2 = 24.5, which
            // Math.Round's default to-even rounding turns into 24.
            double ELEMENT_SIZE = _RunnerAreaSize / 100;
            int idx = (int)Math.Round((_RunnerAreaEnd - _positionThreshold) / ELEMENT_SIZE);
            threshold.SetNewValue(idx);
        }

        protected void UpdateOpacityValue()
        {
            // This applies the same pixel-to-step conversion to the opacity runner and passes the
            // rounded index to SetNewValue.
            double ELEMENT_SIZE = _RunnerAreaSize / 100;
            int idx = (int)Math.Round((_RunnerAreaEnd - _positionOpacity) / ELEMENT_SIZE);
            opacity.SetNewValue(idx);
        }
    }
}
