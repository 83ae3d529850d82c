using System;

namespace MathLib
{
    /// <summary>
    /// 4 x 4 matrix acting on row vectors (vector * matrix), the layout GL.LoadMatrix takes: a
    /// translation sits in M41 to M43 and Position.ViewMatrix * View.ProjectionMatrix first views,
    /// then projects, as SceneCamera.WorldToDisplay reads it.
    /// </summary>
    public class Matrix4
    {
        #region Private Fields

        private readonly double[,] _m = new double[4, 4];

        #endregion

        #region Constructors

        private Matrix4()
        {
        }

        /// <summary>
        /// Pose of a frame: the rotation of Matrix3(a, b, c) (angles in degrees) followed by the
        /// translation x, y, z.
        /// </summary>
        public Matrix4(double x, double y, double z, double a, double b, double c)
        {
            Matrix3 r = new Matrix3(a, b, c);
            // Row vectors take the transposed rotation, so the rows hold the rotated axes.
            r.Transpose();
            SetRow(0, r.Row0, 0);
            SetRow(1, r.Row1, 0);
            SetRow(2, r.Row2, 0);
            SetRow(3, new Vector3(x, y, z), 1);
        }

        #endregion

        #region Properties

        public double M11 => _m[0, 0];
        public double M12 => _m[0, 1];
        public double M13 => _m[0, 2];
        public double M14 => _m[0, 3];
        public double M21 => _m[1, 0];
        public double M22 => _m[1, 1];
        public double M23 => _m[1, 2];
        public double M24 => _m[1, 3];
        public double M31 => _m[2, 0];
        public double M32 => _m[2, 1];
        public double M33 => _m[2, 2];
        public double M34 => _m[2, 3];
        public double M41 => _m[3, 0];
        public double M42 => _m[3, 1];
        public double M43 => _m[3, 2];
        public double M44 => _m[3, 3];

        #endregion

        #region Methods

        public Vector3 ExtractTranslation() => new Vector3(M41, M42, M43);

        /// <summary>
        /// The angles A, B, C in degrees of the rotation part, as Matrix3.ExtractEuler gives them.
        /// </summary>
        public Vector3 ExtractEuler()
        {
            return new Matrix3(M11, M21, M31, M12, M22, M32, M13, M23, M33).ExtractEuler();
        }

        public static Matrix4 operator *(Matrix4 left, Matrix4 right)
        {
            Matrix4 result = new Matrix4();
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    double sum = 0;
                    for (int k = 0; k < 4; k++)
                    {
                        sum += left._m[i, k] * right._m[k, j];
                    }
                    result._m[i, j] = sum;
                }
            }
            return result;
        }

        /// <summary>
        /// World to camera: the camera sits at eye, looks along -Z towards target, with up as near
        /// to Y as it can be.
        /// </summary>
        public static Matrix4 LookAt(Point3 eye, Point3 target, Vector3 up)
        {
            Vector3 z = new Vector3(target, eye).Normalized;
            Vector3 x = Vector3.Cross(up, z).Normalized;
            Vector3 y = Vector3.Cross(z, x).Normalized;
            Vector3 e = eye.ToVector();

            Matrix4 result = new Matrix4();
            for (int i = 0; i < 3; i++)
            {
                result._m[i, 0] = x[i];
                result._m[i, 1] = y[i];
                result._m[i, 2] = z[i];
            }
            result.SetRow(3, new Vector3(-Vector3.Dot(x, e), -Vector3.Dot(y, e), -Vector3.Dot(z, e)), 1);
            return result;
        }

        /// <summary>
        /// Symmetric perspective projection; fovy is the vertical angle in radians and aspect the
        /// width over the height.
        /// </summary>
        public static Matrix4 CreatePerspectiveFieldOfView(double fovy, double aspect, double zNear, double zFar)
        {
            double f = 1 / Math.Tan(fovy / 2);
            Matrix4 result = new Matrix4();
            result._m[0, 0] = f / aspect;
            result._m[1, 1] = f;
            result._m[2, 2] = -(zFar + zNear) / (zFar - zNear);
            result._m[2, 3] = -1;
            result._m[3, 2] = -2 * zFar * zNear / (zFar - zNear);
            return result;
        }

        #endregion

        #region Private Members

        private void SetRow(int row, Vector3 v, double w)
        {
            _m[row, 0] = v.X;
            _m[row, 1] = v.Y;
            _m[row, 2] = v.Z;
            _m[row, 3] = w;
        }

        #endregion
    }
}
