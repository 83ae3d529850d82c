using System;

namespace MathLib
{
    /// <summary>
    /// 3 x 3 matrix acting on column vectors (matrix * vector), so the columns of a rotation are
    /// the rotated X, Y and Z axes and its rows, after Transpose(), are the same axes.
    /// </summary>
    public class Matrix3
    {
        #region Private Fields

        private readonly double[,] _m = new double[3, 3];

        #endregion

        #region Constructors

        public Matrix3(double m11, double m12, double m13,
                       double m21, double m22, double m23,
                       double m31, double m32, double m33)
        {
            _m[0, 0] = m11; _m[0, 1] = m12; _m[0, 2] = m13;
            _m[1, 0] = m21; _m[1, 1] = m22; _m[1, 2] = m23;
            _m[2, 0] = m31; _m[2, 1] = m32; _m[2, 2] = m33;
        }

        public Matrix3(Matrix3 m)
        {
            Array.Copy(m._m, _m, 9);
        }

        /// <summary>
        /// Rotation from the angles A, B, C of a frame, in degrees: A about Z, B about Y, C about X,
        /// applied to a vector in the order C, B, A (Rz(A) * Ry(B) * Rx(C)), as ModelBase rotates a
        /// model with GL.Rotate.
        /// </summary>
        public Matrix3(double a, double b, double c)
        {
            double ca = Math.Cos(MathConstant.DegreesToRadians(a)), sa = Math.Sin(MathConstant.DegreesToRadians(a));
            double cb = Math.Cos(MathConstant.DegreesToRadians(b)), sb = Math.Sin(MathConstant.DegreesToRadians(b));
            double cc = Math.Cos(MathConstant.DegreesToRadians(c)), sc = Math.Sin(MathConstant.DegreesToRadians(c));

            _m[0, 0] = ca * cb; _m[0, 1] = ca * sb * sc - sa * cc; _m[0, 2] = ca * sb * cc + sa * sc;
            _m[1, 0] = sa * cb; _m[1, 1] = sa * sb * sc + ca * cc; _m[1, 2] = sa * sb * cc - ca * sc;
            _m[2, 0] = -sb;     _m[2, 1] = cb * sc;                _m[2, 2] = cb * cc;
        }

        #endregion

        #region Properties

        /// <summary>
        /// A new instance on every read, so filling one in leaves the others as they are.
        /// </summary>
        public static Matrix3 IDENTITY => new Matrix3(1, 0, 0, 0, 1, 0, 0, 0, 1);

        /// <summary>
        /// The rows are copied in and out, so changing a returned vector leaves the matrix as it is.
        /// </summary>
        public Vector3 Row0 { get { return GetRow(0); } set { SetRow(0, value); } }
        public Vector3 Row1 { get { return GetRow(1); } set { SetRow(1, value); } }
        public Vector3 Row2 { get { return GetRow(2); } set { SetRow(2, value); } }

        #endregion

        #region Methods

        /// <summary>
        /// Changes this instance in place.
        /// </summary>
        public void Transpose()
        {
            for (int i = 0; i < 3; i++)
            {
                for (int j = i + 1; j < 3; j++)
                {
                    double cos = _m[i, j];
                    _m[i, j] = _m[j, i];
                    _m[j, i] = cos;
                }
            }
        }

        /// <summary>
        /// The angles A, B, C in degrees (as X, Y, Z of the result) that the angle constructor turns
        /// back into this rotation; B stays within -90 to 90. At B = +-90 only A - C or A + C is
        /// defined, and C is taken as 0.
        /// </summary>
        public Vector3 ExtractEuler()
        {
            double cb = Math.Sqrt(_m[0, 0] * _m[0, 0] + _m[1, 0] * _m[1, 0]);
            double a, b, c;
            b = Math.Atan2(-_m[2, 0], cb);
            if (cb > 1e-9)
            {
                a = Math.Atan2(_m[1, 0], _m[0, 0]);
                c = Math.Atan2(_m[2, 1], _m[2, 2]);
            }
            else
            {
                a = Math.Atan2(-_m[0, 1], _m[1, 1]);
                c = 0;
            }
            return new Vector3(MathConstant.RadiansToDegrees(a), MathConstant.RadiansToDegrees(b), MathConstant.RadiansToDegrees(c));
        }

        public static Vector3 operator *(Matrix3 m, Vector3 v)
        {
            return new Vector3(
                m._m[0, 0] * v.X + m._m[0, 1] * v.Y + m._m[0, 2] * v.Z,
                m._m[1, 0] * v.X + m._m[1, 1] * v.Y + m._m[1, 2] * v.Z,
                m._m[2, 0] * v.X + m._m[2, 1] * v.Y + m._m[2, 2] * v.Z);
        }

        #endregion

        #region Private Members

        private Vector3 GetRow(int row) => new Vector3(_m[row, 0], _m[row, 1], _m[row, 2]);

        private void SetRow(int row, Vector3 v)
        {
            _m[row, 0] = v.X;
            _m[row, 1] = v.Y;
            _m[row, 2] = v.Z;
        }

        #endregion
    }
}
