/*
 * Point2 is a mutable 2D point whose coordinates can be set at any time. Its == and != first
 * settle null cases, then treat two points as equal only when both coordinates differ by at most
 * double.Epsilon, which in practice means exact equality. Distance measures the length of the
 * Vector2 built from the two points.
 */
using System;

namespace MathLib
{
    /// <summary>
    /// Mutable reference type, the point twin of Vector2.
    /// </summary>
    public class Point2
    {
        #region Properties
        public double X { get; set; }
        public double Y { get; set; }
        #endregion

        #region Constructors
        public Point2(double value)
        {
            X = value;
            Y = value;
        }

        public Point2(double x, double y)
        {
            X = x;
            Y = y;
        }
        #endregion

        #region Comperative operators
        public static bool operator ==(Point2 p1, Point2 p2)
        {
            if (p1 is null && p2 is null)
                return true;
            if (p1 is null || p2 is null)
                return false;
            // A tolerance of double.Epsilon, as for Vector2, is practically exact equality.
            return (Math.Abs(p1.X - p2.X) <= double.Epsilon) && (Math.Abs(p1.Y - p2.Y) <= double.Epsilon);
        }
        public static bool operator !=(Point2 p1, Point2 p2) => !(p1 == p2);
        /// <summary>
        /// Adds the coordinates, takes the remainder by int.MaxValue and truncates toward zero, so
        /// (1.5, 2.7) hashes to 4; (1, 2) and (2, 1) share the hash 3.
        /// </summary>
        public override int GetHashCode() => (int)((X + Y) % int.MaxValue);
        /// <summary>
        /// The as cast turns any non-Point2 argument into null, and because this is never null,
        /// such an argument compares false.
        /// </summary>
        public override bool Equals(object obj) => (obj as Point2) == this;
        #endregion

        #region Object-related methods
        public override string ToString() => String.Format("({0}, {1})", X, Y);
        #endregion

        #region Methods
        /// <summary>
        /// Builds a Vector2 from p1 and p2 and returns its Magnitude; neither point is changed.
        /// </summary>
        public static double Distance(Point2 p1, Point2 p2) => new Vector2(p1, p2).Magnitude;
        #endregion
    }
}
