using System;
using System.Collections.Generic;
using System.Linq;

namespace MathLib
{
    /// <summary>
    /// Three-vertex face with an optional per-vertex normal list, a lazily computed face normal and
    /// a cached bounding box.
    /// </summary>
    public class Triangle
    {
        #region Fields
        /// <summary>
        /// Set by every change to Vertices or Normal and cleared only by GetBoundingBox; editing
        /// the list in place does not set it.
        /// </summary>
        private bool _NeedRecomputeBB;
        private Vector3 _normal;
        private IList<Point3> _Vertices;
        private BoundingBox _BoundingBox;
        #endregion Fields

        #region Constructors
        public Triangle()
        {
            this.Vertices = new List<Point3>();
            this.Normals = new List<Vector3>();
        }

        public Triangle(Point3 vertex1, Point3 vertex2, Point3 vertex3)
            : this()
        {
            this.Vertices = new List<Point3> { vertex1, vertex2, vertex3 };
            this._NeedRecomputeBB = true;
        }

        public Triangle(Point3 vertex1, Point3 vertex2, Point3 vertex3, Vector3 normal1, Vector3 normal2, Vector3 normal3)
            : this(vertex1, vertex2, vertex3)
        {
            // Per-vertex normals are stored at unit length.
            this.Normals = new List<Vector3> { normal1.Normalized, normal2.Normalized, normal3.Normalized };
            this._NeedRecomputeBB = true;
        }

        public Triangle(IList<Point3> vertices)
            : this()
        {
            this.Vertices = vertices;
            this._NeedRecomputeBB = true;
        }

        #endregion Constructors

        #region Public Instance Members

        public Vector3 Normal
        {
            get
            {
                // Computed on first read and kept until Vertices is assigned a new list.
                return this._normal ?? (this._normal = Triangle.CalcNormal(this));
            }

            set
            {
                this._normal = value;
                this._NeedRecomputeBB = true;
            }
        }

        public IList<Point3> Vertices
        {
            get { return this._Vertices; }
            set
            {
                this._Vertices = value;
                this._normal = null;
                this._NeedRecomputeBB = true;
            }
        }

        public IList<Vector3> Normals { get; set; }

        public Point3 Center
        {
            get
            {
                Point3 p1 = this.Vertices[0], p2 = this.Vertices[1], p3 = this.Vertices[2];
                return new Point3((p1.X + p2.X + p3.X) / 3, (p1.Y + p2.Y + p3.Y) / 3, (p1.Z + p2.Z + p3.Z) / 3);
            }
        }

        /// <summary>
        /// Area from the projections onto the three coordinate planes; for example, the points
        /// (0,0,0), (1,0,0), (0,1,0) give Area_12 = 1 and the other two 0, so the area is 0.5.
        /// </summary>
        public double Square
        {
            get
            {
                Point3 p1 = this.Vertices[0], p2 = this.Vertices[1], p3 = this.Vertices[2];
                double Area_12 = p1.X * (p2.Y - p3.Y) + p2.X * (p3.Y - p1.Y) + p3.X * (p1.Y - p2.Y);
                double Area_23 = p1.Y * (p2.Z - p3.Z) + p2.Y * (p3.Z - p1.Z) + p3.Y * (p1.Z - p2.Z);
                double Area_13 = p1.Z * (p2.X - p3.X) + p2.Z * (p3.X - p1.X) + p3.Z * (p1.X - p2.X);
                return Math.Sqrt(Area_12 * Area_12 + Area_23 * Area_23 + Area_13 * Area_13) / 2;
            }
        }

        public BoundingBox BoundingBox
        {
            get
            {
                if (this._NeedRecomputeBB)
                {
                    this._BoundingBox = this.GetBoundingBox();
                }
                return this._BoundingBox;
            }
            protected set
            {
                this._BoundingBox = value;
            }
        }

        public void CalcNormal()
        {
            this._normal = Triangle.CalcNormal(this);
        }

        public bool Intersect(Triangle triangle, out bool coplanar, out Point3 point1, out Point3 point2)
        {
            Vector3 point1_, point2_;
            var result = TriangleIntersector.TriTriIntersect(this, triangle, out coplanar, out point1_, out point2_);
            point1 = point1_.ToPoint();
            point2 = point2_.ToPoint();
            return result;
        }

        public Point3 Intersect(Point3 p1, Point3 p2)
        {
            return Triangle.Intersect(this, p1, p2);
        }

        public Point3 Intersect(Point3 p, Vector3 v)
        {
            return Triangle.Intersect(this, p, v);
        }

        public double Distance(Point3 point)
        {
            Point3 point1 = this.Vertices[0];
            // Plane constant such that the normal dotted with any vertex, plus A, gives zero.
            double A = -(this.Normal.X * point1.X + this.Normal.Y * point1.Y + this.Normal.Z * point1.Z);

            // Signed distance: positive on the side the normal points to, and true length only
            // when the normal is unit.
            return Vector3.Dot(this.Normal, new Vector3(new Point3(0), point)) + A;
        }
        #endregion Public Instances Members

        #region Protected Members

        protected BoundingBox GetBoundingBox()
        {
            // The float range is the starting point, so coordinates beyond it are not captured.
            BoundingBox bb = new BoundingBox(new Vector3(Single.MaxValue, Single.MaxValue, Single.MaxValue),
                new Vector3(-Single.MaxValue, -Single.MaxValue, -Single.MaxValue));
            if (this.Vertices != null)
            {
                foreach (Point3 v in this.Vertices)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        if (v[i] < bb.Min[i])
                        {
                            bb.Min[i] = v[i];
                        }
                        if (v[i] > bb.Max[i])
                        {
                            bb.Max[i] = v[i];
                        }
                    }
                }
            }
            this._NeedRecomputeBB = false;
            return bb;
        }

        #endregion Protected Members

        #region Public Static Members

        public static Vector3 CalcNormal(Triangle triangle)
        {
            Vector3 v1 = new Vector3(triangle.Vertices[0], triangle.Vertices[1]);
            Vector3 v2 = new Vector3(triangle.Vertices[0], triangle.Vertices[2]);
            // Winding order 0,1,2 sets the normal's sign.
            return Vector3.Normal(v1, v2).Normalized;
        }

        /// <summary>
        /// True when the triangles share two vertices, meaning a common edge; the skips stop one
        /// shared vertex from counting twice.
        /// </summary>
        public static bool IsNeighbours(Triangle t1, Triangle t2)
        {
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    // Compares with ==, so whether this matches by reference or by value depends
                    // on Point3.
                    if (t1.Vertices[i] == t2.Vertices[j])
                    {
                        for (int n = 0; n < 3; n++)
                        {
                            if (n == i)
                            {
                                continue;
                            }
                            for (int k = 0; k < 3; k++)
                            {
                                if (k == j)
                                {
                                    continue;
                                }
                                if (t1.Vertices[n] == t2.Vertices[k])
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Intersects the line through p1 and p2 with the triangle's plane; the point may lie
        /// outside the triangle and outside the segment.
        /// </summary>
        public static Point3 Intersect(Triangle t, Point3 p1, Point3 p2)
        {
            double A, B, C, D, rp, rq;
            A = t.Normal.X;
            B = t.Normal.Y;
            C = t.Normal.Z;
            D = -(A * t.Vertices[0].X + B * t.Vertices[0].Y + C * t.Vertices[0].Z);
            rp = A * p1.X + B * p1.Y + C * p1.Z + D;
            rq = A * (p1.X - p2.X) + B * (p1.Y - p2.Y) + C * (p1.Z - p2.Z);
            // Null when the line runs parallel to the plane.
            if (rq == 0) return null;
            // Parameter along p1 to p2, with 0 at p1 and 1 at p2.
            double t1 = rp / rq;

            Point3 p = p1 + t1 * new Vector3(p1, p2);
            return p;
        }

        /// <summary>
        /// Intersects the line p + k*v with the plane; k may be negative, so points behind p count.
        /// </summary>
        public static Point3 Intersect(Triangle t, Point3 p, Vector3 v)
        {
            double rq = Vector3.Dot(t.Normal, v);
            if (rq == 0) return null;
            double k = -Vector3.Dot(t.Normal, new Vector3(t.Vertices[0], p)) / rq;
            return p + k * v;
        }


        public static int Intersect(Triangle T, Point3 O, Vector3 V, out Point3 I)
        {
            I = null;
            // Normalising makes rayParameter a distance whenever the normal is unit.
            V = V.Normalized;

            if (T.Normal == Vector3.ZERO)       // Triangle is degenerate.
            {
                return -1;                      // Do not deal with this case.
            }

            double dist = Vector3.Dot(T.Normal, new Vector3(T.Vertices[0], O));
            double dot = Vector3.Dot(T.Normal, V);

            if (Math.Abs(dot) < Double.Epsilon) // Direction of ray is parallel to triangle plane.
            {
                if (dist == 0)                  // Ray origin is on triangle plane.
                {
                    return 3;                   // Ray origin is on the triangle plane.
                }
                else                            // Ray origin is not on the triangle plane.
                {
                    return 0;                   // Ray does not intersect the triangle.
                }
            }

            // Ray is not parallel to the triangle plane.
            double rayParameter = -dist / dot;

            // Test if line containing ray intersects triangle.
            if (rayParameter < 0)               // Line containing the ray does not intersect the triangle.
            {
                return 0;                       // Ray does not intersect the triangle.
            }

            // Line containing the ray intersects the triangle.
            I = O + rayParameter * V.Normalized;         // Compute the intersection point of the ray and triangle.

            // Is I inside T?
            Vector3 diff = new Vector3(T.Vertices[0], T.Vertices[1]);
            Vector3 edge1 = new Vector3(T.Vertices[0], T.Vertices[2]);

            double a00 = Vector3.Dot(diff, diff);
            double a01 = Vector3.Dot(diff, edge1);
            double a11 = Vector3.Dot(edge1, edge1);
            // Negative of the Gram determinant; it is zero for collinear edges, which makes the
            // division below non-finite.
            double det = a01 * a01 - a00 * a11;

            Vector3 diff2 = new Vector3(T.Vertices[0], I);
            double b0 = Vector3.Dot(diff2, diff);
            double b1 = Vector3.Dot(diff2, edge1);

            // Compute the parameters for I = triVertex[0] + t0 * edge0 + t1 * edge1.
            double p0 = (a01 * b1 - a11 * b0) / det;
            double p1 = (a01 * b0 - a00 * b1) / det;

            // Test if I is in domain D = { (x,y) | 0 <= x, 0 <= y, x + y <= 1}.
            if ((p0 < 0) || (p0 > 1) || (p1 < 0) || (p0 + p1 > 1))
            {
                return 0;                  // Ray does not intersect the triangle.
            }

            return 1;                       // Ray intersects triangle.
        }

        /// <summary>
        /// Same test but gives the distance d along the ray; 2 means the ray leaves through the
        /// normal side (dot &gt; 0) and 1 means it enters.
        /// </summary>
        public static int Intersect(Triangle T, Point3 O, Vector3 V, out double d)
        {
            d = 0;
            V = V.Normalized;

            if (T.Normal == Vector3.ZERO)       // Triangle is degenerate.
            {
                return -1;                      // Do not deal with this case.
            }

            double dist = Vector3.Dot(T.Normal, new Vector3(T.Vertices[0], O));
            double dot = Vector3.Dot(T.Normal, V);

            if (Math.Abs(dot) < Double.Epsilon) // Direction of ray is parallel to triangle plane.
            {
                if (dist == 0)                  // Ray origin is on triangle plane.
                {
                    return 3;                   // Ray origin is on the triangle plane.
                }
                else                            // Ray origin is not on the triangle plane.
                {
                    return 0;                   // Ray does not intersect the triangle.
                }
            }

            // Ray is not parallel to the triangle plane.
            d = -dist / dot;

            // Test if line containing ray intersects triangle.
            if (d < 0)               // Line containing the ray does not intersect the triangle.
            {
                return 0;                       // Ray does not intersect the triangle.
            }

            // Is I inside T?
            Vector3 diff = new Vector3(T.Vertices[0], T.Vertices[1]);
            Vector3 edge1 = new Vector3(T.Vertices[0], T.Vertices[2]);

            double a00 = Vector3.Dot(diff, diff);
            double a01 = Vector3.Dot(diff, edge1);
            double a11 = Vector3.Dot(edge1, edge1);
            double det = a01 * a01 - a00 * a11;

            // Rebuilds the hit point from d because no point is returned.
            Vector3 diff2 = new Vector3(T.Vertices[0], O + d * V.Normalized);
            double b0 = Vector3.Dot(diff2, diff);
            double b1 = Vector3.Dot(diff2, edge1);

            // Compute the parameters for I = triVertex[0] + t0 * edge0 + t1 * edge1.
            double p0 = (a01 * b1 - a11 * b0)/det;
            double p1 = (a01 * b0 - a00 * b1)/det;

            // Test if I is in domain D = { (x,y) | 0 <= x, 0 <= y, x + y <= 1}.
            if ((p0 < 0) || (p0 > 1) || (p1 < 0) || (p0 + p1 > 1))
            {
                return 0;                  // Ray does not intersect the triangle.
            }


            if (dot > 0)
            {
                return 2;
            }
            return 1;                       // Ray intersects triangle.
        }

        /// <summary>
        /// Like the method above but without the d &lt; 0 rejection, so hits behind the origin also
        /// count and d comes back negative for them.
        /// </summary>
        public static int IntersectNeg(Triangle T, Point3 O, Vector3 V, out double d)
        {
            d = 0;
            V = V.Normalized;

            if (T.Normal == Vector3.ZERO)       // Triangle is degenerate.
            {
                return -1;                      // Do not deal with this case.
            }

            double dist = Vector3.Dot(T.Normal, new Vector3(T.Vertices[0], O));
            double dot = Vector3.Dot(T.Normal, V);

            if (Math.Abs(dot) < Double.Epsilon) // Direction of ray is parallel to triangle plane.
            {
                if (dist == 0)                  // Ray origin is on triangle plane.
                {
                    return 3;                   // Ray origin is on the triangle plane.
                }
                else                            // Ray origin is not on the triangle plane.
                {
                    return 0;                   // Ray does not intersect the triangle.
                }
            }

            // Ray is not parallel to the triangle plane.
            d = -dist / dot;

            // Is I inside T?
            Vector3 diff = new Vector3(T.Vertices[0], T.Vertices[1]);
            Vector3 edge1 = new Vector3(T.Vertices[0], T.Vertices[2]);

            double a00 = Vector3.Dot(diff, diff);
            double a01 = Vector3.Dot(diff, edge1);
            double a11 = Vector3.Dot(edge1, edge1);
            double det = a01 * a01 - a00 * a11;

            Vector3 diff2 = new Vector3(T.Vertices[0], O + d * V.Normalized);
            double b0 = Vector3.Dot(diff2, diff);
            double b1 = Vector3.Dot(diff2, edge1);

            // Compute the parameters for I = triVertex[0] + t0 * edge0 + t1 * edge1.
            double p0 = (a01 * b1 - a11 * b0) / det;
            double p1 = (a01 * b0 - a00 * b1) / det;

            // Test if I is in domain D = { (x,y) | 0 <= x, 0 <= y, x + y <= 1}.
            if ((p0 < 0) || (p0 > 1) || (p1 < 0) || (p0 + p1 > 1))
            {
                return 0;                  // Ray does not intersect the triangle.
            }


            if (dot > 0)
            {
                return 2;
            }
            return 1;                       // Ray intersects triangle.
        }
        #endregion Public Static Members
    }
}
