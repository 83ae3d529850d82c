/*
 * Triangulates a polygon by ear clipping, in the plane or in 3D. The 3D GetResult rotates the
 * points so the up axis lines up with +Z and triangulates their X and Y with the 2D GetResult. It
 * then reattaches each corner's rotated Z through the returned indices and rotates the corners
 * back. The 2D GetResult returns triangle corners in groups of three, together with a parallel
 * list of original point indices. It uses AngleStraight for a corner's turn,
 * TriangleStrictlyContains for enclosed points and Intersect for crossings with polygon edges.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MathLib
{
    public static class Triangulation
    {
        public static void GetResult(
            List<Vector3> points, 
            Vector3 upAxis, 
            out Vector3[] verticles, 
            out List<int> indices,
            out Vector2[] uvcoords,
            bool clockwise = true)
        {
            Vector3 rotationAxis;
            double angle;

            Vector3 baseUpAxis = new Vector3(0, 0, 1);
            Vector3 rotationA = Vector3.Cross(upAxis, baseUpAxis);

            if (!Vector3.IsCodirectional(upAxis, baseUpAxis) && rotationA.Magnitude > double.Epsilon)
            {
                rotationAxis = rotationA / rotationA.Magnitude;
                // Math.Acos of the dot product divided by the length of upAxis gives the angle
                // between the axes.
                angle = Math.Acos(Vector3.Dot(upAxis, baseUpAxis) / upAxis.Magnitude);

            }
            else
            {
                // An up axis opposite to +Z also has a zero cross product and lands here; it is
                // turned half a circle about the X axis.
                bool opposite = Vector3.Dot(upAxis, baseUpAxis) < 0;
                // When upAxis already points along +Z the angle is zero, so passing upAxis as the
                // axis leaves the points unrotated.
                rotationAxis = opposite ? new Vector3(1, 0, 0) : upAxis;
                angle = opposite ? Math.PI : 0;
                
                
            }

            // Only X and Y of the rotated points are triangulated; their Z is restored afterwards.
            var rotated = points.Select(v => Vector3.Rotate(v, rotationAxis, angle)).ToArray();
            var result =  GetResult(rotated.Select(v => new Vector2(v.X, v.Y)).ToList(), out indices, clockwise);
            // An out parameter cannot be used inside a lambda, so it is copied to a local first.
            var ids = indices;
            // Corner i came from original point indices[i], whose rotated Z is restored before the
            // corner is rotated back by -angle.
            var _toReturn = result.Select((v2, i) => new Vector3(v2.X, v2.Y, rotated[ids[i]].Z)).Select(v => Vector3.Rotate(v, rotationAxis, -angle)).ToArray();

            verticles = _toReturn;
            // The UVs are the corners in the rotated plane, one per entry of verticles.
            uvcoords = result.ToArray();
        }

        public static List<Vector2> GetResult(List<Vector2> pointsv2, out List<int> indices,bool clockwise)
        {
            // Each point keeps its original index so that indices stays valid while clipped points
            // are removed from this list.
            List<Vector2WithId> points = pointsv2.Select((p, i) => new Vector2WithId(p, i)).ToList();
            
            indices = new List<int>();
            List<Vector2> triangles = new List<Vector2>();

            // Edges are built once from the full polygon, including the closing edge from the last
            // point back to the first, and are not updated as ears are removed.
            List<Segment2> edges = points.Select((t, i) => new Segment2(t.V, points[(i + 1) % points.Count].V))
                .ToList();

            // When a whole pass clips nothing, the loop ends and the triangles found so far are
            // returned, even if points remain.
            for (var index = points.Count; index-- > 0;)
            {
                // Neighbours wrap around, so for index 0 the previous point is the last one.
                int coseF = (index + points.Count - 1) % points.Count;
                int coseI = index % points.Count;
                int coseS = (index + 1) % points.Count;

                var fstPoint = points[coseF];
                var sndPoint = points[coseI];
                var thdPoint = points[coseS];

                var fstV = fstPoint.V;
                var sndV = sndPoint.V;
                var thdV = thdPoint.V;


                var angle = AngleStraight((fstV - sndV).Normalized, (thdV - sndV).Normalized);


                var withoutPoints = points.All(x => !TriangleStrictlyContains(fstV, sndV, thdV, x.V));

                var mult = clockwise ? 1 : -1;

                // A corner is an ear when its signed turn has the sign chosen by clockwise and no
                // remaining point lies strictly inside its triangle. None of the triangle's three
                // sides may cross a polygon edge that does not share an endpoint with that side.
                if (angle * mult > 0 && withoutPoints && !Intersect(edges, fstV, sndV) &&
                    !Intersect(edges, sndV, thdV) && !Intersect(edges, fstV, thdV))
                {
                    triangles.AddRange(new[] { fstV, sndV, thdV });

                    indices.AddRange(new[] { fstPoint.ID, sndPoint.ID, thdPoint.ID });
                    points.RemoveAt(index);
                    // The loop's index-- then restarts the scan at the last remaining point.
                    index = points.Count;
                }
            }

            return triangles;
        }

        internal class Vector2WithId
        {
            public int ID { get; set; }
            public Vector2 V { get; set; }

            public Vector2WithId(Vector2 v, int id)
            {
                V = v;
                ID = id;
            }
        }

        /// <summary>
        /// Edges sharing an endpoint with the tested side are skipped, since they meet it at that
        /// corner.
        /// </summary>
        static bool Intersect(IEnumerable<Segment2> ls, Vector2 start, Vector2 end)
              => ls.Where(x => !x.CommonFaces(new Segment2(start, end))).Any(x => x.Intersect(new Segment2(start, end)));
        /// <summary>
        /// Signed angle in degrees from v1 to v2, with minus the z part of v1×v2 as the first Atan2
        /// argument. Example: v1 (1,0) and v2 (0,1) give z part 1, so Atan2(-1, 0) = -90 degrees.
        /// </summary>
        static double AngleStraight(Vector2 v1, Vector2 v2) => 
            Math.Atan2(Vector3.Dot(new Vector3(0, 0, -1), Vector3.Cross(v1, v2)), Vector3.Dot(v1, v2)) * (180.0 / Math.PI);
        static bool TriangleStrictlyContains(Vector2 a, Vector2 b, Vector2 c, Vector2 point)
        {
            var fst = (a.X - point.X) * (b.Y - a.Y) - (b.X - a.X) * (a.Y - point.Y);
            var snd = (b.X - point.X) * (c.Y - b.Y) - (c.X - b.X) * (b.Y - point.Y);
            var thd = (c.X - point.X) * (a.Y - c.Y) - (a.X - c.X) * (c.Y - point.Y);
            // Inside means all three edge cross products share a strict sign, so either winding
            // works and points on an edge or a vertex do not count. Example: a (0,0), b (2,0), c
            // (0,2) and point (0.5,0.5) give 1, 2 and 1.
            return (fst < 0 && snd < 0 && thd < 0) || (fst > 0 && snd > 0 && thd > 0);
        }
    }
}
