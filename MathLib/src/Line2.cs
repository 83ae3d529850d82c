namespace MathLib
{
    /// <summary>
    /// Infinite line in the plane through two points.
    /// </summary>
    public class Line2
    {
        private readonly Point2 _p1;
        private readonly Point2 _p2;

        public Line2(Point2 p1, Point2 p2)
        {
            _p1 = p1;
            _p2 = p2;
        }

        /// <summary>
        /// The crossing point of the two lines; null when they are parallel.
        /// </summary>
        public static Point2 Intersection(Line2 l1, Line2 l2)
        {
            // Each line as A*x + B*y = C, solved by Cramer's rule.
            double a1 = l1._p2.Y - l1._p1.Y, b1 = l1._p1.X - l1._p2.X, c1 = a1 * l1._p1.X + b1 * l1._p1.Y;
            double a2 = l2._p2.Y - l2._p1.Y, b2 = l2._p1.X - l2._p2.X, c2 = a2 * l2._p1.X + b2 * l2._p1.Y;
            double det = a1 * b2 - a2 * b1;
            if (det == 0) return null;
            return new Point2((c1 * b2 - c2 * b1) / det, (a1 * c2 - a2 * c1) / det);
        }
    }
}
