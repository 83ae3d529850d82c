/*
 * Base for layers that react to the mouse. Subclasses assign the protected command fields, and the
 * read-only properties expose them for binding. RiseCursorChanged reports the cursor a subclass
 * wants, and ReactionArea builds padded hit rectangles around drawn segments.
 */
using System;
using System.Windows;
using System.Windows.Input;
using DataViewControlLayering;

namespace DataViewControlsDrawingLayers
{
	public abstract class InteractiveObjectLayer : DrawObjectLayer
    {
        public event Action<Cursor> CursorChanged = null;

        /// <summary>
        /// Each command stays null unless a subclass assigns it, so consumers must allow for null.
        /// </summary>
        protected ICommand _MouseMoveCommand;
        protected ICommand _MouseDownLeftCommand;
        protected ICommand _MouseUpLeftCommand;
        protected ICommand _MouseMovePressedLeftCommand;
        protected ICommand _MouseDoubleClickLeftCommand;
        protected ICommand _MouseDownRightCommand;
        protected ICommand _MouseUpRightCommand;
        protected ICommand _MouseMovePressedRightCommand;
        protected ICommand _MouseDoubleClickRightCommand;

        protected void RiseCursorChanged(Cursor cursor)
		{
            // Handlers are called through BeginInvoke, so they run asynchronously and the caller
            // does not wait for them.
            CursorChanged?.BeginInvoke(cursor, null, null);
		}

        public bool IsActive { get; set; }

        public ICommand MouseMoveCommand
        {
            get { return _MouseMoveCommand; }
        }

        public ICommand MouseDownLeftCommand
        {
            get { return _MouseDownLeftCommand; }
        }

        public ICommand MouseMovePressedLeftCommand
        {
            get { return _MouseMovePressedLeftCommand; }
        }

        public ICommand MouseUpLeftCommand
        {
            get { return _MouseUpLeftCommand; }
        }

        public ICommand MouseDoubleClickLeftCommand
        {
            get { return _MouseDoubleClickLeftCommand; }
        }


        public ICommand MouseDownRightCommand
        {
            get { return _MouseDownRightCommand; }
        }

        public ICommand MouseMovePressedRightCommand
        {
            get { return _MouseMovePressedRightCommand; }
        }

        public ICommand MouseUpRightCommand
        {
            get { return _MouseUpRightCommand; }
        }

        public ICommand MouseDoubleClickRightCommand
        {
            get { return _MouseDoubleClickRightCommand; }
        }

        protected Rect ReactionArea(Point p1, Point p2, double tolX, double tolY)
        {
            // Pads both end points outward; Rect normalizes the corners. Example: (10,50) to
            // (10,60) with tolX 3 and tolY 0 gives x from 7 to 13 and y from 50 to 60.
            return new Rect(new Point(p1.X - tolX, p1.Y - tolY), new Point(p2.X + tolX, p2.Y + tolY));
        }
    }
}
