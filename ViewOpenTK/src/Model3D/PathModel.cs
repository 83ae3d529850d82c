/*
 * Builds a polyline from a list of points and draws it as one connected line strip in a fixed line
 * width. The constructor flattens the points into a float array, CreateBuffers uploads that array
 * to a vertex buffer, and RenderModel draws from that buffer. Clean deletes the buffer.
 * RenderModel does nothing while the buffer id is still -1, so CreateBuffers must run before
 * anything is drawn.
 */
using MathLib;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;

namespace ViewOpenTK.Model3D
{
    public class PathModel : ModelBase
    {
        protected float[] _verticesData;
        /// <summary>
        /// GL buffer id for the vertex data. It is -1 while no buffer exists, and both RenderModel
        /// and Clean test for that value.
        /// </summary>
        protected int _vertexVbo = -1;

        float _LineWidth = 3;
        public float LineWidth
        {
            get { return _LineWidth; }
            set
            {
                _LineWidth = value;
            }
        }
        public PathModel(List<Point3> vertices)
        {
            this._Color = System.Drawing.Color.DarkOrchid;
            InitVertexArray(vertices);
        }
        public override void Clean()
        {
            if (_vertexVbo != -1)
            {
                GL.DeleteBuffers(1, ref _vertexVbo);
            }
            _vertexVbo = -1;
            _isInitiated = false;
        }

        /// <summary>
        /// Packs the points as x, y, z triples read through the point's index, so point i fills
        /// slots 3i to 3i+2. For example, two points give six floats. An empty list gives an empty
        /// array.
        /// </summary>
        protected void InitVertexArray(List<Point3> vertices)
        {
            var vertexCount = vertices.Count;
            _verticesData = new float[vertexCount * 3];
            for (int i = 0; i < vertexCount; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    _verticesData[3 * i + j] = (float)vertices[i][j];
                }
            }
        }

        protected override void CreateBuffers()
        {
            _vertexVbo = GLHelper.CreateBuffer(BufferTarget.ArrayBuffer, _verticesData, DATA_SIZE_FLOAT, "Vertex");
        }

        protected override void RenderModel()
        {
            if (_vertexVbo == -1)
            {
                return;
            }
            //start render
            //Vertex
            GL.EnableClientState(ArrayCap.VertexArray);
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexVbo);
            GL.VertexPointer(3, VertexPointerType.Float, 0, IntPtr.Zero);
            //pre render
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);
            GL.Disable(EnableCap.Lighting);
            GL.Disable(EnableCap.CullFace);
            GL.Color3(Color);
            GL.LineWidth(LineWidth);

            // The vertex count is recovered as the float count divided by three. In a line strip
            // each point joins the next, so n points give n-1 segments, and fewer than two points
            // draw nothing.
            GL.DrawArrays(PrimitiveType.LineStrip, 0, this._verticesData.Length / 3);


            //translate back
            GL.LineWidth(1);

            //post render

            GL.Enable(EnableCap.Lighting);
            GL.Enable(EnableCap.CullFace);
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);

            //Vertex
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);

            GL.DisableClientState(ArrayCap.VertexArray);
        }

        protected override BoundingBox GetBoundingBox()
        {
            return box;
        }
    }
}
