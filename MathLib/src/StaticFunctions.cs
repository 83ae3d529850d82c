/*
 * Turns a frame, given as a normal and a direction, into three Euler angles taken from
 * Matrix3.ExtractEuler. ConvertToXYZABC puts a position in front of them, giving six floats in the
 * order X, Y, Z, A, B, C. Convert reads the angles back from indices 3 to 5 and returns the
 * direction and the normal.
 */
using System;

namespace MathLib
{
    public static class StaticFunctions
    {
        public static float[] ConvertToXYZABC(Point3 position, Vector3 normal, Vector3 direction)
        {
            Vector3 v = StaticFunctions.ToEulerII(normal, direction);
            return new float[] { (float)position.X, (float)position.Y, (float)position.Z, (float)(v.X), (float)(v.Y), (float)(v.Z) };
        }

        public static void ConvertToABC(Vector3 normal, Vector3 direction, out float A, out float B, out float C)
        {
            Vector3 v = StaticFunctions.ToEulerII(normal, direction);
            A = (float)v.X;
            B = (float)v.Y;
            C = (float)v.Z;
        }

        private static Vector3 ToEuler(Vector3 normal, Vector3 direction)
        {
            Matrix3 mat = new Matrix3(Matrix3.IDENTITY);
            mat.Row0 = direction.Normalized;
            mat.Row1 = Vector3.Cross(normal.Normalized, direction.Normalized);
            mat.Row2 = normal.Normalized;
            mat.Transpose();
            return mat.ExtractEuler();
        }

        private static Vector3 ToEulerII(Vector3 normal, Vector3 direction)
        {
            Vector3 normalN = normal.Normalized;
            // This builds an orthonormal basis, so the direction only has to be non-parallel to
            // the normal. rowX is normal × direction. rowZ, which is rowX × normal, is then the
            // part of the direction perpendicular to the normal, normalized.
            Vector3 rowX = (Vector3.Cross(normalN, direction.Normalized)).Normalized;
            Vector3 rowZ = (Vector3.Cross(rowX, normalN).Normalized);

            Matrix3 mat1 = new Matrix3(Matrix3.IDENTITY);
            mat1.Row0 = rowZ;
            mat1.Row1 = rowX;
            mat1.Row2 = normalN;

            // Transposing turns the three basis rows into the matrix columns before the angles are
            // extracted.
            mat1.Transpose();

            return mat1.ExtractEuler();
        }

        public static void Convert(float[] fromFrame, out Vector3 toDir, out Vector3 toNorm)
        {
            float[] fFrame = fromFrame;
            // Needs at least six elements; only indices 3 to 5 are read.
            Matrix3 mat = new Matrix3(fFrame[3], fFrame[4], fFrame[5]);
            // Mirrors the transpose in ToEulerII, so row 0 is read as the direction and row 2 as
            // the normal.
            mat.Transpose();

            toDir = mat.Row0.Normalized;
            toNorm = mat.Row2.Normalized;
        }

    }
}
