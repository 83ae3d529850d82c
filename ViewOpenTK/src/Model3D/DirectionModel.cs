/*
 * Draws a bent arrow made of a segment from a start point along a normal, a second segment along a
 * direction, and a cone at the far end. Construction computes the three polyline points and the
 * cone. On the first Render, CreateBuffers uploads the points and initialises the cone. The line
 * and the cone both take their colour from the _color field.
 */
using System;
using System.Drawing;
using MathLib;
using OpenTK;
using Vector3 = MathLib.Vector3;
using OpenTK.Graphics.OpenGL;

namespace ViewOpenTK.Model3D
{
    public class DirectionModel : ModelBase
    {
        #region Fields

        protected const float LINE_LENGTH = 10.0f;

        protected ConeModel _cone;
        protected int _vertexVbo = -1;
        protected float[] _verticesData;
        protected Color _color = Color.Gold;

        #endregion

        public DirectionModel(Point3 start, Vector3 normal, Vector3 direction)
        {
            InitVertexArray(start, normal, direction);
        }

        #region Overridden methods

        public override void Clean()
        {
            _cone.Clean();

            if (_vertexVbo != -1) GL.DeleteBuffers(1, ref _vertexVbo);

            _vertexVbo = -1;
            // Clearing the flag makes the next Render call Init again, which rebuilds this buffer
            // and the cone's buffers.
            _isInitiated = false;
        }
        #endregion

        #region Private methods

        private void InitVertexArray(Point3 start, Vector3 normal, Vector3 direction)
        {
            // pn lies LINE_LENGTH (10) along the unit normal from start, and pDir lies twice that
            // (20) further along the unit direction.
            Point3 pn = start + normal.Normalized * LINE_LENGTH;
            Point3 pDir = pn + direction.Normalized * 2* LINE_LENGTH;

            _verticesData = new float[3 * 3];

            for (int i = 0; i < 3; ++i)
            {
                _verticesData[i] = (float)start[i];
            }
            for (int i = 0; i < 3; ++i)
            {
                _verticesData[3 + i] = (float)pn[i];
            }
            for (int i = 0; i < 3; ++i)
            {
                _verticesData[6 + i] = (float)pDir[i];
            }

            // Example: start (0,0,0), normal (0,0,5) and direction (1,0,0) give pn (0,0,10), pDir
            // (20,0,10) and apex (30,0,10); with height 10, the cone's base centre falls back on
            // pDir.
            _cone = new ConeModel(direction, pDir + direction * LINE_LENGTH, LINE_LENGTH, 2.5d, 8);
            _cone.Color = _color;

        }

        #endregion

        #region Overriden members
        protected override BoundingBox GetBoundingBox()
        {
            return box;
        }

        protected override void CreateBuffers()
        {
            _cone.Init();

            _vertexVbo = GLHelper.CreateBuffer<float>(BufferTarget.ArrayBuffer, _verticesData, sizeof(float), "Vertex");
        }

        protected override void RenderModel()
        {
            if (_vertexVbo == -1)
                return;

            _cone.Render();

            GL.EnableClientState(ArrayCap.VertexArray);
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexVbo);
            GL.VertexPointer(3, VertexPointerType.Float, sizeof(float) * 3, IntPtr.Zero);

            // Render the lines fill
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);
            GL.Disable(EnableCap.Lighting);
            GL.Disable(EnableCap.CullFace);

            // The line uses the _color field, not the Color property.
            GL.Color3(_color);
            GL.LineWidth(3.0f);
            // LineStrip joins the three vertices into two connected segments.
            GL.DrawArrays(PrimitiveType.LineStrip, 0, _verticesData.Length / 3);
            GL.LineWidth(1.0f);
            GL.Enable(EnableCap.Lighting);
            GL.Enable(EnableCap.CullFace);

            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.DisableClientState(ArrayCap.VertexArray);
        }
        #endregion
    }
}
