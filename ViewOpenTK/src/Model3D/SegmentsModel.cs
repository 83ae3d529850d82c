/*
 * Draws two grids of points as line segments. Each grid is given as three parallel jagged arrays
 * of x, y and z values, and each row of a grid becomes a polyline. The constructor fills a vertex
 * array with the first grid, then the second, plus an index list that pairs neighbors within a
 * row. CreateBuffers uploads indices and vertices once and checks the uploaded sizes. RenderModel
 * builds the buffers on first use, then draws all the index pairs as lines.
 */
using MathLib;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using ViewOpenTK.Utils;

namespace ViewOpenTK.Model3D
{
    public class SegmentsModel : ModelBase
    {
        #region Members
        private VertexArrayObject _vertexArray;
        /// <summary>
        /// The three arrays of a grid must have the same shape. Entry [i][j] of each gives one
        /// coordinate of vertex j in row i.
        /// </summary>
        private double[][] _xnGridM;
        private double[][] _ynGridM;
        private double[][] _znGridM;
        private double[][] _xnGridN;
        private double[][] _ynGridN;
        private double[][] _znGridN;

        #region End bufferObjects
        /// <summary>
        /// All sizes are computed from the length of row 0, so every row of a grid must be that
        /// long. A grid with no rows fails when row 0 is read.
        /// </summary>
        private void GenerateVBO()
        {
            this.Clean();
            int vertexCountM = _xnGridM.Length * _xnGridM[0].Length;
            int vertexCountN = _xnGridN.Length * _xnGridN[0].Length;

            int lineCountM = _xnGridM.Length * (_xnGridM[0].Length - 1);
            int lineCountN = _xnGridN.Length * (_xnGridN[0].Length - 1);
            // One segment needs two indices, so segment count plus an equal index count gives
            // twice the segment count. For example, a 2 by 3 grid has 2 segments per row, 4 in
            // total, and 8 indices.
            int indexCountM = _xnGridM.Length * (_xnGridM[0].Length - 1);
            int indexCountN = _xnGridN.Length * (_xnGridN[0].Length - 1);
            int vertexCount = vertexCountM + vertexCountN;
            _vertexArray = new VertexArrayObject(vertexCount);
            _vertexArray.Indices = new int[lineCountM + indexCountM + lineCountN + indexCountN];
            // One running counter each for vertices, floats and indices. They carry over from the
            // first grid to the second, so the second grid's indices point past the first grid's
            // vertices.
            int ii = 0;
            int vertexIndex = 0;
            int indexIndex = 0;
            _FillVertex(ref ii, ref vertexIndex, ref indexIndex, _xnGridM, _ynGridM, _znGridM);
            _FillVertex(ref ii, ref vertexIndex, ref indexIndex, _xnGridN, _ynGridN, _znGridN);
        }

        /// <summary>
        /// The first counter is the vertex position, the second the float position (three steps per
        /// vertex), and the third the index position. Vertices and VerticesData must have room for
        /// every vertex of both grids.
        /// </summary>
        private void _FillVertex(ref int indexVertex, ref int indexVertexData, ref int indexIndex, double[][] xnGrid, double[][] ynGrid, double[][] znGrid)
        {
            for (int i = 0; i < xnGrid.Length; i++)
            {
                for (int j = 0; j < xnGrid[i].Length; j++)
                {
                    _vertexArray.Vertices[indexVertex] = new Point3(xnGrid[i][j], ynGrid[i][j], znGrid[i][j]);

                    _vertexArray.VerticesData[indexVertexData++] = (float)xnGrid[i][j];
                    _vertexArray.VerticesData[indexVertexData++] = (float)ynGrid[i][j];
                    _vertexArray.VerticesData[indexVertexData++] = (float)znGrid[i][j];

                    // Each vertex except the last in its row starts a segment to its right-hand
                    // neighbor, so rows are never joined to each other.
                    if (j < xnGrid[i].Length - 1) //ignore last vertex of each row
                    {
                        _vertexArray.Indices[indexIndex++] = indexVertex;
                        _vertexArray.Indices[indexIndex++] = indexVertex + 1;
                    }

                    indexVertex++;
                }
            }
        }
        #endregion

        //index
        private int _indexVbo = -1;

        //vertex
        private int _vertexVbo = -1;

        //normal
        private int _normalVbo = -1;

        float _LineWidth = 3;
        public float LineWidth
        {
            get { return _LineWidth; }
            set
            {
                _LineWidth = value;
            }
        }

        public SegmentsModel(double[][] xnGridM, double[][] ynGridM, double[][] znGridM, double[][] xnGridN, double[][] ynGridN, double[][] znGridN)
        {
            _xnGridM = xnGridM;
            _ynGridM = ynGridM;
            _znGridM = znGridM;

            _xnGridN = xnGridN;
            _ynGridN = ynGridN;
            _znGridN = znGridN;
            GenerateVBO();
        }

        #endregion

        #region Publics

        public override void Clean()
        {
            // Only ids 0 or higher are deleted. All three are reset to -1, and the initiated flag
            // is cleared afterwards.
            var vboList = new List<int>();
            if (_indexVbo >= 0)
            {
                vboList.Add(_indexVbo);
            }

            if (_vertexVbo >= 0)
            {
                vboList.Add(_vertexVbo);
            }

            if (_normalVbo >= 0)
            {
                vboList.Add(_normalVbo);
            }

            if (vboList.Count > 0)
            {
                foreach (var idVbo in vboList)
                {
                    var vbo = idVbo;
                    GL.DeleteBuffers(1, ref vbo);
                }
            }

            _indexVbo = -1;
            _vertexVbo = -1;
            _normalVbo = -1;
            _isInitiated = false;
        }
        #endregion

        #region Protected
        protected override void CreateBuffers()
        {
            // Returns early if the buffers were already uploaded, or if no vertex data was built.
            // Only the index and vertex buffers are created here.
            if (_isInitiated || _vertexArray == null)
                return;
            //Vertex
            {
                int dataSize;
                GL.GenBuffers(1, out _indexVbo);
                GL.BindBuffer(BufferTarget.ElementArrayBuffer, _indexVbo);
                GL.BufferData(BufferTarget.ElementArrayBuffer, new IntPtr(_vertexArray.Indices.Length * DATA_SIZE_INT), _vertexArray.Indices, BufferUsageHint.StaticDraw);
                // Reads back the size GL stored for the buffer. If it differs from the bytes sent,
                // this throws instead of drawing from a partial buffer.
                GL.GetBufferParameter(BufferTarget.ElementArrayBuffer, BufferParameterName.BufferSize, out dataSize);
                if ((_vertexArray.Indices.Length * DATA_SIZE_INT) != dataSize)
                    throw new ApplicationException("Element data not uploaded correctly");

                GL.GenBuffers(1, out _vertexVbo);
                GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexVbo);
                GL.BufferData(BufferTarget.ArrayBuffer, new IntPtr(_vertexArray.VerticesData.Length * DATA_SIZE_FLOAT), _vertexArray.VerticesData, BufferUsageHint.StaticDraw);
                GL.GetBufferParameter(BufferTarget.ArrayBuffer, BufferParameterName.BufferSize, out dataSize);
                if ((_vertexArray.VerticesData.Length * DATA_SIZE_FLOAT) != dataSize)
                    throw new ApplicationException("Vertex data not uploaded correctly");
            }

            _isInitiated = true;
        }

        protected override void RenderModel()
        {
            // The buffers are built on first draw. If they still do not exist afterwards, nothing
            // is drawn.
            if (!_isInitiated)
                Init();
            if (_vertexVbo == -1 || _indexVbo == -1)
                return;
            //start render
            CheckAndEnableBleding();
            GL.EnableClientState(ArrayCap.VertexArray);
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexVbo);
            GL.VertexPointer(3, VertexPointerType.Float, 0, IntPtr.Zero);
            //pre render
            GL.Disable(EnableCap.Lighting);
            GL.Disable(EnableCap.CullFace);
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, _indexVbo);
            GL.Color3(this._Color);
            GL.LineWidth(LineWidth);

            //draw line
            GL.DrawElements(PrimitiveType.Lines, _vertexArray.Indices.Length, DrawElementsType.UnsignedInt, IntPtr.Zero);

            GL.LineWidth(1);
            //translate back
            //post render
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.DisableClientState(ArrayCap.VertexArray);
            GL.Enable(EnableCap.Lighting);
            GL.Enable(EnableCap.CullFace);
            CheckAndDisableBlending();
        }
        #endregion

        protected override BoundingBox GetBoundingBox()
        {
            return box;
        }
    }
}
