/*
 * Turns a Texture3D grid of DimI by DimJ mesh points into an indexed triangle surface that OpenGL
 * draws with per-vertex colours, and writes that surface out as ASCII PLY text. Each vertex is the
 * mesh point pushed along its normal by Offset, and each grid cell becomes two triangles. Vertex
 * colours come from a 16-bit data value run through a colour function, or from a defect colour
 * when defects are shown. Setters only raise dirty flags. RenderModel rebuilds the CPU arrays and
 * GPU buffers lazily on the next frame, so callers may change data, gain, colour table or offset
 * in any order before drawing.
 */
using ColorTables;
using FramePoint;
using MathLib;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Text;
using ViewOpenTK.Utils;

namespace ViewOpenTK.Model3D
{
    /// <summary>
    /// Draws the texture surface as filled, offset polygons over other geometry; the four buffer
    /// handles it shares with the base class plus its own colour handle use -1 for "no buffer".
    /// </summary>
    public class TextureModel : TriangleSetModel
    {
        #region Fields
        private Texture3D _Texture;

        /// <summary>
        /// One 16-bit value per grid vertex, in vertex order; sized by SetDataSize and mapped to
        /// colour by ApplyColorTable.
        /// </summary>
        private ushort[] _Data;
        /// <summary>
        /// Defect code per vertex, parallel to _Data; zero means no defect, so the data colour is
        /// used.
        /// </summary>
        private ushort[] _Defects;
        private uint[] _TrIDs;
        /// <summary>
        /// Colour buffer handle; -1 until CreateBufferColorVBO runs and again after Clean.
        /// </summary>
        private int _colorVbo = -1;
        private bool _ShowDefects;
        readonly private ColorFunction _ColorFunction = new ColorFunction();
        private Dictionary<int, System.Drawing.Color> _DefectColors;
        #endregion
        /// <summary>
        /// Set by every setter that changes what is drawn; RenderModel checks it and calls
        /// GenerateVBO once before the next draw.
        /// </summary>
        private bool _NeedToGenerateVBO = true;
        private bool _NeedFillIndices = true;
        private bool _NeedFillVertices = true;

        /// <summary>
        /// Raised whenever indices are refilled so that FillTriangleIds recomputes instead of
        /// returning early.
        /// </summary>
        private bool _NeedComputeTriangleIDs = true;
        #region Ctors
        public TextureModel(Texture3D texture)
        {
            _Texture = texture;

            // Arrays must be allocated before UpdateFacets fills them. At this point _Data is
            // still null, so ApplyColorTable does nothing until SetDataSize allocates storage.
            InitVBO();
            UpdateFacets();
            // Keeps the base colour's RGB but forces full opacity.
            Color = Color.FromArgb(255, Color);
            // Allocates zeroed data and defect arrays for every vertex and marks the buffers
            // dirty, so the first render rebuilds with colours.
            SetDataSize(_Texture.DimI, _Texture.DimJ);
        }

        #endregion

        #region Methods
        private void GenerateVBO()
        {
            // UpdateFacets calls Clean, and CreateBuffers calls it again, so every old GPU buffer
            // is deleted before new ones are uploaded.
            UpdateFacets();
            CreateBuffers();
            _NeedToGenerateVBO = false;
        }

        private void UpdateFacets()
        {
            Clean();
            FillVerticesAndVerticesData(VertexArray);
            // Vertices must be filled first, because FillIndices reads vertex positions to build
            // triangles and normals.
            FillIndices(VertexArray);
            ApplyColorTable();
        }

        private void InitVBO()
        {
            // One vertex per grid point, and TrianglesCount triangles, each taking three index
            // slots and one normal (three floats).
            var verticesCount = _Texture.DimI*_Texture.DimJ;
            var trianglesCount = _Texture.TrianglesCount;
            VertexArray = new VertexArrayObject(verticesCount, trianglesCount);
            VertexArray.Indices = new int[3*trianglesCount];
            VertexArray.Colors = new uint[verticesCount];
            VertexArray.Normals = new Vector3[trianglesCount];
            VertexArray.NormalsData = new float[3*trianglesCount];
        }

        /// <summary>
        /// Packs one colour per vertex into VertexArray.Colors. If defects are shown and a non-zero
        /// code has no entry in DefectColors, it throws.
        /// </summary>
        private void ApplyColorTable()
        {
            if (_Data == null || _Data.Length == 0)
                return;

            // Walks _Data, indexing _Defects with the same i, so both arrays must have at least
            // _Data.Length entries.
            for (int i = 0; i < _Data.Length; i++)
            {
                ushort data = _Data[i];
                ushort defect = _Defects[i];

                if (!ShowDefects || defect == 0)
                    VertexArray.Colors[i] = _ColorFunction.GetValueGL(data);
                else
                {
                    Color color;

                    // Packs the bytes so they sit in memory as R, G, B, A on a little-endian
                    // machine. For example, A=255, R=10, G=20, B=30 gives 0xFF1E140A, and the
                    // colour pointer reads it as four unsigned bytes.
                    if (DefectColors.TryGetValue(defect, out color))
                        VertexArray.Colors[i] =
                            (uint)color.A << 24 |
                            (uint)color.B << 16 |
                            (uint)color.G << 8 |
                            color.R;
                    else
                        throw new Exception("Defect colors must be defined");
                }
            }
        }

        public event Action<StringBuilder> OnStringBuilderReady;

        /// <summary>
        /// Builds two triangles per grid cell, their flat normals and the Facets list, and then
        /// refreshes the triangle IDs. It skips all of this while _NeedFillIndices is false, which
        /// only Offset resets.
        /// </summary>
        private void FillIndices(VertexArrayObject vertexArray)
        {
            if (!_NeedFillIndices)
                return;

            _NeedComputeTriangleIDs = true;
            ClearFacets();

            int i = 0;
            int indicesIndex = 0;
            int normalIndex = 0;
            int normalDataIndex = 0;
            for (; i < _Texture.DimI - 1; i++)
            {
                for (int j = 0; j < _Texture.DimJ - 1; j++)
                {
                    // Corners of cell (i,j): index1 (i,j), index3 (i,j+1), index4 (i+1,j), index2
                    // (i+1,j+1). Both triangles share the diagonal from index3 to index4.
                    int index1 = _Texture.GetIndex(i, j);
                    int index2 = _Texture.GetIndex(i + 1, j + 1);
                    int index3 = _Texture.GetIndex(i, j + 1);
                    int index4 = _Texture.GetIndex(i + 1, j);

                    // The order here must match the Triangle constructors below (4,3,1 and 2,3,4),
                    // so that each stored normal belongs to the triangle it describes.
                    vertexArray.Indices[indicesIndex++] = index4;
                    vertexArray.Indices[indicesIndex++] = index3;
                    vertexArray.Indices[indicesIndex++] = index1;
                    vertexArray.Indices[indicesIndex++] = index2;
                    vertexArray.Indices[indicesIndex++] = index3;
                    vertexArray.Indices[indicesIndex++] = index4;

                    Point3[] pArray = vertexArray.Vertices;
                    var p1 = pArray[index1];
                    var p2 = pArray[index2];
                    var p3 = pArray[index3];
                    var p4 = pArray[index4];

                    var t1 = new Triangle(p4, p3, p1);
                    var t2 = new Triangle(p2, p3, p4);

                    // Normals are per triangle rather than per vertex. A grid with DimI=3 and
                    // DimJ=4 has 6 cells, which gives 12 normals and 36 floats.
                    vertexArray.Normals[normalIndex++] = t1.Normal;
                    vertexArray.Normals[normalIndex++] = t2.Normal;

                    vertexArray.NormalsData[normalDataIndex++] = (float)t1.Normal.X;
                    vertexArray.NormalsData[normalDataIndex++] = (float)t1.Normal.Y;
                    vertexArray.NormalsData[normalDataIndex++] = (float)t1.Normal.Z;

                    vertexArray.NormalsData[normalDataIndex++] = (float)t2.Normal.X;
                    vertexArray.NormalsData[normalDataIndex++] = (float)t2.Normal.Y;
                    vertexArray.NormalsData[normalDataIndex++] = (float)t2.Normal.Z;

                    Facets.Add(t1);
                    Facets.Add(t2);
                }
            }

            FillTriangleIds();
            _NeedFillIndices = false;
        }

        /// <summary>
        /// Fills positions row by row, so vertex (i,j) lands at slot i*DimJ+j. It also writes the
        /// flattened float copy used for the GPU and the segment code of each vertex.
        /// </summary>
        private void FillVerticesAndVerticesData(VertexArrayObject vertexArray)
        {
            if (!_NeedFillVertices)
                return;

            int i = 0;
            int iVertexData = 0;
            int iVertexArray = 0;
            for (; i < _Texture.DimI; i++)
            {
                int j = 0;
                for (; j < _Texture.DimJ; j++, iVertexArray++)
                {
                    // Shifts each mesh point along its normal by Offset. For example, Offset 1
                    // moves a point one unit along its normal, which is why changing Offset forces
                    // a full refill.
                    vertexArray.Vertices[iVertexArray] =
                        _Texture.Mesh[i][j].ToPoint3() + (double)Offset * _Texture.Normals[i][j];
                    vertexArray.VerticesData[iVertexData++] = (float)vertexArray.Vertices[iVertexArray].X;
                    vertexArray.VerticesData[iVertexData++] = (float)vertexArray.Vertices[iVertexArray].Y;
                    vertexArray.VerticesData[iVertexData++] = (float)vertexArray.Vertices[iVertexArray].Z;

                    uint layer = _Texture.GetSegmentCode(i, j);
                    vertexArray.VerticesIDs[iVertexArray] = layer;
                }
            }
            _NeedFillVertices = false;
        }

        /// <summary>
        /// The getter fills the IDs on demand, so it returns current values even before the first
        /// render.
        /// </summary>
        public uint[] TrIDs
        {
            get
            {
                FillTriangleIds();
                return _TrIDs;
            }
            set
            {
                _TrIDs = value;
            }
        }

        /// <summary>
        /// Writes six entries per grid cell, three for each of its two triangles. Each entry holds
        /// the segment code of the cell's (i+1, j+1) corner, because i and j start at 1. For
        /// example, DimI=3 and DimJ=4 give 6 cells and 36 entries, which equals 3*TrianglesCount
        /// when TrianglesCount is 12.
        /// </summary>
        private void FillTriangleIds()
        {
            if (_NeedComputeTriangleIDs)
            {
                // The array is allocated only once. Later calls reuse it, and so does any array
                // assigned through the setter.
                if (_TrIDs == null)
                    _TrIDs = new uint[3 * _Texture.TrianglesCount];

                int i = 1;
                int index = 0;
                for (; i < _Texture.DimI; i++)
                    for (int j = 1; j < _Texture.DimJ; j++)
                    {
                        var layerCode = _Texture.GetSegmentCode(i, j);

                        _TrIDs[index] = layerCode;
                        _TrIDs[index + 1] = layerCode;
                        _TrIDs[index + 2] = layerCode;
                        _TrIDs[index + 3] = layerCode;
                        _TrIDs[index + 4] = layerCode;
                        _TrIDs[index + 5] = layerCode;
                        index += 6;
                    }
            }
            _NeedComputeTriangleIDs = false;
        }

        private void ClearFacets()
        {
            if (Facets == null)
                Facets = new List<Triangle>();
            else Facets.Clear();
        }

        /// <summary>
        /// Only marks the buffers dirty. Colours are recomputed on the next render.
        /// </summary>
        public void SetColorTable(ColorTable colorTable)
        {
            _ColorFunction.SetUserColorTable(colorTable);
            _NeedToGenerateVBO = true;
        }

        public void SetGain(float newGain)
        {
            _ColorFunction.SetGain(newGain);
            _NeedToGenerateVBO = true;
        }

        /// <summary>
        /// Copies at most one value per grid vertex. A null array is logged and ignored, and a
        /// shorter array leaves the tail of _Data unchanged.
        /// </summary>
        public void SetData(ushort[] data)
        {
            if (data == null)
            {
                Trace.WriteLine("2D data null");
                return;
            }

            int length = _Texture.DimI*_Texture.DimJ;
            // Buffer.BlockCopy counts bytes, so the element count is doubled for ushort. For
            // example, 80 vertices and 100 values copy 160 bytes.
            Buffer.BlockCopy(data, 0, _Data, 0, 2 * Math.Min(length, data.Length));
            _NeedToGenerateVBO = true;
        }

        public void SetDefects(ushort[] defects)
        {
            if (defects == null)
            {
                Trace.WriteLine("2D defects null");
                return;
            }

            // Clamps the copy to the vertex count, in the same way SetData clamps to DimI*DimJ.
            var length = VertexArray.VerticesCount;
            if (length > defects.Length)
                length = defects.Length;

            Buffer.BlockCopy(defects, 0, _Defects, 0, 2*length);
            _NeedToGenerateVBO = true;
        }

        /// <summary>
        /// Replaces both arrays with zeroed ones, which discards earlier data and clears all
        /// defects.
        /// </summary>
        public void SetDataSize(int width, int height)
        {
            _Data = new ushort[width*height];
            _Defects = new ushort[width*height];
            _NeedToGenerateVBO = true;
        }

        public bool ShowDefects
        {
            get { return _ShowDefects; }
            set
            {
                // Setting the same value again does not force a rebuild.
                if (value == _ShowDefects)
                    return;
                _ShowDefects = value;
                _NeedToGenerateVBO = true;
            }
        }

        public Dictionary<int, Color> DefectColors
        {
            get { return _DefectColors; }
            set { _DefectColors = value; }
        }
        
        float _Offset = 1;
        /// <summary>
        /// Negative factor and units pull the filled surface toward the viewer in depth, so it wins
        /// over coplanar geometry.
        /// </summary>
        private float _PolygonOffsetFactor = -0.1f;
        private float _PolygonOffsetUnits = -2f;

        /// <summary>
        /// Changing the offset moves every vertex, so it invalidates positions, triangles, normals
        /// and buffers, not just the colours.
        /// </summary>
        public float Offset
        {
            get { return _Offset; }
            set
            {
                if (value == _Offset)
                    return;
                _Offset = value;
                _NeedToGenerateVBO = true;
                _NeedFillVertices = true;
                _NeedFillIndices = true;
            }
        }

        /// <summary>
        /// Deletes every GPU buffer that has a handle of zero or more, then resets all five handles
        /// to -1. This makes it safe to call repeatedly.
        /// </summary>
        public override void Clean()
        {
            var deleteList = new List<int>();
            if (_indexVbo >= 0)
                deleteList.Add(_indexVbo);
            if (_vertexVbo >= 0)
                deleteList.Add(_vertexVbo);
            if (_normalVbo >= 0)
                deleteList.Add(_normalVbo);
            if (_colorVbo >= 0)
                deleteList.Add(_colorVbo);
            if (_trIdVbo >= 0)
                deleteList.Add(_trIdVbo);

            if (deleteList.Count > 0)
                foreach (int buffer in deleteList)
                {
                    int b = buffer;
                    GL.DeleteBuffers(1, ref b);
                }

            _indexVbo = -1;
            _vertexVbo = -1;
            _normalVbo = -1;
            _colorVbo = -1;
            _trIdVbo = -1;
        }

        /// <summary>
        /// Recreates all five buffers from the current VertexArray. ShowTiranglesNormal draws
        /// nothing unless every handle is valid afterwards.
        /// </summary>
        protected override void CreateBuffers()
        {
            Clean();
            CreateBufferIndexVBO();
            CreateBufferVertexVBO();
            CreateBufferNormalVBO();
            CreateBufferTriangleIdsVBO();
            CreateBufferColorVBO();
        }

        private void CreateBufferTriangleIdsVBO()
        {
            if (VertexArray == null)
                return;

            // Uploads VertexArray.TrianglesIDs, which is a separate array from _TrIDs, which
            // FillTriangleIds fills.
            _trIdVbo = GLHelper.CreateBuffer(BufferTarget.ArrayBuffer,
                VertexArray.TrianglesIDs, 4, "TriangleID");
        }

        private void CreateBufferColorVBO()
        {
            if (VertexArray == null)
                return;

            _colorVbo = GLHelper.CreateBuffer(BufferTarget.ArrayBuffer, VertexArray.Colors, 4,
                "Colors");
        }

        private void CreateBufferNormalVBO()
        {
            if (VertexArray == null)
                return;

            _normalVbo = GLHelper.CreateBuffer(
                BufferTarget.ArrayBuffer, VertexArray.NormalsData, 4, "Normals");
        }

        private void CreateBufferVertexVBO()
        {
            if (VertexArray == null)
                return;

            _vertexVbo = GLHelper.CreateBuffer(BufferTarget.ArrayBuffer,
                VertexArray.VerticesData, 4, "Vertices");
        }

        private void CreateBufferIndexVBO()
        {
            if (VertexArray == null)
                return;

            _indexVbo = GLHelper.CreateBuffer(BufferTarget.ElementArrayBuffer, VertexArray.Indices, 4,
                "Indeces");
        }

        /// <summary>
        /// Rebuilds arrays and buffers lazily here, so the GL calls run while rendering is in
        /// progress.
        /// </summary>
        protected override void RenderModel()
        {
            if (_NeedToGenerateVBO)
                GenerateVBO();

            base.RenderModel();
        }

        /// <summary>
        /// Draws the filled surface. It lazily initialises, returns early if any buffer is missing,
        /// and restores the GL state it changed.
        /// </summary>
        protected override void ShowTiranglesNormal()
        {
            if (!_isInitiated)
                Init();

            if (_vertexVbo == -1 || _indexVbo == -1 ||
                _colorVbo == -1 || _normalVbo == -1 || _trIdVbo == -1)
                return;

            CheckAndEnableBleding();

            // Turning culling and lighting off shows both sides of the surface in the raw vertex
            // colours. Both are switched back on at the end.
            GL.Disable(EnableCap.CullFace);
            GL.Disable(EnableCap.Lighting);

            GL.EnableClientState(ArrayCap.ColorArray);
            {
                GL.BindBuffer(BufferTarget.ArrayBuffer, _colorVbo);
                // Four unsigned bytes per vertex, with a 4-byte stride that matches one packed
                // uint colour.
                GL.ColorPointer(4, ColorPointerType.UnsignedByte, 4, IntPtr.Zero);
            }
            GL.EnableClientState(ArrayCap.VertexArray);
            {
                GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexVbo);
                // Three floats per vertex, with a 12-byte stride that matches VerticesData.
                GL.VertexPointer(3, VertexPointerType.Float, 12, IntPtr.Zero);
            }

            GL.EnableClientState(ArrayCap.NormalArray);
            {
                GL.BindBuffer(BufferTarget.ArrayBuffer, _normalVbo);
                GL.NormalPointer(NormalPointerType.Float, 12, IntPtr.Zero);
            }
            
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, _indexVbo);
            GL.Enable(EnableCap.PolygonOffsetFill);
            GL.PolygonOffset(_PolygonOffsetFactor, _PolygonOffsetUnits);
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
            
            GL.Material(MaterialFace.Front, MaterialParameter.Diffuse, _frontDiffuse);

            // Indices are 32-bit ints, so UnsignedInt reads them directly. The count is the number
            // of indices, not of triangles.
            GL.DrawElements(PrimitiveType.Triangles, VertexArray.Indices.Length, DrawElementsType.UnsignedInt, IntPtr.Zero);

            GL.Disable(EnableCap.PolygonOffsetFill);
            GL.PolygonOffset(0, 0);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);
            
            GL.DisableClientState(ArrayCap.VertexArray);
            GL.DisableClientState(ArrayCap.NormalArray);
            GL.DisableClientState(ArrayCap.ColorArray);
            GL.Enable(EnableCap.Lighting);
            GL.Enable(EnableCap.CullFace);
            CheckAndDisableBlending();
        }

        /// <summary>
        /// Serialises a VertexArrayObject as ASCII PLY: a header, then one line per vertex, then
        /// one line per triangle.
        /// </summary>
        public class PLYStringBuilderGeneratorASCII
        {
            private VertexArrayObject _VertexArray;

            public PLYStringBuilderGeneratorASCII(VertexArrayObject vertexArray)
            {
                _VertexArray = vertexArray;
            }

            /// <summary>
            /// The counts written here must equal the vertex and face lines that follow, or PLY
            /// readers will misparse the file.
            /// </summary>
            private void WriteHeader(StringBuilder stringBuilder, int verticesCount, int triangleCounts)
            {
                stringBuilder.AppendLine("ply");
                stringBuilder.AppendLine("format ascii 1.0");
                stringBuilder.AppendLine("comment author: RALNONO");
                stringBuilder.AppendLine("comment object: model data");
                stringBuilder.AppendLine(string.Format("element vertex {0}", verticesCount));
                stringBuilder.AppendLine("property float x");
                stringBuilder.AppendLine("property float y");
                stringBuilder.AppendLine("property float z");
                stringBuilder.AppendLine("property uchar red");
                stringBuilder.AppendLine("property uchar green");
                stringBuilder.AppendLine("property uchar blue");
                stringBuilder.AppendLine(string.Format("element face {0}", triangleCounts));
                stringBuilder.AppendLine("property list uchar int vertex_index");
                stringBuilder.AppendLine("end_header");
            }


            private void WriteData(StringBuilder stringBuilder)
            {
                WriteVertices(stringBuilder);
                WriteTriangles(stringBuilder);
            }

            private void WriteVertices(StringBuilder stringBuilder)
            {
                for (int i = 0; i < _VertexArray.Vertices.Length; i++)
                {
                    var p = _VertexArray.Vertices[i];
                    // On a little-endian machine, byte 0 of the packed colour is red, then green,
                    // then blue. Alpha is dropped because the header declares only three colour
                    // properties.
                    byte[] colors = BitConverter.GetBytes(_VertexArray.Colors[i]);
                    byte red = colors[0];
                    byte green = colors[1];
                    byte blue = colors[2];
                    // Uses the invariant culture's number format, so the decimal separator is
                    // always a period.
                    stringBuilder.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4} {5}", p.X, p.Y, p.Z, red, green, blue));
                }
            }

            /// <summary>
            /// Each face line starts with its corner count 3 to match the "list uchar int"
            /// property. Any leftover indices that do not make a full triple would cause an index
            /// error.
            /// </summary>
            private void WriteTriangles(StringBuilder stringBuilder)
            {
                int[] indices = _VertexArray.Indices;
                for (int i = 0; i < indices.Length; i += 3)
                {
                    int index1 = indices[i];
                    int index2 = indices[i + 1];
                    int index3 = indices[i + 2];
                    stringBuilder.AppendLine(string.Format("{0} {1} {2} {3}", 3, index1, index2, index3));
                }
            }

            /// <summary>
            /// The face count is the number of indices divided by 3, which matches the triples that
            /// WriteTriangles emits.
            /// </summary>
            public StringBuilder GetFilledStringBuilder()
            {
                var stringBuilder = new StringBuilder();
                int verticesCount = _VertexArray.Vertices.Length;
                int trianglesCount = _VertexArray.Indices.Length/3;
                WriteHeader(stringBuilder, verticesCount, trianglesCount);
                WriteData(stringBuilder);
                return stringBuilder;
            }
        }

        #endregion
    }
}
