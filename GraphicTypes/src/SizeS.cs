using System;
using System.Windows.Markup;

namespace GraphicTypes
{
    /// <summary>
    /// This is a mutable reference type, so sharing an instance shares any later change to Width or
    /// Height.
    /// </summary>
    public class SizeS
    {
        /// <summary>
        /// Negative values are not rejected. RectS can derive them from edges that are out of
        /// order.
        /// </summary>
        protected double _width;
        protected double _height;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="width">Width</param>
        /// <param name="height">Height</param>
        public SizeS(double width, double height)
        {
            _width = width;
            _height = height;
        }

        /// <summary>
        /// Width
        /// </summary>
        public double Width
        {
            get { return _width; }
            set { _width = value; }
        }

        /// <summary>
        /// Height
        /// </summary>
        public double Height
        {
            get { return _height; }
            set { _height = value; }
        }

        /// <summary>
        /// Boolean equals
        /// </summary>
        /// <param name="size1">First SizeS</param>
        /// <param name="size2">Second SizeS</param>
        /// <returns>
        /// true if the size1 and the size2 are equal
        /// false otherwise
        /// </returns>
        public static bool Equals(SizeS size1, SizeS size2)
        {
            // Widths and heights are compared with exact double equality. Two null arguments are
            // equal, and a null argument is never equal to a non-null one.
            if (ReferenceEquals(size1, size2))
                return true;
            if (ReferenceEquals(size1, null) || ReferenceEquals(size2, null))
                return false;
            return (size1.Width == size2.Width && size1.Height == size2.Height);
        }

        /// <summary>
        /// Object equals
        /// </summary>
        /// <param name="value">SizeS</param>
        /// <returns>
        /// true if the size is equal to the current object
        /// false otherwise
        /// </returns>
        public bool Equals(SizeS value)
        {
            return Equals(this, value);
        }

        /// <summary>
        /// Egal operator
        /// </summary>
        /// <param name="size1">First SizeS</param>
        /// <param name="size2">Second SizeS</param>
        /// <returns>
        /// true if the size1 and the size2 are equal
        /// false otherwise
        /// </returns>
        public static bool operator ==(SizeS size1, SizeS size2)
        {
            return Equals(size1, size2);
        }

        /// <summary>
        /// Different operator
        /// </summary>
        /// <param name="size1">First SizeS</param>
        /// <param name="size2">Second SizeS</param>
        /// <returns>
        /// true if the size1 and the size2 are different
        /// false otherwise
        /// </returns>
        public static bool operator !=(SizeS size1, SizeS size2)
        {
            return !Equals(size1, size2);
        }

        /// <summary>
        /// To string
        /// </summary>
        /// <param name="format">format</param>
        /// <returns>SizeS to string</returns>
        public string ToString(string format)
        {
            // The format argument is not applied. The output is width, then height, separated by a
            // semicolon, and each number is formatted with the current culture. For example, 12.5
            // by 4 gives "12.5;4" under a culture that uses a point as the decimal separator.
            return String.Format("{0};{1}", _width, _height);
        }
    }
}
