/*
 * Extends the cross cursor so it can switch between an interactable state and a passive state. In
 * the interactable state it draws thicker lines and reacts to mouse move and left press; in the
 * passive state it ignores both. A left double click is the switch: inside either hit area it
 * makes the cursor interactable, and outside it makes it passive. A double click outside while the
 * cursor is already passive raises DoubleClickOutsideEvent instead. SelectionChangedEvent reports
 * the new state so a controller can reroute mouse input.
 */
using System;
using System.Windows;
using DataViewControlLayering;
using DataViewControlsDrawingLayers;
using GraphicTypes;
using VisualControlElements;
using WPFShared;

namespace SignalViewControlLibrary
{
    public class FarmCrossCursorLayer : CrossCursorLayer
    {
        public event Action<bool> SelectionChangedEvent;

        public event Action DoubleClickOutsideEvent;

        protected bool _isInteractable;

        public bool IsInteractable
        {
            get { return _isInteractable; }
            set
            {
                _isInteractable = value;
                // Redraws so that Recompute picks the line thickness for the new state.
                Update(false);
            }
        }

        protected override void InitMouseReactionHandlers()
        {
            base.InitMouseReactionHandlers();
            // Double click is handled even while the cursor is passive, since it is the only way
            // to make it interactable again.
            _MouseDoubleClickLeftCommand = new RelayCommand<Tuple<Point, Point>>(
                MouseDoubleClickLeftHandler);
        }

        protected override void Recompute(bool isFull)
        {
            _lineThinkness = _isInteractable ? 1.5 : 0.8;
            base.Recompute(isFull);
        }

        protected override void MouseMoveCommandHandler(Tuple<Point, Point> pos)
        {
            if (!_isInteractable)
                return; //disabled
            base.MouseMoveCommandHandler(pos);
        }

        protected override void MouseLeftDownCommandHandler(Tuple<Point, Point> pos)
        {
            if (!_isInteractable)
                return; //disabled

            // Reset first, so a press outside both hit areas leaves nothing selected.
            _Selected = SelectedPart.None;
            Point point = pos.Item1;
            // The point lies in both areas only where the two lines cross, and that selects the
            // whole cursor.
            if (_hitAreaH.Contains(point) && _hitAreaV.Contains(point))
            {
                _Selected = SelectedPart.All;
            }
            else if (_hitAreaV.Contains(point))
            {
                _Selected = SelectedPart.Vertical;
            }
            else if (_hitAreaH.Contains(point))
            {
                _Selected = SelectedPart.Horizontal;
            }
        }

        protected void MouseDoubleClickLeftHandler(Tuple<Point, Point> pos)
        {
            Point point = pos.Item1;
            bool wasInside = _hitAreaH.Contains(point) || _hitAreaV.Contains(point);

            // Three outcomes: passive and outside raises the outside event and changes nothing;
            // otherwise the state becomes wasInside, so inside selects and outside while
            // interactable deselects.
            if (!_isInteractable && !wasInside)
            {
                DoubleClickOutsideEvent?.Invoke();
                return;
            }
            _isInteractable = wasInside;
            Update(false);
            SelectionChangedEvent?.Invoke(wasInside);
        }
    }
}
