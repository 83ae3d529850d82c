using System;
using System.Windows;

namespace GraphicTypes
{
    public partial class RectS
    {
        /// <summary>
        /// The rectangle is stored as four edges, not as location plus size, so width and height
        /// are always derived as right minus left and bottom minus top. No constructor orders the
        /// edges, so a width or height can be negative.
        /// </summary>
        protected double _left;
        protected double _right;
        protected double _top;
        protected double _bottom;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="size">Size of the RectS</param>
        public RectS(SizeS size)
        {
            // With no location given, the rectangle starts at the origin, so a 40 by 30 size gives
            // edges 0, 40, 0 and 30.
            _left = 0;
            _top = 0;
            _right = size.Width;
            _bottom = size.Height;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="location">Location of the RectS</param>
        /// <param name="size">Size of the RectS</param>
        public RectS(Point location, SizeS size)
        {
            _left = location.X;
            _top = location.Y;
            _right = _left + size.Width;
            _bottom = _top + size.Height;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pointTL">Top left point of the RectS</param>
        /// <param name="pointBR">Bottom right point of the RectS</param>
        public RectS(Point pointTL, Point pointBR)
        {
            // The points are taken as given and are not swapped, so a "bottom right" point above
            // or left of the other gives a negative height or width.
            _left = pointTL.X;
            _top = pointTL.Y;
            _right = pointBR.X;
            _bottom = pointBR.Y;
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="x">X coordinate</param>
        /// <param name="y">Y coordinate</param>
        /// <param name="width">Width</param>
        /// <param name="height">Height</param>
        public RectS(double x, double y, double width, double height)
        {
            _left = x;
            _top = y;
            _right = _left + width;
            _bottom = _top + height;
        }

        /// <summary>
        /// Left coordinate
        /// </summary>
        public double Left
        {
            get { return _left; }
        }

        /// <summary>
        /// Top coordinate
        /// </summary>
        public double Top
        {
            get { return _top; }
        }

        /// <summary>
        /// Right coordinate
        /// </summary>
        public double Right
        {
            get { return _right; }
        }

        /// <summary>
        /// Bottom coordinate
        /// </summary>
        public double Bottom
        {
            get { return _bottom; }
        }

        /// <summary>
        /// X coordinate
        /// </summary>
        public double X
        {
            // Setting X or Y moves only the left or top edge and leaves the right and bottom edges
            // fixed. The width and height change, so left 10 and right 50 (width 40) with X set to
            // 20 gives width 30.
            get { return _left; }
            set { _left = value; }
        }

        /// <summary>
        /// Y coordinate
        /// </summary>
        public double Y
        {
            get { return _top; }
            set { _top = value; }
        }

        /// <summary>
        /// Location
        /// </summary>
        public Point Location
        {
            get { return new Point(_left, _top); }
            // Like X and Y, setting Location keeps the right and bottom edges where they were. It
            // moves the top left corner without carrying the size along.
            set
            {
                _left = value.X;
                _top = value.Y;
            }
        }

        /// <summary>
        /// Width
        /// </summary>
        public double Width
        {
            get { return _right - _left; }
            // Setting Width keeps the left edge and moves the right edge, so left 10 and width 25
            // gives right 35.
            set { _right = _left + value; }
        }

        /// <summary>
        /// Height
        /// </summary>
        public double Height
        {
            get { return _bottom - _top; }
            set { _bottom = _top + value; }
        }

        /// <summary>
        /// Size
        /// </summary>
        public SizeS Size
        {
            get { return new SizeS(Width, Height); }
            // Width and Height are set separately, and each is measured from the left or top edge
            // as it stands.
            set
            {
                Width = value.Width;
                Height = value.Height;
            }
        }

        /// <summary>
        /// Top left point
        /// </summary>
        public Point TopLeft
        {
            get { return new Point(_left, _top); }
        }

        /// <summary>
        /// Top right point
        /// </summary>
        public Point TopRight
        {
            get { return new Point(_right, _top); }
        }

        /// <summary>
        /// Bottom left point
        /// </summary>
        public Point BottomLeft
        {
            get { return new Point(_left, _bottom); }
        }

        /// <summary>
        /// Bottom right point
        /// </summary>
        public Point BottomRight
        {
            get { return new Point(_right, _bottom); }
        }

        /// <summary>
        /// Boolean equals
        /// </summary>
        /// <param name="rect1">First RectS</param>
        /// <param name="rect2">Second RectS</param>
        /// <returns>
        /// true if the rect1 and the rect2 are equal
        /// false otherwise
        /// </returns>
        public static bool Equals(RectS rect1, RectS rect2)
        {
            // Two rectangles compare equal when they have the same top left corner and the same
            // size, which means the same four edges. This uses exact double comparison, so values
            // that differ only by rounding compare unequal.
            if (ReferenceEquals(rect1, rect2))
                return true;
            if (ReferenceEquals(rect1, null) || ReferenceEquals(rect2, null))
                return false;
            return (rect1.Location == rect2.Location && rect1.Size == rect2.Size);
        }

        /// <summary>
        /// Object equals
        /// </summary>
        /// <param name="value">RectS</param>
        /// <returns>
        /// true if the rect is equal to the current object
        /// false otherwise
        /// </returns>
        public bool Equals(RectS value)
        {
            return Equals(this, value);
        }

        /// <summary>
        /// Egal operator
        /// </summary>
        /// <param name="rect1">First RectS</param>
        /// <param name="rect2">Second RectS</param>
        /// <returns>
        /// true if the rect1 and the rect2 are equal
        /// false otherwise
        /// </returns>
        public static bool operator ==(RectS rect1, RectS rect2)
        {
            // Equals with two arguments handles null operands before reading Location and Size
            // from both arguments.
            return Equals(rect1, rect2);
        }

        /// <summary>
        /// Different operator
        /// </summary>
        /// <param name="rect1">First RectS</param>
        /// <param name="rect2">Second RectS</param>
        /// <returns>
        /// true if the rect1 and the rect2 are different
        /// false otherwise
        /// </returns>
        public static bool operator !=(RectS rect1, RectS rect2)
        {
            return !Equals(rect1, rect2);
        }

        /// <summary>
        /// Check if the point is in the RectS
        /// </summary>
        /// <param name="point">Point</param>
        /// <returns>
        /// true if the point is in the RectS
        /// false otherwise
        /// </returns>
        public bool Contains(Point point)
        {
            return Contains(point.X, point.Y);
        }

        /// <summary>
        /// Check if the point is in the RectS
        /// </summary>
        /// <param name="x">X coordinate</param>
        /// <param name="y">Y coordinate</param>
        /// <returns>
        /// true if the point is in the RectS
        /// false otherwise
        /// </returns>
        public bool Contains(double x, double y)
        {
            return x >= Math.Min(_left, _right) && x <= Math.Max(_left, _right)
                && y >= Math.Min(_top, _bottom) && y <= Math.Max(_top, _bottom);
        }

        /// <summary>
        /// Inflate the RectS
        /// </summary>
        /// <param name="rect">RectS to inflate</param>
        /// <param name="width">width</param>
        /// <param name="height">height</param>
        /// <returns>The RectS inflated</returns>
        public static RectS Inflate(RectS rect, double width, double height)
        {
            // A new instance is built from the corners so that the rectangle passed in is left
            // unchanged.
            RectS rectS = new RectS(rect.TopLeft, rect.BottomRight); // Deep copy
            rectS.Inflate(width, height);
            return rectS;
        }

        /// <summary>
        /// Inflate the RectS
        /// </summary>
        /// <param name="rect">RectS to inflate</param>
        /// <param name="size">size</param>
        /// <returns>The RectS inflated</returns>
        public static RectS Inflate(RectS rect, SizeS size)
        {
            return Inflate(rect, size.Width, size.Height);
        }

        /// <summary>
        /// Inflate the RectS
        /// </summary>
        /// <param name="width">width</param>
        /// <param name="height">height</param>
        public void Inflate(double width, double height)
        {
            // When the width is negative the right edge lies left of the left edge, so the amount
            // is negated. A positive amount then still grows the rectangle instead of shrinking
            // it, and the same applies vertically.
            if (Width < 0)
                width = -width;

            if (Height < 0)
                height = -height;

            // Each edge moves by the full amount, so the width grows by twice the given width. For
            // example, left 10 and right 50 inflated by 5 gives 5 and 55, a width of 50 instead of
            // 40.
            _left -= width;
            _right += width;
            _top -= height;
            _bottom += height;
        }

        /// <summary>
        /// Inflate the RectS
        /// </summary>
        /// <param name="size">size</param>
        public void Inflate(SizeS size)
        {
            Inflate(size.Width, size.Height);
        }

        /// <summary>
        /// Union to RectS
        /// </summary>
        /// <param name="rect">RectS</param>
        public void Union(RectS rect)
        {
            // The union grows this rectangle to take in all four corners of the other rectangle,
            // one point at a time.
            Union(rect.TopLeft);
            Union(rect.TopRight);
            Union(rect.BottomLeft);
            Union(rect.BottomRight);
        }

        /// <summary>
        /// Union to Point
        /// </summary>
        /// <param name="point">Point</param>
        public void Union(Point point)
        {
            if (Width < 0)
            {
                _left = Math.Max(_left, point.X);
                _right = Math.Min(_right, point.X);
            }
            else
            {
                _left = Math.Min(_left, point.X);
                _right = Math.Max(_right, point.X);
            }

            if (Height < 0)
            {
                _top = Math.Max(_top, point.Y);
                _bottom = Math.Min(_bottom, point.Y);
            }
            else
            {
                _top = Math.Min(_top, point.Y);
                _bottom = Math.Max(_bottom, point.Y);
            }
        }
    }
}
