/*
 * Provides a mutable 2D vector of doubles with arithmetic, comparison, formatting and geometric
 * helpers. Equality compares components, while the ordering operators and CompareTo compare
 * magnitudes only, so unequal vectors of the same length order as equal. The instance forms of
 * Dot, Angle, Projection, IsUnitVector and IsNullOrEmpty forward to their static versions with
 * this as the first argument.
 */
using System;

namespace MathLib
{
    public class Vector2 : IEquatable<Vector2>, IComparable<Vector2>, IComparable, IFormattable
    {
        #region Properties
        public double X { get; set; }
        public double Y { get; set; }

        public double Magnitude         => Math.Sqrt(X * X + Y * Y);
        public double MagnitudeSquared  => X * X + Y * Y;

        public Vector2 Normalized => Normalize(this);

        #endregion

        #region Constructors
        public Vector2(double value)
        {
            X = value;
            Y = value;
        }

        public Vector2(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Holds the displacement from p1 to p2, so p1 (1,1) and p2 (4,5) give (3,4).
        /// </summary>
        public Vector2(Point2 p1, Point2 p2)
        {
            X = p2.X - p1.X;
            Y = p2.Y - p1.Y;
        }

        /// <summary>
        /// Copies the components, so later changes to v do not affect the new vector.
        /// </summary>
        public Vector2(Vector2 v)
        {
            X = v.X;
            Y = v.Y;
        }

        #endregion

        #region Indexers
        /// <summary>
        /// Index 0 is X and 1 is Y; any other index throws IndexOutOfRangeException on both get and
        /// set.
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
                    default:
                        throw new IndexOutOfRangeException("You tried to set this vector at index: " + index);
                }
            }
        }
        #endregion

        #region Arithmetic operations with vectors
        public static Vector2 operator +(Vector2 v1, Vector2 v2) => new Vector2(v1.X + v2.X, v1.Y + v2.Y);
        public static Vector2 operator -(Vector2 v1, Vector2 v2) => new Vector2(v1.X - v2.X, v1.Y - v2.Y);
        public static Vector2 operator -(Vector2 v) => new Vector2(-v.X, -v.Y);
        public static Vector2 operator *(Vector2 vec, double scale) => new Vector2(vec.X * scale, vec.Y * scale);
        public static Vector2 operator *(double scale, Vector2 vec) => vec * scale;
        /// <summary>
        /// Multiplies by the reciprocal, so a zero scale gives infinite or NaN components under
        /// double arithmetic rather than an exception.
        /// </summary>
        public static Vector2 operator /(Vector2 vec, double scale) => vec * (1 / scale);
        #endregion

        #region Comperative operators
        /// <summary>
        /// Ordering compares Magnitude only, so (1,0) and (0,1) are neither less nor greater than
        /// each other.
        /// </summary>
        public static bool operator <(Vector2 v1, Vector2 v2) => v1.Magnitude < v2.Magnitude;
        public static bool operator >(Vector2 v1, Vector2 v2) => v1.Magnitude > v2.Magnitude;
        public static bool operator <=(Vector2 v1, Vector2 v2) => v1.Magnitude <= v2.Magnitude;
        public static bool operator >=(Vector2 v1, Vector2 v2) => v1.Magnitude >= v2.Magnitude;
        public static bool operator ==(Vector2 v1, Vector2 v2)
        {
            if (v1 is null && v2 is null)
                return true;
            if (v1 is null || v2 is null)
                return false;
            // double.Epsilon is the smallest positive double, so this amounts to an exact
            // component comparison.
            return (Math.Abs(v1.X - v2.X) <= double.Epsilon) && (Math.Abs(v1.Y - v2.Y) <= double.Epsilon);
        }
        public static bool operator !=(Vector2 v1, Vector2 v2) => !(v1 == v2);
        #endregion

        #region Interface-implemented methods
        public int CompareTo(Vector2 other)
        {
            // Returns 0 for equal magnitudes even when == is false, as with (3,4) and (5,0).
            if (this < other)
                return -1;
            else if (this > other)
                return 1;
            else
                return 0;
        }
        public int CompareTo(object obj)
        {
            Vector2 v = obj as Vector2;

            if (v is null)
                throw new ArgumentException("Cannot compare a Vector to a non-Vector.\nThe argument provided is a type of " + obj.GetType());

            return this < v ? -1 : this > v ? 1 : 0;
        }
        /// <summary>
        /// Equal vectors get equal codes; the sum is truncated, so (1.5, 2.25) gives 3, and (1,2)
        /// and (2,1) share a code.
        /// </summary>
        public override int GetHashCode() => (int)((X + Y) % int.MaxValue);
        public bool Equals(Vector2 other) => other == this;
        public override bool Equals(object obj) => (obj as Vector2) == this;
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (String.IsNullOrEmpty(format))
                return String.Format("({0}, {1})", X, Y);
            // A leading x or y selects one component and the rest is its numeric format, so "xF2"
            // gives X formatted with F2. Any other format applies whole to both components inside
            // parentheses.
            char f = format[0];
            string rest = null;
            if (format.Length > 1)
                rest = format.Substring(1);
            switch (f)
            {
                case 'x':
                    return X.ToString(rest, formatProvider);
                case 'y':
                    return Y.ToString(rest, formatProvider);
                default:
                    return String.Format("({0}, {1})", X.ToString(format, formatProvider), Y.ToString(format, formatProvider));
            }
        }
        #endregion

        #region Object-related methods
        public override string ToString() => ToString(null, null);
        public Point2 ToPoint() => new Point2(X, Y);
        #endregion

        #region Other useful operations
        public static void Swap(ref Vector2 v1, ref Vector2 v2)
        {
            // Swaps the references held by the two variables; neither vector object is changed.
            Vector2 cos = v1;
            v1 = v2;
            v2 = cos;
        }
        #endregion

        #region Methods

        public static Vector2 Normalize(Vector2 vec)
        {
            // A magnitude below double.Epsilon can only be zero, so only a zero vector throws.
            // Example: (3,4) has magnitude 5 and becomes (0.6, 0.8).
            if (vec.Magnitude < double.Epsilon)
                throw new DivideByZeroException("Can not normalize a vector when it's magnitude is zero");
            double inversedMagnitude = 1 / vec.Magnitude;
            return new Vector2(vec.X * inversedMagnitude, vec.Y * inversedMagnitude);
        }
        /// <summary>
        /// Unlike the Normalized property, this overwrites X and Y of this instance.
        /// </summary>
        public void Normalize()
        {
            var v = Normalize(this);
            X = v.X;
            Y = v.Y;
        }
        /// <summary>
        /// Uses ==, so only null or an exactly zero vector counts as empty.
        /// </summary>
        public static bool IsNullOrEmpty(Vector2 v) => v == null || v == new Vector2(0,0);
        public bool IsNullOrEmpty() => IsNullOrEmpty(this);
        public static double Dot(Vector2 v1, Vector2 v2) => v1.X * v2.X + v1.Y * v2.Y;
        public double Dot(Vector2 vec) => Dot(this, vec);
        /// <summary>
        /// The result is in radians, taken from Math.Acos of the cosine between the two vectors.
        /// </summary>
        public static double Angle(Vector2 v1, Vector2 v2) => Math.Acos(Dot(v1, v2) / (v1.Magnitude * v2.Magnitude));
        public double Angle(Vector2 vec) => Angle(this, vec);
        /// <summary>
        /// The absolute value drops the sign, so the result is the projection's length: (3,4) onto
        /// (0,2) gives 8 / 2 = 4.
        /// </summary>
        public static double Projection(Vector2 vector, Vector2 direction) => Math.Abs(Dot(vector, direction) / direction.Magnitude);
        public double Projection(Vector2 direction) => Projection(this, direction);

        public static double Projection(Vector2 vector, Point2 point)
        {
            // Works on a copy so that normalizing leaves the caller's vector unchanged. The result
            // is signed, unlike the overload above, and measures the vector from Point2(0) to
            // point.
            Vector2 v = new Vector2(vector);
            v.Normalize();
            Vector2 dist = new Vector2(new Point2(0), point);
            return Dot(v, dist);
        }
        public double Projection(Point2 point) => Projection(this, point);


        /// <summary>
        /// A tolerance of double.Epsilon means the magnitude must equal 1 essentially exactly.
        /// </summary>
        public static bool IsUnitVector(Vector2 vec) => Math.Abs(vec.Magnitude - 1) <= double.Epsilon;
        public bool IsUnitVector() => IsUnitVector(this);
        /// <summary>
        /// Check if vectors are perpendicular
        /// </summary>
        public static bool IsPerpendicular(Vector2 v1, Vector2 v2) => Math.Abs(Dot(v1, v2)) < double.Epsilon;
        #endregion
    }
}
