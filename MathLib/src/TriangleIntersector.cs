using System;
using System.Collections.Generic;

namespace MathLib
{
    /// <summary>
    /// Triangle against triangle: each triangle is cut by the other's plane, both cuts lie on the
    /// line where the planes meet, and their overlap on that line is the intersection segment.
    /// </summary>
    public static class TriangleIntersector
    {
        /// <summary>
        /// Signed distances below this count as lying on the plane.
        /// </summary>
        private const double EPSILON = 1e-9;

        /// <summary>
        /// True when the triangles touch or cross. For crossing triangles point1 and point2 are the
        /// ends of the shared segment; for coplanar ones (coplanar true) and for a miss both are zero.
        /// </summary>
        public static bool TriTriIntersect(Triangle t1, Triangle t2, out bool coplanar, out Vector3 point1, out Vector3 point2)
        {
            coplanar = false;
            point1 = Vector3.ZERO;
            point2 = Vector3.ZERO;

            IList<Point3> u = t1.Vertices, v = t2.Vertices;
            Vector3 n1 = Vector3.Cross(new Vector3(u[0], u[1]), new Vector3(u[0], u[2]));
            Vector3 n2 = Vector3.Cross(new Vector3(v[0], v[1]), new Vector3(v[0], v[2]));

            double[] du = Distances(n2, v[0], u);
            if (SameSide(du))
                return false;
            double[] dv = Distances(n1, u[0], v);
            if (SameSide(dv))
                return false;

            if (du[0] == 0 && du[1] == 0 && du[2] == 0)
            {
                coplanar = true;
                return CoplanarIntersect(n1, u, v);
            }

            Point3 a0, a1, b0, b1;
            Cut(u, du, out a0, out a1);
            Cut(v, dv, out b0, out b1);

            // Both cuts lie on the line of direction d; compare them by their position along it.
            Vector3 d = Vector3.Cross(n1, n2);
            if (Vector3.Dot(d, a0.ToVector()) > Vector3.Dot(d, a1.ToVector())) Swap(ref a0, ref a1);
            if (Vector3.Dot(d, b0.ToVector()) > Vector3.Dot(d, b1.ToVector())) Swap(ref b0, ref b1);

            if (Vector3.Dot(d, a1.ToVector()) < Vector3.Dot(d, b0.ToVector()) || Vector3.Dot(d, b1.ToVector()) < Vector3.Dot(d, a0.ToVector()))
                return false;

            Point3 start = Vector3.Dot(d, a0.ToVector()) > Vector3.Dot(d, b0.ToVector()) ? a0 : b0;
            Point3 end = Vector3.Dot(d, a1.ToVector()) < Vector3.Dot(d, b1.ToVector()) ? a1 : b1;
            point1 = start.ToVector();
            point2 = end.ToVector();
            return true;
        }

        private static double[] Distances(Vector3 normal, Point3 onPlane, IList<Point3> vertices)
        {
            double[] d = new double[3];
            double scale = normal.Magnitude;
            for (int i = 0; i < 3; i++)
            {
                d[i] = Vector3.Dot(normal, new Vector3(onPlane, vertices[i]));
                if (Math.Abs(d[i]) < EPSILON * scale)
                    d[i] = 0;
            }
            return d;
        }

        private static bool SameSide(double[] d) => d[0] * d[1] > 0 && d[0] * d[2] > 0;

        /// <summary>
        /// The two points where the triangle meets the other plane: on the edges from the vertex
        /// alone on its side to the other two.
        /// </summary>
        private static void Cut(IList<Point3> p, double[] d, out Point3 c0, out Point3 c1)
        {
            int lone;
            if (d[0] * d[1] > 0) lone = 2;
            else if (d[0] * d[2] > 0) lone = 1;
            else if (d[1] * d[2] > 0 || d[0] != 0) lone = 0;
            else if (d[1] != 0) lone = 1;
            else lone = 2;

            int i1 = (lone + 1) % 3, i2 = (lone + 2) % 3;
            c0 = p[lone] + new Vector3(p[lone], p[i1]) * (d[lone] / (d[lone] - d[i1]));
            c1 = p[lone] + new Vector3(p[lone], p[i2]) * (d[lone] / (d[lone] - d[i2]));
        }

        /// <summary>
        /// Coplanar triangles, projected onto the coordinate plane the normal is steepest to:
        /// they meet when two edges cross or one triangle holds a vertex of the other.
        /// </summary>
        private static bool CoplanarIntersect(Vector3 normal, IList<Point3> u, IList<Point3> v)
        {
            double nx = Math.Abs(normal.X), ny = Math.Abs(normal.Y), nz = Math.Abs(normal.Z);
            int i0, i1;
            if (nx >= ny && nx >= nz) { i0 = 1; i1 = 2; }
            else if (ny >= nz) { i0 = 0; i1 = 2; }
            else { i0 = 0; i1 = 1; }

            Vector2[] a = new Vector2[3], b = new Vector2[3];
            for (int i = 0; i < 3; i++)
            {
                a[i] = new Vector2(u[i][i0], u[i][i1]);
                b[i] = new Vector2(v[i][i0], v[i][i1]);
            }

            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    if (EdgesCross(a[i], a[(i + 1) % 3], b[j], b[(j + 1) % 3]))
                        return true;

            return Contains(a, b[0]) || Contains(b, a[0]);
        }

        private static double Side(Vector2 a, Vector2 b, Vector2 p) => (b.X - a.X) * (p.Y - a.Y) - (b.Y - a.Y) * (p.X - a.X);

        private static bool EdgesCross(Vector2 a0, Vector2 a1, Vector2 b0, Vector2 b1)
        {
            return Side(a0, a1, b0) * Side(a0, a1, b1) <= 0 && Side(b0, b1, a0) * Side(b0, b1, a1) <= 0
                && Math.Max(a0.X, a1.X) >= Math.Min(b0.X, b1.X) && Math.Max(b0.X, b1.X) >= Math.Min(a0.X, a1.X)
                && Math.Max(a0.Y, a1.Y) >= Math.Min(b0.Y, b1.Y) && Math.Max(b0.Y, b1.Y) >= Math.Min(a0.Y, a1.Y);
        }

        private static bool Contains(Vector2[] t, Vector2 p)
        {
            double s0 = Side(t[0], t[1], p), s1 = Side(t[1], t[2], p), s2 = Side(t[2], t[0], p);
            return (s0 >= 0 && s1 >= 0 && s2 >= 0) || (s0 <= 0 && s1 <= 0 && s2 <= 0);
        }

        private static void Swap(ref Point3 p1, ref Point3 p2)
        {
            Point3 cos = p1;
            p1 = p2;
            p2 = cos;
        }
    }
}
