using System;
using System.Globalization;
using System.Text.RegularExpressions;
using MathLib;

namespace FramePoint
{
    /// <summary>
    /// Pose of a robot tool: position X, Y, Z plus rotation angles A, B, C about the X, Y and Z
    /// axes, in degrees as _isEqual reads them.
    /// </summary>
    public class Frame
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double A { get; set; }
        public double B { get; set; }
        public double C { get; set; }
        /// <summary>
        /// Orientation tolerance for Equals, compared against differences of sines and cosines, so one degree
        /// becomes about 0.01745 in sine units.
        /// </summary>
        public static double DEVIATION_SIN = Math.Sin(MathConstant.DegreesToRadians(1));
        public const double DEVIATION_TRANSLATION = 1;
        public const double DEVIATION_ORIENTATION = 1;

        /// <summary>
        /// Index order is X, Y, Z, A, B, C; any other index throws on both get and set.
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
                    case 3:
                        return A;
                    case 4:
                        return B;
                    case 5:
                        return C;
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
                    case 3:
                        A = value;
                        break;
                    case 4:
                        B = value;
                        break;
                    case 5:
                        C = value;
                        break;
                    default:
                        throw new IndexOutOfRangeException("You tried to set this point at index: " + index);
                }
            }
        }

        public Frame()
        {
        }

        public Frame(double x, double y, double z, double a, double b, double c)
        {
            X = x;
            Y = y;
            Z = z;
            A = a;
            B = b;
            C = c;
        }

        /// <summary>
        /// Angles come from ExtractEuler in X, Y, Z order and land in A, B, C, the reverse of the
        /// Orientation property's order.
        /// </summary>
        public Frame(Matrix4 m)
        {
            Vector3 t = m.ExtractTranslation();
            Vector3 s = m.ExtractEuler();
            X = t.X;
            Y = t.Y;
            Z = t.Z;
            A = s.X;
            B = s.Y;
            C = s.Z;
        }

        public Frame(Frame f)
        {
            X = f.X;
            Y = f.Y;
            Z = f.Z;
            A = f.A;
            B = f.B;
            C = f.C;
        }

        public Vector3 Translation
        {
            get { return new Vector3(X, Y, Z); }
        }

        public Vector3 Orientation
        {
            // 3 x 1 vector with rotation angles: C = z rotation about axis Z ; B = y rotation about axis Y; A = x rotation about axis X; 
            get { return new Vector3(C, B, A); }
        }

        //gets the FrameMatrix of the current frame
        public Matrix4 GetMatrix()
        {
            return GetMatrix(this);
        }

        //gets the frame rotation matrix
        public Matrix3 GetRotationMatrix()
        {
            return GetRotationMatrix(this);
        }

        //gets and returns the surface normal for a given tool point
        public Vector3 GetNormal()
        {
            // normal vector of the given point in robot tool frame normal to it's surface
            Matrix3 rot = GetRotationMatrix();
            // After the transpose the rows are the rotated axes, so row 2 is the tool Z axis used
            // as the surface normal.
            rot.Transpose();
            return rot.Row2.Normalized;
        }

        //gets and returns the directions for a given tool point
        public Vector3 GetDirection()
        {
            // direction vector of the given point in robot tool frame direction from it's surface
            Matrix3 rot = GetRotationMatrix();
            rot.Transpose();
            // Row 0 of the transposed rotation is the tool X axis, taken as the direction.
            return rot.Row0.Normalized;
        }

        //rounds the values of the frame
        public void Round(int digits = 2)
        {
            // Rounds a copy and writes it back, so this instance changes in place.
            Frame frame = Round(this, digits);
            X = frame.X;
            Y = frame.Y;
            Z = frame.Z;
            A = frame.A;
            B = frame.B;
            C = frame.C;
        }

        public override string ToString()
        {
            // Always two decimals in the current culture, so the text can lose precision and may
            // use a comma separator.
            return String.Format("{{X {0:0.00}, Y {1:0.00}, Z {2:0.00}, A {3:0.00}, B {4:0.00}, C {5:0.00}}}", X, Y, Z, A, B, C);
        }

        public Point3 ToPoint3()
        {
            return new Point3(X, Y, Z);
        }

        /// <summary>
        /// Accepts any text with exactly six numbers, so labels are ignored; five or seven numbers
        /// give null. Parsing uses the invariant culture, so dot decimals are read the same
        /// everywhere.
        /// </summary>
        public static Frame Parse(string text)
        {
            // gets all decimal numbers
            MatchCollection matches = Regex.Matches(text, @"[-+]?[0-9]*\.?[0-9]+", RegexOptions.IgnoreCase);
            // The pattern also splits exponent notation, for example 1E-05 yields 1 and -05, which
            // changes the count.
            if (matches.Count == 6)
            {
                return new Frame(double.Parse(matches[0].Value, CultureInfo.InvariantCulture), double.Parse(matches[1].Value, CultureInfo.InvariantCulture),
                                double.Parse(matches[2].Value, CultureInfo.InvariantCulture), double.Parse(matches[3].Value, CultureInfo.InvariantCulture),
                                double.Parse(matches[4].Value, CultureInfo.InvariantCulture), double.Parse(matches[5].Value, CultureInfo.InvariantCulture));
            }

            return null;
        }

        public static Matrix4 GetMatrix(Frame frame)
        {
            return new Matrix4(frame.X, frame.Y, frame.Z, frame.A, frame.B, frame.C);
        }

        public static Matrix3 GetRotationMatrix(Frame frame)
        {
            return new Matrix3(frame.A, frame.B, frame.C);
        }

        //rounds the values of a given frame
        public static Frame Round(Frame f, int digits = 2)
        {
            // Works on a new instance so the argument is left unchanged.
            Frame frame = new Frame(f.X, f.Y, f.Z, f.A, f.B, f.C);
            frame.X = Math.Round(frame.X, digits);
            frame.Y = Math.Round(frame.Y, digits);
            frame.Z = Math.Round(frame.Z, digits);
            frame.A = Math.Round(frame.A, digits);
            frame.B = Math.Round(frame.B, digits);
            frame.C = Math.Round(frame.C, digits);
            return frame;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            Frame f2 = obj as Frame;
            if (f2 == null)
                return false;
            // Tolerant comparison, so equality is not transitive: 0, 0.8 and 1.6 in X give two
            // equal pairs but 0 and 1.6 differ.
            return _isEqual(this, f2);
        }

        private bool _isEqual(Frame f1, Frame f2)
        {
            // Sines and cosines together make 0 and 360 equal while keeping 10 and 170 apart.
            double sinA1 = Math.Sin(MathConstant.DegreesToRadians(f1.A));
            double sinB1 = Math.Sin(MathConstant.DegreesToRadians(f1.B));
            double sinC1 = Math.Sin(MathConstant.DegreesToRadians(f1.C));
            double sinA2 = Math.Sin(MathConstant.DegreesToRadians(f2.A));
            double sinB2 = Math.Sin(MathConstant.DegreesToRadians(f2.B));
            double sinC2 = Math.Sin(MathConstant.DegreesToRadians(f2.C));

            // Each axis is checked on its own; all six must be within tolerance.
            return Math.Abs(f1.X - f2.X) <= DEVIATION_TRANSLATION
                    && Math.Abs(f1.Y - f2.Y) <= DEVIATION_TRANSLATION
                    && Math.Abs(f1.Z - f2.Z) <= DEVIATION_TRANSLATION
                    && Math.Abs(sinA1 - sinA2) <= DEVIATION_SIN
                    && Math.Abs(sinB1 - sinB2) <= DEVIATION_SIN
                    && Math.Abs(sinC1 - sinC2) <= DEVIATION_SIN
                    && Math.Abs(Math.Cos(MathConstant.DegreesToRadians(f1.A)) - Math.Cos(MathConstant.DegreesToRadians(f2.A))) <= DEVIATION_SIN
                    && Math.Abs(Math.Cos(MathConstant.DegreesToRadians(f1.B)) - Math.Cos(MathConstant.DegreesToRadians(f2.B))) <= DEVIATION_SIN
                    && Math.Abs(Math.Cos(MathConstant.DegreesToRadians(f1.C)) - Math.Cos(MathConstant.DegreesToRadians(f2.C))) <= DEVIATION_SIN;
        }

        /// <summary>
        /// Reference-based hash, so two Frames that Equals calls equal can hash differently; keep
        /// that in mind before using Frame as a dictionary or set key.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
