using System.Collections.Generic;

namespace MathLib
{
    /// <summary>
    /// Axis-aligned box held as its Min and Max corners; callers grow it by writing into the
    /// corners' components, so nothing keeps Min below Max.
    /// </summary>
    public class BoundingBox
    {
        #region Constructors

        public BoundingBox(Vector3 min, Vector3 max)
        {
            this.Min = min;
            this.Max = max;
        }

        /// <summary>
        /// Copies the points, so growing the box leaves them unchanged.
        /// </summary>
        public BoundingBox(Point3 min, Point3 max)
            : this(min.ToVector(), max.ToVector())
        {
        }

        /// <summary>
        /// Cube with sides of length size around center.
        /// </summary>
        public BoundingBox(double size, Point3 center)
            : this(center.ToVector() - new Vector3(size / 2), center.ToVector() + new Vector3(size / 2))
        {
        }

        /// <summary>
        /// Cube with sides of length size around the origin.
        /// </summary>
        public BoundingBox(double size)
            : this(size, new Point3(0))
        {
        }

        #endregion

        #region Properties

        public Vector3 Min { get; set; }

        public Vector3 Max { get; set; }

        /// <summary>
        /// The eight corners; bit 0 of the index picks Max.X, bit 1 Max.Y and bit 2 Max.Z, so 0 to 3
        /// form the bottom face and 4 to 7 the top face.
        /// </summary>
        public List<Point3> Corners
        {
            get
            {
                List<Point3> corners = new List<Point3>();
                for (int i = 0; i < 8; i++)
                {
                    corners.Add(new Point3((i & 1) == 0 ? Min.X : Max.X, (i & 2) == 0 ? Min.Y : Max.Y, (i & 4) == 0 ? Min.Z : Max.Z));
                }
                return corners;
            }
        }

        #endregion

        public override string ToString()
        {
            return string.Format("{{Min:{0} Max:{1}}}", Min, Max);
        }
    }
}
