/*
 * Draws a set of points as dots, as a connected line, or as both, and can also draw a short line
 * from each point along a given direction. Each constructor takes one kind of input: frames, plain
 * points, or point and vector pairs. Each flattens its input into a vertex array, and only the
 * pair form also builds line endpoints. CreateBuffers uploads one vertex buffer, plus a second
 * buffer when line data exists. RenderModel draws the points first and then, if ShowNormal is set
 * and that second buffer exists, the direction lines. Every GL state the drawing changes is set
 * back afterwards, so models drawn later are not affected.
 */
using FramePoint;
using MathLib;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;

namespace ViewOpenTK.Model3D
{
    public class PointsSetModel : ModelBase
    {
        #region Members
        private float[] _verticesData;

        //vertex
        private int _vertexVbo = -1;

        //normal lines
        protected const float LINE_LENGTH = 3.2f;
        /// <summary>
        /// The number of input points. It sets how many vertices RenderPoints draws and, doubled,
        /// how many RenderNormal draws.
        /// </summary>
        protected int _pointCount;
        /// <summary>
        /// Stays null unless the point and vector constructor was used. CreateBuffers then skips
        /// the second buffer, and RenderNormal never runs.
        /// </summary>
        private float[] _linesData = null;
        private int _normalLineVbo = -1;
        private PointDisplayMode _displayMode;
        public PointDisplayMode DisplayMode
        {
            get { return _displayMode; }
            set
            {
                // Assigning the same mode again returns early and leaves the field unchanged.
                if (value == _displayMode)
                    return;
                _displayMode = value;
            }
        }

        public bool ShowNormal { get; set; }

        public float PointSize { get; set; }
        public float LineWidth { get; set; }
        private BoundingBox _BoundingBox;
        #endregion

        public PointsSetModel(List<Frame> frames)
        {
            // The same defaults are set in all three constructors: size 5, width 2, blue,
            // PointLine mode, and direction lines hidden.
            InitBufferValues(frames);
            this.PointSize = 5;
            this.LineWidth = 2;
            this.Color = System.Drawing.Color.Blue;
            this.DisplayMode = PointDisplayMode.PointLine;
            this.ShowNormal = false;
        }
        public PointsSetModel(List<Point3> points)
        {
            InitBufferValues(points);
            this.PointSize = 5;
            this.LineWidth = 2;
            this.Color = System.Drawing.Color.Blue;
            this.DisplayMode = PointDisplayMode.PointLine;
            this.ShowNormal = false;
        }
        public PointsSetModel(List<Tuple<Point3, Vector3>> points)
        {
            InitBufferValues(points);
            this.PointSize = 5;
            this.LineWidth = 2;
            this.Color = System.Drawing.Color.Blue;
            this.DisplayMode = PointDisplayMode.PointLine;
            this.ShowNormal = false;
        }

        #region Publics
        public override void Clean()
        {
            // Each buffer is deleted only if it exists and is always reset to -1 afterwards, so
            // calling Clean twice makes no second GL delete.
            if (_vertexVbo != -1)
            {
                GL.DeleteBuffers(1, ref _vertexVbo);
            }
            _vertexVbo = -1;
            if (_normalLineVbo != -1)
                GL.DeleteBuffers(1, ref _normalLineVbo);
            _normalLineVbo = -1;
            _isInitiated = false;
        }
        #endregion

        #region Privates
        /// <summary>
        /// Reads components 0 to 2 of each frame through its indexer. Only position data goes into
        /// the vertex array.
        /// </summary>
        private void InitBufferValues(List<Frame> points)
        {
            _pointCount = points.Count;
            _verticesData = new float[_pointCount * 3];
            for (var i = 0; i < _pointCount; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    _verticesData[3 * i + j] = (float)points[i][j];
                }
            }
        }

        private void InitBufferValues(List<Point3> points)
        {
            _pointCount = points.Count;
            _verticesData = new float[_pointCount * 3];
            for (var i = 0; i < _pointCount; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    _verticesData[3 * i + j] = (float)points[i][j];
                }
            }
        }
        /// <summary>
        /// Each point yields six floats in the line array: the point itself, then the point plus
        /// its vector times LINE_LENGTH. That gives one separate segment per point for
        /// PrimitiveType.Lines.
        /// </summary>
        private void InitBufferValues(List<Tuple<Point3, Vector3>> points)
        {
            _pointCount = points.Count;
            _verticesData = new float[_pointCount * 3];
            _linesData = new float[_pointCount * 6];
            for (var i = 0; i < _pointCount; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    _verticesData[3 * i + j] = (float)points[i].Item1[j];
                    _linesData[6 * i + j] = (float)points[i].Item1[j];
                    _linesData[6 * i + j + 3] = (float)(points[i].Item1[j] + points[i].Item2[j] * LINE_LENGTH);
                }
            }
        }

        /// <summary>
        /// Points model render
        /// </summary>
        private void RenderPoints()
        {
            //start render
            CheckAndEnableBleding();
            //Vertex
            GL.EnableClientState(ArrayCap.VertexArray);
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexVbo);
            GL.VertexPointer(3, VertexPointerType.Float, 0, IntPtr.Zero);
            //pre render
            GL.Disable(EnableCap.Lighting);
            GL.Disable(EnableCap.CullFace);
            GL.Color4(System.Drawing.Color.FromArgb(this.Color.A, this.Color));
            GL.PointSize(this.PointSize);
            GL.LineWidth(this.LineWidth);
            // Point and Line use one draw call each. PointLine draws the same vertices twice, dots
            // first and the connecting strip second, both in the same color.
            switch (_displayMode)
            {
                case PointDisplayMode.Point:
                    GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Point);
                    GL.DrawArrays(PrimitiveType.Points, 0, _pointCount);
                    break;
                case PointDisplayMode.Line:
                    GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);
                    GL.DrawArrays(PrimitiveType.LineStrip, 0, _pointCount);
                    break;
                case PointDisplayMode.PointLine:

                    GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Point);
                    GL.DrawArrays(PrimitiveType.Points, 0, _pointCount);

                    GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);
                    GL.DrawArrays(PrimitiveType.LineStrip, 0, _pointCount);
                    break;
            }
            // Polygon mode goes back to fill so filled models drawn later are not left in point or
            // line mode.
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
            //translate back
            GL.PointSize(1);
            GL.LineWidth(1);
            //post render
            GL.Enable(EnableCap.Lighting);
            GL.Enable(EnableCap.CullFace);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.DisableClientState(ArrayCap.VertexArray);

            CheckAndDisableBlending();
        }

        private void RenderNormal()
        {
            //Vertex
            GL.EnableClientState(ArrayCap.VertexArray);
            GL.BindBuffer(BufferTarget.ArrayBuffer, _normalLineVbo);
            GL.VertexPointer(3, VertexPointerType.Float, 0, IntPtr.Zero);
            //pre render
            GL.Disable(EnableCap.Lighting);
            GL.LineWidth(this.LineWidth);
            GL.Color3(Color);
            // Two vertices per point, matching the six floats per point built in InitBufferValues.
            GL.DrawArrays(PrimitiveType.Lines, 0, _pointCount * 2);

            GL.LineWidth(1);
            GL.Enable(EnableCap.Lighting);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.DisableClientState(ArrayCap.VertexArray);
        }
        #endregion

        #region Protected
        protected override void CreateBuffers()
        {
            //Vertex
            _vertexVbo = GLHelper.CreateBuffer(BufferTarget.ArrayBuffer, _verticesData, DATA_SIZE_FLOAT, "Vertex");
            // Only the point and vector constructor fills _linesData, so the direction line buffer
            // exists only for that input.
            if (_linesData != null)
                _normalLineVbo = GLHelper.CreateBuffer(BufferTarget.ArrayBuffer, _linesData, DATA_SIZE_FLOAT, "Normal line");
        }

        protected override void RenderModel()
        {
            if (_vertexVbo == -1)
                return;
            //Render model
            RenderPoints();
            // ShowNormal alone is not enough. Without a direction line buffer, the direction lines
            // are skipped even when ShowNormal is true.
            if (_normalLineVbo != -1 && this.ShowNormal)
            {
                RenderNormal();
            }
        }
        #endregion

        protected override BoundingBox GetBoundingBox()
        {
            return box;
        }
    }
}
