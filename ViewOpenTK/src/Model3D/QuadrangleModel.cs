/*
 * Fills a four-cornered shape as two translucent triangles, lit the same way on both faces. The
 * constructor sets a low alpha, splits the four corners into two triangles, and passes them to the
 * base class vertex setup. RenderGeomModel then draws the indexed triangles with blending and a
 * polygon offset, and afterwards switches those states back off.
 */
using MathLib;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ViewOpenTK.Model3D
{
    public class QuadrangleModel : GeomModelBase
    {
        public QuadrangleModel(List<Point3> points)
        {
            // Alpha 31 out of 255 keeps the color's RGB but makes it about 12 percent opaque.
            _Color = Color.FromArgb(31, _Color);
            // Diffuse alpha of 0.125 is close to the color alpha above, so lit faces are just as
            // translucent.
            this._frontDiffuse[3] = 0.125f;
            // Corners 0-1-2 and 2-3-0 share the diagonal from corner 2 to corner 0. The list must
            // hold at least four points, and any further points are ignored.
            var twoTriangles = new List<Triangle> { new Triangle(points[0], points[1], points[2]), new Triangle(points[2], points[3], points[0]) };
            InitVertexArray(twoTriangles);
        }

        #region Protected
        protected override void RenderGeomModel()
        {
            //start render
            //Normal
            GL.EnableClientState(ArrayCap.NormalArray);
            GL.BindBuffer(BufferTarget.ArrayBuffer, _normalVbo);
            GL.NormalPointer(NormalPointerType.Float, 0, IntPtr.Zero);
            //Vertex
            GL.EnableClientState(ArrayCap.VertexArray);
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexVbo);
            GL.VertexPointer(3, VertexPointerType.Float, 0, IntPtr.Zero);
            //index
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, _indexVbo);
            //pre render
            GL.Enable(EnableCap.PolygonOffsetFill);
            // Culling is turned off so the shape can be seen from both sides. It is turned back on
            // after the draw.
            GL.Disable(EnableCap.CullFace);
            GL.Enable(EnableCap.Blend);
            // Standard alpha blending: each new fragment is weighted by its alpha and the existing
            // pixel by one minus that alpha.
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);

            GL.Material(MaterialFace.Front, MaterialParameter.Diffuse, _frontDiffuse);
            // The back face gets the front diffuse values, so both sides of the shape look the
            // same.
            GL.Material(MaterialFace.Back, MaterialParameter.Diffuse, _frontDiffuse);

            //draw triangle
            GL.DrawElements(PrimitiveType.Triangles, _verticesData.Length / 3, DrawElementsType.UnsignedInt, IntPtr.Zero);

            //translate back
            GL.Disable(EnableCap.Blend);
            GL.Enable(EnableCap.CullFace);
            GL.Disable(EnableCap.PolygonOffsetFill);
            //post render
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.DisableClientState(ArrayCap.VertexArray);
            GL.DisableClientState(ArrayCap.NormalArray);
        }
        #endregion

        protected override BoundingBox GetBoundingBox()
        {
            return box;
        }
    }
}
