using System;

namespace MathLib
{
    /// <summary>
    /// Mutable reference type like Vector2: assignment shares the instance, and Normalize() and the
    /// setters change it for every holder.
    /// </summary>
    public class Vector3 : IComparable<Vector3>
    {
        #region Static Fields
        /// <summary>
        /// A new instance on every read, so a caller changing it cannot change the zero vector of
        /// the others.
        /// </summary>
        public static Vector3 ZERO => new Vector3(0);
        #endregion

        #region Properties
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public double Magnitude => Math.Sqrt(X * X + Y * Y + Z * Z);

        public Vector3 Normalized => Normalize(this);

        #endregion

        #region Constructors
        public Vector3(double value)
        {
            X = value;
            Y = value;
            Z = value;
        }

        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// The vector from p1 to p2.
        /// </summary>
        public Vector3(Point3 p1, Point3 p2)
        {
            X = p2.X - p1.X;
            Y = p2.Y - p1.Y;
            Z = p2.Z - p1.Z;
        }

        public Vector3(Vector3 v)
        {
            X = v.X;
            Y = v.Y;
            Z = v.Z;
        }

        /// <summary>
        /// Lies in the XY plane, Z is 0.
        /// </summary>
        public Vector3(Vector2 v)
        {
            X = v.X;
            Y = v.Y;
            Z = 0;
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
                        throw new IndexOutOfRangeException("You tried to access this vector at index: " + index);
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
                        throw new IndexOutOfRangeException("You tried to set this vector at index: " + index);
                }
            }
        }
        #endregion

        #region Conversions
        /// <summary>
        /// Lets Vector2 arguments reach Dot and Cross, as Triangulation calls them.
        /// </summary>
        public static implicit operator Vector3(Vector2 v) => new Vector3(v);
        #endregion

        #region Arithmetic operations with vectors
        public static Vector3 operator +(Vector3 v1, Vector3 v2) => new Vector3(v1.X + v2.X, v1.Y + v2.Y, v1.Z + v2.Z);
        public static Vector3 operator -(Vector3 v1, Vector3 v2) => new Vector3(v1.X - v2.X, v1.Y - v2.Y, v1.Z - v2.Z);
        public static Vector3 operator -(Vector3 v) => new Vector3(-v.X, -v.Y, -v.Z);
        public static Vector3 operator *(Vector3 vec, double scale) => new Vector3(vec.X * scale, vec.Y * scale, vec.Z * scale);
        public static Vector3 operator *(double scale, Vector3 vec) => vec * scale;
        /// <summary>
        /// Dividing by zero gives infinite or NaN components, not an exception.
        /// </summary>
        public static Vector3 operator /(Vector3 vec, double scale) => vec * (1 / scale);
        #endregion

        #region Comperative operators
        /// <summary>
        /// Ordering compares lengths only, as for Vector2.
        /// </summary>
        public static bool operator <(Vector3 v1, Vector3 v2) => v1.Magnitude < v2.Magnitude;
        public static bool operator >(Vector3 v1, Vector3 v2) => v1.Magnitude > v2.Magnitude;
        public static bool operator <=(Vector3 v1, Vector3 v2) => v1.Magnitude <= v2.Magnitude;
        public static bool operator >=(Vector3 v1, Vector3 v2) => v1.Magnitude >= v2.Magnitude;
        public static bool operator ==(Vector3 v1, Vector3 v2)
        {
            if (v1 is null && v2 is null)
                return true;
            if (v1 is null || v2 is null)
                return false;
            return (Math.Abs(v1.X - v2.X) <= double.Epsilon) && (Math.Abs(v1.Y - v2.Y) <= double.Epsilon) && (Math.Abs(v1.Z - v2.Z) <= double.Epsilon);
        }
        public static bool operator !=(Vector3 v1, Vector3 v2) => !(v1 == v2);
        #endregion

        #region Interface-implemented methods
        public int CompareTo(Vector3 other)
        {
            if (this < other)
                return -1;
            else if (this > other)
                return 1;
            else
                return 0;
        }
        public override int GetHashCode() => (int)((X + Y + Z) % int.MaxValue);
        public override bool Equals(object obj) => (obj as Vector3) == this;
        #endregion

        #region Object-related methods
        public override string ToString() => String.Format("({0}, {1}, {2})", X, Y, Z);
        public Point3 ToPoint() => new Point3(X, Y, Z);
        #endregion

        #region Methods

        /// <summary>
        /// A zero-length vector gives the zero vector, which is how Triangle tells a degenerate
        /// face by its normal.
        /// </summary>
        public static Vector3 Normalize(Vector3 vec)
        {
            double magnitude = vec.Magnitude;
            if (magnitude < double.Epsilon)
                return new Vector3(0);
            double inversedMagnitude = 1 / magnitude;
            return new Vector3(vec.X * inversedMagnitude, vec.Y * inversedMagnitude, vec.Z * inversedMagnitude);
        }
        /// <summary>
        /// Changes this instance in place.
        /// </summary>
        public void Normalize()
        {
            var v = Normalize(this);
            X = v.X;
            Y = v.Y;
            Z = v.Z;
        }
        public static double Dot(Vector3 v1, Vector3 v2) => v1.X * v2.X + v1.Y * v2.Y + v1.Z * v2.Z;
        public static Vector3 Cross(Vector3 v1, Vector3 v2) => new Vector3(v1.Y * v2.Z - v1.Z * v2.Y, v1.Z * v2.X - v1.X * v2.Z, v1.X * v2.Y - v1.Y * v2.X);
        /// <summary>
        /// Normal of the plane spanned by v1 and v2, not normalised: the cross product.
        /// </summary>
        public static Vector3 Normal(Vector3 v1, Vector3 v2) => Cross(v1, v2);
        /// <summary>
        /// Some vector at right angles to v: the cross product with the coordinate axis along which
        /// v is shortest, so it is never zero for a non-zero v.
        /// </summary>
        public static Vector3 Perpendicular(Vector3 v)
        {
            double ax = Math.Abs(v.X), ay = Math.Abs(v.Y), az = Math.Abs(v.Z);
            Vector3 axis = ax <= ay && ax <= az ? new Vector3(1, 0, 0) : ay <= az ? new Vector3(0, 1, 0) : new Vector3(0, 0, 1);
            return Cross(v, axis);
        }
        /// <summary>
        /// Same direction, not only parallel; zero vectors are never codirectional.
        /// </summary>
        public static bool IsCodirectional(Vector3 v1, Vector3 v2)
        {
            if (v1.Magnitude < double.Epsilon || v2.Magnitude < double.Epsilon)
                return false;
            return Normalize(v1) == Normalize(v2);
        }
        /// <summary>
        /// Rotates v by angle (radians, counterclockwise seen from the tip of axis) about axis
        /// through the origin (Rodrigues' formula); the axis need not be unit.
        /// </summary>
        public static Vector3 Rotate(Vector3 v, Vector3 axis, double angle)
        {
            Vector3 k = Normalize(axis);
            double cos = Math.Cos(angle), sin = Math.Sin(angle);
            return v * cos + Cross(k, v) * sin + k * (Dot(k, v) * (1 - cos));
        }
        #endregion
    }
}
