/*
 * Point3 is a mutable 3D point whose coordinates are read and written by name or by index 0 to 2.
 * Its arithmetic operators add or subtract a Vector3 or another point and scale by a double. Each
 * operator returns a new Point3 and leaves its operands unchanged. Equality is per coordinate with
 * a tolerance of double.Epsilon, and the null cases are settled first. ToVector and Distance
 * connect the point to Vector3, and Distance measures the Vector3 running from the first point to
 * the second.
 */
using System;

namespace MathLib
{
    /// <summary>
    /// Mutable reference type like Vector3; a point moves by adding a Vector3 and turns into one
    /// with ToVector().
    /// </summary>
    public class Point3
    {
        #region Properties
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        #endregion

        #region Constructors
        public Point3(double value)
        {
            X = value;
            Y = value;
            Z = value;
        }

        public Point3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Copies the three coordinates into a new instance, so later changes to p do not reach the
        /// copy; a null p throws NullReferenceException on the first read.
        /// </summary>
        public Point3(Point3 p)
        {
            X = p.X;
            Y = p.Y;
            Z = p.Z;
        }
        #endregion

        #region Indexers
        /// <summary>
        /// 0 is X, 1 is Y, 2 is Z; any other index throws IndexOutOfRangeException.
        /// </summary>
        public double this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return X;
                    case 1:
                        return Y;
                    case 2:
                        return Z;
                    default:
                        throw new IndexOutOfRangeException("You tried to access this point at index: " + index);
                }
            }
            set
            {
                switch (index)
                {
                    case 0:
                        X = value;
                        break;
                    case 1:
                        Y = value;
                        break;
                    case 2:
                        Z = value;
                        break;
                    default:
                        throw new IndexOutOfRangeException("You tried to set this point at index: " + index);
                }
            }
        }
        #endregion

        #region Arithmetic operations
        /// <summary>
        /// Moves the point by the vector, for example (1, 2, 3) + (1, 0, -1) gives (2, 2, 2).
        /// </summary>
        public static Point3 operator +(Point3 p, Vector3 v) => new Point3(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        /// <summary>
        /// Componentwise sum, as in (P1 + P2) / 2 for a midpoint.
        /// </summary>
        public static Point3 operator +(Point3 p1, Point3 p2) => new Point3(p1.X + p2.X, p1.Y + p2.Y, p1.Z + p2.Z);
        public static Point3 operator -(Point3 p, Vector3 v) => new Point3(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        /// <summary>
        /// Componentwise difference, still a point; ToVector() turns it into the vector from p2 to p1.
        /// </summary>
        public static Point3 operator -(Point3 p1, Point3 p2) => new Point3(p1.X - p2.X, p1.Y - p2.Y, p1.Z - p2.Z);
        public static Point3 operator *(Point3 p, double scale) => new Point3(p.X * scale, p.Y * scale, p.Z * scale);
        /// <summary>
        /// Multiplies by the reciprocal, so (2, 4, 6) / 2 becomes (2, 4, 6) * 0.5 = (1, 2, 3); with
        /// scale 0 the factor is infinity, so non-zero coordinates become infinite and zero ones
        /// NaN.
        /// </summary>
        public static Point3 operator /(Point3 p, double scale) => p * (1 / scale);
        #endregion

        #region Comperative operators
        /// <summary>
        /// The is null tests do not call this operator again, so comparing against null does not
        /// recurse.
        /// </summary>
        public static bool operator ==(Point3 p1, Point3 p2)
        {
            if (p1 is null && p2 is null)
                return true;
            if (p1 is null || p2 is null)
                return false;
            // A tolerance of double.Epsilon, as for Vector2, is practically exact equality.
            return (Math.Abs(p1.X - p2.X) <= double.Epsilon) && (Math.Abs(p1.Y - p2.Y) <= double.Epsilon) && (Math.Abs(p1.Z - p2.Z) <= double.Epsilon);
        }
        public static bool operator !=(Point3 p1, Point3 p2) => !(p1 == p2);
        #endregion

        #region Interface-implemented methods
        /// <summary>
        /// Example: (1, 2, 3) sums to 6 and hashes to 6, as does any permutation of those
        /// coordinates.
        /// </summary>
        public override int GetHashCode() => (int)((X + Y + Z) % int.MaxValue);
        public override bool Equals(object obj) => (obj as Point3) == this;
        #endregion

        #region Object-related methods
        public override string ToString() => String.Format("({0}, {1}, {2})", X, Y, Z);
        /// <summary>
        /// The returned vector is a separate instance; changing it does not move this point.
        /// </summary>
        public Vector3 ToVector() => new Vector3(X, Y, Z);
        #endregion

        #region Methods
        /// <summary>
        /// Vector3(p1, p2) is p2 minus p1, so (0, 0, 0) and (1, 2, 2) give sqrt(1 + 4 + 4) = 3.
        /// </summary>
        public static double Distance(Point3 p1, Point3 p2) => new Vector3(p1, p2).Magnitude;
        #endregion
    }
}
