/*
 * Tests whether two 2D segments cross, and holds a 3D segment with a cached direction vector.
 * Segment2.Intersect first checks the endpoints against b's direction. It then evaluates each
 * segment's line equation at the other segment's endpoints. When all four endpoints are collinear,
 * it falls back to a projection overlap test. SortAlongY orients both segments upward in Y before
 * comparing them.
 */
using System;

namespace MathLib
{
    public struct Segment2
    {
        private readonly Vector2 start;
        private readonly Vector2 end;

        public Segment2(Vector2 start, Vector2 end)
        {
            this.start = start;
            this.end = end;
        }
        public bool Intersect(Segment2 b)
        {
            var a = Vector2.Normalize(b.end - b.start);
            if ((a == Vector2.Normalize(this.end - b.start) && WithinSegment(this.end, b.start, b.end))
                || (a == Vector2.Normalize(start - b.end) && WithinSegment(start, b.start, b.end)))
                return true;
            // A1·x + B1·y + C1 = 0 is the line through this segment; evaluating it at a point
            // gives a signed side value that is zero on the line.
            var A1 = this.end.Y - this.start.Y;
            var B1 = this.start.X - this.end.X;
            var C1 = -A1 * start.X - B1 * start.Y;

            var A2 = b.end.Y - b.start.Y;
            var B2 = b.start.X - b.end.X;
            var C2 = -A2 * b.start.X - B2 * b.start.Y;

            var check1 = A1 * b.start.X + B1 * b.start.Y + C1;
            var check2 = A1 * b.end.X + B1 * b.end.Y + C1;

            var check3 = A2 * this.start.X + B2 * this.start.Y + C2;
            var check4 = A2 * this.end.X + B2 * this.end.Y + C2;

            // Collinear segments meet only where they overlap.
            if (check1 == 0 && check2 == 0 && check3 == 0 && check4 == 0)
                return WithinSegment(start, b.start, b.end) || WithinSegment(end, b.start, b.end)
                    || WithinSegment(b.start, start, end) || WithinSegment(b.end, start, end);

            // A product below epsilon means the two endpoints sit on opposite sides of the other
            // line or on it. Example: this (0,0)-(2,2) and b (0,2)-(2,0) give check1 = -4, check2
            // = 4, check3 = 4 and check4 = -4, so both products are -16.
            return ( check1 * check2 < double.Epsilon) && (check3 * check4 < double.Epsilon) ;
        }

        private static bool WithinSegment(Vector2 p, Vector2 s, Vector2 e)
        {
            // t lies in [0, |e - s|²] when p's projection onto the line falls between s and e;
            // distance from the line is not checked, so s (0,0), e (2,0), p (1,5) gives t = 2 and
            // true.
            var t = (p.X - s.X) * (e.X - s.X) + (p.Y - s.Y) * (e.Y - s.Y);
            return t >= 0 && t <= (e.X - s.X) * (e.X - s.X) + (e.Y - s.Y) * (e.Y - s.Y);
        }
        /// <summary>
        /// Vector2 == compares components, so this is true when any endpoint of one segment equals
        /// any endpoint of the other.
        /// </summary>
        public bool CommonFaces(Segment2 b) => b.start == start || b.start == end || b.end == start || b.end == end;
    }



    public class Segment3
    {
        public Point3 StartPoint { get; set; }
        public Point3 EndPoint { get; set; }
        public Vector3 Vector { get; set; }
        public Vector3 Normal { get; set; }

        public Segment3(Point3 startPoint, Point3 endPoint)
        {
            StartPoint  = startPoint;
            EndPoint    = endPoint;
            Vector      = new Vector3(StartPoint, EndPoint);
            Normal      = new Vector3(0);
        }

        public Segment3(Point3 startPoint, Point3 endPoint, Vector3 normal)
        {
            StartPoint  = startPoint;
            EndPoint    = endPoint;
            Vector      = new Vector3(StartPoint, EndPoint);
            Normal      = normal;
        }

        public void SwapPoints()
        {
            var cos = StartPoint;
            StartPoint = EndPoint;
            EndPoint = cos;
            // Vector is recomputed only here and in the constructors; assigning StartPoint or
            // EndPoint through their setters leaves it as it was.
            Vector = new Vector3(StartPoint, EndPoint);
        }

        /// <summary>
        /// Can serve as a sort Comparison, but it mutates both arguments, swapping endpoints so
        /// StartPoint has the smaller Y, then orders by that start Y.
        /// </summary>
        public static int SortAlongY(Segment3 segment1, Segment3 segment2)
        {
            if (segment1.StartPoint.Y > segment1.EndPoint.Y)
                segment1.SwapPoints();

            if (segment2.StartPoint.Y > segment2.EndPoint.Y)
                segment2.SwapPoints();

            return segment1.StartPoint.Y.CompareTo(segment2.StartPoint.Y);
        }
    }
}
