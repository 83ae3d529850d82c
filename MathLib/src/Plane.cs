using System;

namespace MathLib
{
    /// <summary>
    /// Infinite plane through Point with the normal Normal.
    /// </summary>
    public class Plane
    {
        private readonly Point3 _point;
        private readonly Vector3 _normal;

        public Plane(Point3 point, Vector3 normal)
        {
            _point = point;
            _normal = normal;
        }

        /// <summary>
        /// The point where the segment from p1 to p2 crosses the plane, ends included; null when
        /// it does not reach the plane or lies parallel to it.
        /// </summary>
        public Point3 IntersectSegment(Point3 p1, Point3 p2)
        {
            Vector3 v = new Vector3(p1, p2);
            double rq = Vector3.Dot(_normal, v);
            if (rq == 0) return null;
            double k = Vector3.Dot(_normal, new Vector3(p1, _point)) / rq;
            if (k < 0 || k > 1) return null;
            return p1 + k * v;
        }
    }
}
