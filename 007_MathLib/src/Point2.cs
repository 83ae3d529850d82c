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

        #region Object-related methods
        public override string ToString() => String.Format("({0}, {1})", X, Y);
        #endregion

        #region Methods
        public static double Distance(Point2 p1, Point2 p2) => new Vector2(p1, p2).Magnitude;
        #endregion
    }
}
