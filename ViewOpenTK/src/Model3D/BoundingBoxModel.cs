/*
 * Draws a fixed box as a wireframe in immediate-mode OpenGL. The box given to the constructor is
 * kept and handed back as the model's bounding box. Rendering switches to line mode with lighting
 * and culling off, draws the box's twelve edges, then turns lighting, culling and fill mode back
 * on.
 */
using System.Collections.Generic;
using System.Drawing;
using OpenTK.Graphics.OpenGL;

namespace ViewOpenTK.Model3D
{
    using System.Drawing;
    using MathLib;
    using OpenTK.Graphics.OpenGL;

    public class BoundingBoxModel : ModelBase
    {

        public float LineWidth
        {
            get
            {
                return _LineWidth;
            }

            set
            {
                _LineWidth = value;
            }
        }

		/// <summary>
		/// Width in pixels passed to GL.LineWidth on each render.
		/// </summary>
		private float _LineWidth = 1f;
		private BoundingBox _BoundingBox;

        public BoundingBoxModel(BoundingBox bbox) {
            _BoundingBox = bbox;
            // The stored box is returned as is by GetBoundingBox, so no recomputation is
            // requested.
            _NeedToRecomputeBoundingBox = false;
        }

        public override void Clean()
        {
        }

        protected override void CreateBuffers()
        {
        }

        protected override BoundingBox GetBoundingBox()
        {
            return _BoundingBox;
        }

        protected override void RenderModel()
        {

            // Returning here leaves GL state untouched, since the mode switches below happen only
            // after this check.
            if (!Visible)
            {
                return;
            }

            List<Point3> corners = BoundingBox.Corners;
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);
            GL.Disable(EnableCap.Lighting);
            GL.Disable(EnableCap.CullFace);

            // FromArgb(255, Color) forces full opacity whatever alpha Color carries.
            GL.Color4(System.Drawing.Color.FromArgb(255, Color));
            GL.LineWidth(LineWidth);

            // Treating corners 0 to 3 as one face drawn in the order 0, 1, 3, 2, and 4 to 7 as the
            // opposite face drawn the same way, the Lines block then joins each corner k to k+4,
            // so 4 + 4 + 4 gives the 12 edges.
            GL.Begin(PrimitiveType.LineLoop);
                GL.Vertex3(corners[0].X, corners[0].Y, corners[0].Z);
                GL.Vertex3(corners[1].X, corners[1].Y, corners[1].Z);
                GL.Vertex3(corners[3].X, corners[3].Y, corners[3].Z);
                GL.Vertex3(corners[2].X, corners[2].Y, corners[2].Z);
            GL.End();

            GL.Begin(PrimitiveType.LineLoop);
                GL.Vertex3(corners[4].X, corners[4].Y, corners[4].Z);
                GL.Vertex3(corners[5].X, corners[5].Y, corners[5].Z);
                GL.Vertex3(corners[7].X, corners[7].Y, corners[7].Z);
                GL.Vertex3(corners[6].X, corners[6].Y, corners[6].Z);
            GL.End();

            GL.Begin(PrimitiveType.Lines);
                GL.Vertex3(corners[0].X, corners[0].Y, corners[0].Z);
                GL.Vertex3(corners[4].X, corners[4].Y, corners[4].Z);

                GL.Vertex3(corners[1].X, corners[1].Y, corners[1].Z);
                GL.Vertex3(corners[5].X, corners[5].Y, corners[5].Z);

                GL.Vertex3(corners[3].X, corners[3].Y, corners[3].Z);
                GL.Vertex3(corners[7].X, corners[7].Y, corners[7].Z);

                GL.Vertex3(corners[2].X, corners[2].Y, corners[2].Z);
                GL.Vertex3(corners[6].X, corners[6].Y, corners[6].Z);
            GL.End();

            // Lighting, culling and fill mode are switched on here regardless of their state
            // before this method ran.
            GL.Enable(EnableCap.Lighting);
            GL.Enable(EnableCap.CullFace);
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
        }
    }
}
