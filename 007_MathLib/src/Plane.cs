using System;

namespace MathLib
{
    /// <summary>
    /// Infinite plane through Point with the normal Normal.
    /// </summary>
    public class Plane
    {
        public Plane(Point3 point, Vector3 normal)
        {
            Point = point;
            Normal = normal;
        }

        public Point3 Point { get; set; }

        public Vector3 Normal { get; set; }

        /// <summary>
        /// The point where the segment from p1 to p2 crosses the plane, ends included; null when
        /// it does not reach the plane or lies parallel to it.
        /// </summary>
        public Point3 IntersectSegment(Point3 p1, Point3 p2)
        {
            Vector3 v = new Vector3(p1, p2);
            double rq = Vector3.Dot(Normal, v);
            if (rq == 0) return null;
            double k = Vector3.Dot(Normal, new Vector3(p1, Point)) / rq;
            if (k < 0 || k > 1) return null;
            return p1 + k * v;
        }
    }
}
