/*
 * A polygon in 3D, made of an ordered list of vertices and a normal that is stored as passed and
 * never derived from the vertices. Each vertex joins the next one, and the last joins back to the
 * first, to form the edges that IntersectWithPlane tests against a plane. Center splits the
 * polygon into triangles that all share the first vertex and averages their centroids, weighted by
 * area. BoundingBox scans the vertices again on every read.
 */
using System.Collections.Generic;

namespace MathLib
{
    public class Polygon3
    {
        #region Private Fields

        private Vector3 _normal;
        private BoundingBox _BoundingBox;

        #endregion

        #region Constructors

        public Polygon3(Vector3 normal)
        {
            _normal = normal;
            this.Vertices = new List<Point3>();
        }

        public Polygon3(Vector3 normal, List<Point3> vertices)
        {
            _normal = normal;
            this.Vertices = vertices;
        }

        #endregion

        #region Public Members

        #region Properties

        public Vector3 Normal
        {
            get
            {
                return _normal;
            }
        }

        /// <summary>
        /// Neither BoundingBox nor Center is cached, so replacing or editing this list shows up on
        /// their next read.
        /// </summary>
        public List<Point3> Vertices { get; set; }

        public BoundingBox BoundingBox
        {
            get
            {
                _BoundingBox = this.GetBoundingBox();
                return _BoundingBox;
            }
            protected set
            {
                _BoundingBox = value;
            }
        }

        public Point3 Center
        {
            get
            {
                Point3 center = new Point3(0);
                double sumSquare = 0;

                // Take the square (0,0,0), (2,0,0), (2,2,0), (0,2,0). It splits into two triangles
                // of area 2, with centroids (4/3,2/3,0) and (2/3,4/3,0). Their area-weighted sum
                // is (4,4,0), and dividing by the total area 4 gives (1,1,0). With fewer than
                // three vertices no triangle is added and the divisor stays 0.
                for (int i = 2; i < this.Vertices.Count; i++)
                {
                    Triangle t = new Triangle(this.Vertices[0], this.Vertices[i - 1], this.Vertices[i]);
                    Point3 c = t.Center;
                    double s = t.Square;
                    c *= s;
                    center += c.ToVector();
                    sumSquare += s;
                }

                return center / sumSquare;
            }
        }
        #endregion

        #region Methods

        public List<Point3> IntersectWithPlane(Plane plane)
        {
            Point3 result;
            List<Point3> results = new List<Point3>();
            for (int i = 0; i < Vertices.Count - 1; i++)
            {
                result = plane.IntersectSegment(Vertices[i], Vertices[i + 1]);
                if (result != null)
                {
                    results.Add(result);
                }
            }
            // This is the closing edge, from the last vertex back to the first, so the list needs
            // at least one vertex.
            result = plane.IntersectSegment(Vertices[Vertices.Count - 1], Vertices[0]);
            if (result != null)
            {
                results.Add(result);
            }

            return results;
        }

        #endregion

        #endregion
        
        #region Protected Members

        protected BoundingBox GetBoundingBox()
        {
            // Min starts at the largest double and Max at the most negative one, so the first
            // vertex sets both. With a null or empty list the box is returned inverted.
            BoundingBox bb = new BoundingBox(new Point3(double.MaxValue), new Point3(double.MinValue));
            if (Vertices != null)
            {
                foreach (Point3 v in Vertices)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        // The new extremes are written through the indexers of bb.Min and bb.Max,
                        // one axis at a time.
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
            return bb;
        }
        #endregion
    }
}
