/*
 * Builds a closed cone as a list of triangles and draws it with lighting. The constructor samples
 * a ring of points around the base and turns each pair of neighbouring ring points into one base
 * triangle and one side triangle. It then hands the list to the base class, which flattens it into
 * vertex, normal and index arrays. Rendering binds those three buffers, enables Light0 and draws
 * every index with the diffuse material that mirrors the model colour.
 */
using System;
using System.Collections.Generic;
using MathLib;
using OpenTK;
using Vector3 = MathLib.Vector3;
using Matrix3 = MathLib.Matrix3;
using OpenTK.Graphics.OpenGL;

namespace ViewOpenTK.Model3D
{
    public class ConeModel : GeomModelBase
    {
        public ConeModel(Vector3 normal, Point3 apex, double height, double radius, int resolution)
        {
            List<Triangle> facets = FindFacets(normal, apex, height, radius, resolution);

            InitVertexArray(facets);
        }


        private List<Triangle> FindFacets(Vector3 normal, Point3 apex, double height, double radius, int resolution)
        {
            normal.Normalize();

            // The base centre lies height units back from the apex along the unit-length normal.
            Point3 center = apex - height * normal;
            // r is a radius-length vector perpendicular to the axis; rotating it around the axis
            // gives each ring point.
            Vector3 r = Vector3.Perpendicular(normal).Normalized * radius;

            Vector3 ax = new Vector3(center, apex).Normalized;
            Point3[] circle = new Point3[resolution];

            // For resolution 8 the step is 2π/8, so ring points are 45 degrees apart; with
            // resolution 0 both loops are skipped and the list stays empty.
            double angle = 2 * Math.PI / resolution;
            for (int i = 0; i < resolution; ++i)
            {
                circle[i] = center + Vector3.Rotate(r, ax, i * angle);
            }

            List<Triangle> facets = new List<Triangle>();
            for (int i = 0; i < resolution; ++i)
            {
                Point3 p0 = new Point3(circle[i]);
                // The modulo wraps the last ring point back to the first, which closes the cone.
                Point3 p1 = new Point3(circle[(i + 1) % resolution]);
                // The base and side triangles list the two ring points in opposite order, so their
                // windings differ.
                Triangle bottom = new Triangle(center, p1, p0);
                Triangle side = new Triangle(apex, p0, p1);
                facets.Add(bottom);
                facets.Add(side);
            }

            // The list holds 2 × resolution triangles, for example 16 for resolution 8.
            return facets;

        }

        /// <summary>
        /// Builds the axis-angle (Rodrigues) rotation matrix; the axis components are used as
        /// given, so the axis must have unit length.
        /// </summary>
        private static Matrix3 RotationMatrix(Vector3 axis, double angle)
        {
            double c = Math.Cos(angle);
            double s = Math.Sin(angle);
            double x = axis.X;
            double y = axis.Y;
            double z = axis.Z;
            return new Matrix3(c + (1-c)*x*x,      (1-c)*x*y - s*z,    (1-c)*x*z +s*y,
                                    (1-c)*y*x + s*z,    c + (1-c)*y*y,    (1-c)*y*z -s*x,
                                    (1-c)*z*x -s*y, (1-c)*z*y + s*x,    c + (1-c)*z*z);
        }

        #region Overriden members
        protected override BoundingBox GetBoundingBox()
        {
            return box;
        }

        protected override void RenderGeomModel()
        {
            GL.EnableClientState(ArrayCap.NormalArray);
            GL.BindBuffer(BufferTarget.ArrayBuffer, _normalVbo);
            GL.NormalPointer(NormalPointerType.Float, sizeof(float) * 3, IntPtr.Zero);

            GL.EnableClientState(ArrayCap.VertexArray);
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexVbo);
            GL.VertexPointer(3, VertexPointerType.Float, sizeof(float) * 3, IntPtr.Zero);

            GL.BindBuffer(BufferTarget.ElementArrayBuffer, _indexVbo);

            // Light0 is on only for this draw and is switched off again after it.
            GL.Enable(EnableCap.Light0);

            // Render the front
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);

            GL.Material(MaterialFace.Front, MaterialParameter.Diffuse, _frontDiffuse);
            // The count is the vertex count, which equals the index count because every vertex has
            // its own index: 16 triangles give 48.
            GL.DrawElements(PrimitiveType.Triangles, _verticesData.Length / 3, DrawElementsType.UnsignedInt, System.IntPtr.Zero);

            // Clean up
            GL.Disable(EnableCap.Light0);

            GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);

            GL.DisableClientState(ArrayCap.VertexArray);
            GL.DisableClientState(ArrayCap.NormalArray);

        }
        #endregion
    }
}
