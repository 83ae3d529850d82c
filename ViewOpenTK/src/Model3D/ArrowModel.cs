/*
 * Draws an arrow between two points as a thick line segment from the start point to the end point,
 * with a cone whose apex sits on the end point. The constructor fills a two-vertex float array and
 * builds the cone. On the first Render, CreateBuffers uploads the array to a vertex buffer and
 * initialises the cone's buffers. Each render draws the cone first and then the segment with
 * lighting and culling off, and Clean frees both so the next render rebuilds them.
 */
using System;
using System.Drawing;
using MathLib;
using OpenTK;
using Vector3 = MathLib.Vector3;
using OpenTK.Graphics.OpenGL;

namespace ViewOpenTK.Model3D
{
    public class ArrowModel : ModelBase
    {
        #region Fields

        protected const float LINE_LENGTH = 10.0f;

        protected ConeModel _cone;
        protected int _vertexVbo = -1;
        protected float[] _verticesData;
        private Point3 _StartPoint;
        private Point3 _EndPoint;

        #endregion

        public ArrowModel(Point3 startPoint, Point3 endPoint)
        {
            this._StartPoint = startPoint;
            this._EndPoint = endPoint;

            // InitVertexArray must run before the Color assignment below, because the overridden
            // Color setter writes to the cone that InitVertexArray creates.
            InitVertexArray();

            this.Color = Color.Gold;
        }

        public override Color Color
        {
            get { return base.Color; }
            // Keeps the cone and the line in one colour; the line reads this value directly
            // through GL.Color3 when it is drawn.
            set {
                base.Color = value;
                _cone.Color = value;
            }
        }

        #region Overridden methods

        public override void Clean()
        {
            _cone.Clean();

            if (_vertexVbo != -1) GL.DeleteBuffers(1, ref _vertexVbo);

            _vertexVbo = -1;
            // Clearing the flag makes the next Render call Init again, which recreates this buffer
            // and, through CreateBuffers, the cone's buffers.
            _isInitiated = false;
        }
        #endregion

        #region Private methods

        private void InitVertexArray()
        {
            // Six floats: x, y, z of the start point followed by x, y, z of the end point.
            _verticesData = new float[3 * 2];

            for (int i = 0; i < 3; ++i)
            {
                _verticesData[i] = (float)_StartPoint[i];
            }
            for (int i = 0; i < 3; ++i)
            {
                _verticesData[3 + i] = (float)_EndPoint[i];
            }

            Vector3 _normal = new Vector3(_StartPoint, _EndPoint);
            // The cone has height LINE_LENGTH (10), radius 2.5 and 8 sides, with its apex on the
            // end point and its axis from the vector built from the two points.
            _cone = new ConeModel(_normal, _EndPoint, LINE_LENGTH, 2.5d, 8);

        }

        #endregion

        #region Overriden members
        protected override BoundingBox GetBoundingBox()
        {
            double l = Point3.Distance(_StartPoint, _EndPoint);
            // Midpoint of the segment: for start (0,0,0) and end (10,0,0), l is 10 and c is
            // (5,0,0).
            Point3 c = _StartPoint + ((_EndPoint - _StartPoint).ToVector())/2.0;
            return new BoundingBox((float)l, c);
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
            // With lighting off, the colour from GL.Color3 is drawn as given; lighting and culling
            // are switched back on after the draw.
            GL.Disable(EnableCap.Lighting);
            GL.Disable(EnableCap.CullFace);

             GL.Color3(this.Color);
            GL.LineWidth(3.0f);
            // Six floats divided by three gives two vertices, so exactly one line segment is
            // drawn.
            GL.DrawArrays(PrimitiveType.Lines, 0, _verticesData.Length / 3);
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
