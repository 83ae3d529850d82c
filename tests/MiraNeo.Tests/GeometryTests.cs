/*
 * Checks the geometry libraries against values worked out by hand: triangulation of a non-convex
 * polygon, ray and triangle-triangle intersection, 2D segment intersection, Frame angle
 * conventions with a round trip through its matrix, and a camera view-projection that must centre
 * its look-at point. Most comparisons allow nine decimal places.
 */
using System.Collections.Generic;
using System.Linq;
using FramePoint;
using MathLib;
using ViewerBaseClasses;
using Xunit;

namespace MiraNeo.Tests
{
    public class GeometryTests
    {
        /// <summary>
        /// Compares component by component to 9 decimal places, so floating-point noise from
        /// rotations does not fail the check.
        /// </summary>
        static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.Equal(expected.X, actual.X, 9);
            Assert.Equal(expected.Y, actual.Y, 9);
            Assert.Equal(expected.Z, actual.Z, 9);
        }

        [Fact]
        public void TriangulationCutsAnLShapedPolygonIntoFourTrianglesCoveringItsArea()
        {
            // Counterclockwise L of area 3 with one reflex corner at (1,1).
            var polygon = new List<Vector3>
            {
                new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(2, 1, 0),
                new Vector3(1, 1, 0), new Vector3(1, 2, 0), new Vector3(0, 2, 0),
            };

            // Six corners give 6 - 2 = 4 triangles, so 12 indices; the area loop reads vertices
            // three at a time, one triangle per triple.
            Triangulation.GetResult(polygon, new Vector3(0, 0, 1), out Vector3[] vertices, out List<int> indices, out Vector2[] uv);

            Assert.Equal(12, indices.Count);
            double area = 0;
            for (int i = 0; i < vertices.Length; i += 3)
                area += new Triangle(vertices[i].ToPoint(), vertices[i + 1].ToPoint(), vertices[i + 2].ToPoint()).Square;
            // The 2 x 1 lower bar plus the 1 x 1 upper square make 3, so no triangle overlaps or
            // leaves a gap.
            Assert.Equal(3, area, 9);
        }

        [Fact]
        public void TriangleMeetsARayInsideAndGivesThePlaneDistance()
        {
            var t = new Triangle(new Point3(0, 0, 0), new Point3(4, 0, 0), new Point3(0, 4, 0));

            // The ray from z = 5 going down meets z = 0 at (1,1,0), which lies inside because 1 +
            // 1 <= 4; a direction of length 2 still gives the same point.
            Assert.Equal(1, Triangle.Intersect(t, new Point3(1, 1, 5), new Vector3(0, 0, -2), out Point3 hit));
            AssertNear(new Vector3(1, 1, 0), hit.ToVector());
            // At (3,3) x + y = 6 > 4, so the ray misses and 0 is returned; Distance is still 5
            // because it measures to the plane z = 0.
            Assert.Equal(0, Triangle.Intersect(t, new Point3(3, 3, 5), new Vector3(0, 0, -1), out Point3 _));
            Assert.Equal(5, t.Distance(new Point3(3, 3, 5)), 9);

            // A second triangle standing upright across the first meets it along x = 1, 0 <= y <= 2.
            var upright = new Triangle(new Point3(1, 0, -1), new Point3(1, 0, 1), new Point3(1, 4, -1));
            // The upright triangle lies in x = 1. Its edges cross z = 0 at y = 0 and, halfway
            // along the edge from (1,0,1) to (1,4,-1), at y = 2, so the segment is 2 long.
            Assert.True(t.Intersect(upright, out bool coplanar, out Point3 p1, out Point3 p2));
            Assert.False(coplanar);
            Assert.Equal(2, Point3.Distance(p1, p2), 9);
        }

        [Fact]
        public void SegmentsIntersectWhenTheyCrossOrTouchButNotWhenApart()
        {
            var a = new Segment2(new Vector2(0, 0), new Vector2(2, 2));

            // Crossing diagonals meet at (1,1); the next segment only touches at its endpoint
            // (1,1), and the third lies wholly to the right of x = 2.
            Assert.True(a.Intersect(new Segment2(new Vector2(0, 2), new Vector2(2, 0))));
            Assert.True(a.Intersect(new Segment2(new Vector2(1, 1), new Vector2(3, 0))));
            Assert.False(a.Intersect(new Segment2(new Vector2(3, 0), new Vector2(4, -1))));
        }

        [Fact]
        public void FrameRotatesToolAxesAndSurvivesItsMatrix()
        {
            // A turns about Z: the tool X axis (direction) points along world Y.
            AssertNear(new Vector3(0, 1, 0), new Frame(0, 0, 0, 90, 0, 0).GetDirection());
            // B turns about Y: the tool Z axis (normal) points along world X.
            AssertNear(new Vector3(1, 0, 0), new Frame(0, 0, 0, 0, 90, 0).GetNormal());
            // C turns about X: 90 degrees takes world Y onto world Z.
            AssertNear(new Vector3(0, 0, 1), new Frame(0, 0, 0, 0, 0, 90).GetRotationMatrix() * new Vector3(0, 1, 0));

            var frame = new Frame(10, -20, 30, 30, -45, 60);
            var back = new Frame(frame.GetMatrix());
            // The indexer gives X, Y, Z, A, B, C in constructor order; rounding to 9 decimals
            // absorbs the error of going through the matrix.
            Assert.Equal(new[] { 10, -20, 30, 30, -45, 60.0 }, Enumerable.Range(0, 6).Select(i => System.Math.Round(back[i], 9)));
        }

        [Fact]
        public void CameraViewAndProjectionPutTheLookAtPointInTheMiddleOfTheViewport()
        {
            var position = new CameraPositionHelper { Eye = new Point3(0, -100, 1000), LookAt = new Point3(10, 20, 30), Up = new Vector3(0, 0, 1) };
            var view = new CameraView { ViewportWidth = 300, ViewportHeight = 200 };

            // Points are row vectors multiplied from the left, so each output coordinate reads one
            // matrix column: x from M11..M41, y from M12..M42, w from M14..M44.
            Matrix4 m = position.ViewMatrix * view.ProjectionMatrix;
            Point3 p = position.LookAt;
            double x = m.M11 * p.X + m.M21 * p.Y + m.M31 * p.Z + m.M41;
            double y = m.M12 * p.X + m.M22 * p.Y + m.M32 * p.Z + m.M42;
            double h = m.M14 * p.X + m.M24 * p.Y + m.M34 * p.Z + m.M44;

            // Dividing by w gives normalised device coordinates, and the look-at point lies on the
            // view axis, so both come out 0.
            Assert.Equal(0, x / h, 9);
            Assert.Equal(0, y / h, 9);
            // For this projection w is the depth in front of the eye, which for the look-at point
            // equals the eye distance; this is checked to 6 decimals only.
            Assert.Equal(position.LookAtEyeDistance, h, 6);
        }
    }
}
