/*
 * Holds three non-negative extents: width, length and height. Every constructor goes through the
 * property setters, so a negative value throws ArgumentOutOfRangeException however the object is
 * built. Equality compares each extent within double.Epsilon, and the hash sums the three.
 * Formatting prints either all three extents or, chosen by the first character of the format, just
 * one.
 */
using System;

namespace MathLib
{
    public class Size3 : IEquatable<Size3>, IFormattable
    {
        #region Private Fields

        double _width;
        double _length;
        double _height;
        #endregion

        #region Constructors

        public Size3(double width, double length, double height)
        {
            this.Width = width;
            this.Length = length;
            this.Height = height;
        }

        public Size3(double value)
        {
            this.Length = this.Height = this.Width = value;
        }

        public Size3(Size3 s)
        {
            this.Width = s.Width;
            this.Length = s.Length;
            this.Height = s.Height;
        }
        #endregion

        #region Public Members

        #region Properties

        public double Width
        {
            get { return _width; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                _width = value;
            }
        }

        public double Length
        {
            get { return _length; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                _length = value;
            }
        }

        public double Height
        {
            get { return _height; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                _height = value;
            }
        }
        #endregion

        #region Methods

        public override int GetHashCode()
        {
            // The sum is truncated by the cast: (1.5, 2, 3) sums to 6.5 and hashes to 6. The
            // modulo keeps sums at or above Int32.MaxValue in range before the cast.
            return (int)((Width + Length + Height) % Int32.MaxValue);
        }

        public override bool Equals(object obj)
        {
            Size3 s3 = obj as Size3;
            if (s3 != null)
            {
                // Calls the typed Equals on the argument, with this object as the other side. Null
                // or any object that is not a Size3 gives false.
                return s3.Equals(this);
            }
            else
            {
                return false;
            }
        }

        public override string ToString()
        {
            return ToString(null, null);
        }

        #endregion

        #endregion

        #region IEquatable<Size3> Members

        public bool Equals(Size3 other)
        {
            // double.Epsilon is the smallest positive double, so the extents must in effect match
            // exactly.
            return Math.Abs(this.Width - other.Width) <= double.Epsilon && Math.Abs(this.Length - other.Length) <= double.Epsilon && Math.Abs(this.Height - other.Height) <= double.Epsilon;
        }



        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (String.IsNullOrEmpty(format))
            {
                // Without a format, formatProvider is ignored and string.Format uses the current
                // culture.
                return string.Format("({0}, {1}, {2})", this.Width, this.Length, this.Height);
            }
            // The first character picks a single extent ('l', 'w' or 'h', case-sensitive), and the
            // rest is that extent's number format. For example, "w0.00" prints Width with "0.00",
            // while "w" alone passes null and uses the default format.
            char f = format[0];
            string helpFormat = null;
            if (format.Length > 1)
            {
                helpFormat = format.Substring(1);
            }

            switch (f)
            {
                case 'l':
                    return Length.ToString(helpFormat, formatProvider);
                case 'w':
                    return Width.ToString(helpFormat, formatProvider);
                case 'h':
                    return Height.ToString(helpFormat, formatProvider);
                default:
                    // Any other first character means the whole string is a number format, applied
                    // to each extent in the order width, length, height. For example, "F1" on (1,
                    // 2, 3) gives "(1.0, 2.0, 3.0)" when the decimal separator is a period.
                    return string.Format("({0}, {1}, {2})", this.Width.ToString(format, formatProvider), this.Length.ToString(format, formatProvider), this.Height.ToString(format, formatProvider));
            }
        }

        #endregion
    }
}
