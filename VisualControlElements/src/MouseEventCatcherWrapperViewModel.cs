using System;
using System.Windows;
using WPFShared;

namespace VisualControlElements
{
    /// <summary>
    /// View model of the transparent surface that catches the mouse over a view. The view hands
    /// its button, move and wheel input in pixels. A move with the left or right button held is
    /// reported as the delta from the last position (and, with any button held, as the position),
    /// a move without a button as the position.
    /// </summary>
    public class MouseEventCatcherWrapperViewModel : ViewModelBase
    {
        /// <summary>
        /// The buttons told apart (the view maps its MouseButton onto these).
        /// </summary>
        public enum Button { Left, Right, Middle }

        public event Action<Point> MouseLeftPressedDeltaEvent;
        public event Action<Point> MouseRightPressedDeltaEvent;
        public event Action<Point> MousePressedMoveEvent;
        public event Action<Point> MouseHoverMoveEvent;
        public event Action<Point, int> MouseWheelDeltaEvent;
        public event Action<Point> MouseLeftUpEvent;
        public event Action<Point> MouseRightUpEvent;
        public event Action<Point> MouseUpEvent;
        public event Action<Point> MouseLeftDownEvent;
        public event Action<Point> MouseRightDownEvent;
        public event Action<Point> MouseMiddleDownEvent;
        public event Action<Point> MouseLeftDoubleClickEvent;
        public event Action<Point> MouseRightDoubleClickEvent;

        private bool _IsLeftPressed;
        private bool _IsRightPressed;
        private bool _IsMiddlePressed;
        private Point _LastPosition;

        public void MouseDown(Button button, Point position, int clickCount)
        {
            _LastPosition = position;
            switch (button)
            {
                case Button.Left:
                    _IsLeftPressed = true;
                    if (clickCount == 2)
                        MouseLeftDoubleClickEvent?.Invoke(position);
                    else
                        MouseLeftDownEvent?.Invoke(position);
                    break;
                case Button.Right:
                    _IsRightPressed = true;
                    if (clickCount == 2)
                        MouseRightDoubleClickEvent?.Invoke(position);
                    else
                        MouseRightDownEvent?.Invoke(position);
                    break;
                case Button.Middle:
                    _IsMiddlePressed = true;
                    MouseMiddleDownEvent?.Invoke(position);
                    break;
            }
        }

        public void MouseMove(Point position)
        {
            Point delta = new Point(position.X - _LastPosition.X, position.Y - _LastPosition.Y);
            _LastPosition = position;
            if (_IsLeftPressed)
                MouseLeftPressedDeltaEvent?.Invoke(delta);
            else if (_IsRightPressed)
                MouseRightPressedDeltaEvent?.Invoke(delta);

            if (_IsLeftPressed || _IsRightPressed || _IsMiddlePressed)
                MousePressedMoveEvent?.Invoke(position);
            else
                MouseHoverMoveEvent?.Invoke(position);
        }

        public void MouseUp(Button button, Point position)
        {
            _LastPosition = position;
            switch (button)
            {
                case Button.Left:
                    _IsLeftPressed = false;
                    MouseLeftUpEvent?.Invoke(position);
                    break;
                case Button.Right:
                    _IsRightPressed = false;
                    MouseRightUpEvent?.Invoke(position);
                    break;
                case Button.Middle:
                    _IsMiddlePressed = false;
                    break;
            }
            MouseUpEvent?.Invoke(position);
        }

        public void MouseWheel(Point position, int delta)
        {
            MouseWheelDeltaEvent?.Invoke(position, delta);
        }
    }
}
