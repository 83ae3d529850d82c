namespace MathLib
{
    /// <summary>
    /// Infinite line in the plane through two points.
    /// </summary>
    public class Line2
    {
        public Point2 P1 { get; set; }
        public Point2 P2 { get; set; }

        public Line2(Point2 p1, Point2 p2)
        {
            P1 = p1;
            P2 = p2;
        }

        /// <summary>
        /// Crossing point of the two lines; parallel lines give infinite or undefined coordinates.
        /// </summary>
        public static Point2 Intersection(Line2 a, Line2 b)
        {
            double a1 = a.P2.Y - a.P1.Y;
            double b1 = a.P1.X - a.P2.X;
            double c1 = a1 * a.P1.X + b1 * a.P1.Y;

            double a2 = b.P2.Y - b.P1.Y;
            double b2 = b.P1.X - b.P2.X;
            double c2 = a2 * b.P1.X + b2 * b.P1.Y;

            double det = a1 * b2 - a2 * b1;
            return new Point2((b2 * c1 - b1 * c2) / det, (a1 * c2 - a2 * c1) / det);
        }
    }
}
