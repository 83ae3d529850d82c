/*
 * Renders a list of triangles through OpenGL vertex buffers, either lit with front and back
 * materials or with per-triangle or per-vertex ids encoded as colors for picking. The constructor
 * flattens the facets into per-vertex arrays (InitBufferValues) and computes the vertex bounds
 * (FindMinMax). CreateBuffers later uploads those arrays into six buffer handles, which Clean
 * deletes and resets to -1. On each render, RenderTriangles sets GL state for the polygon display
 * mode around ShowTriangles, and ShowTriangles chooses the lit or id-colored draw from
 * DrawingMode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using FramePoint;
using MathLib;
using OpenTK.Graphics.OpenGL;
using ViewOpenTK.Utils;

namespace ViewOpenTK.Model3D
{
    public class TriangleSetModel : ModelBase
    {
        /// <summary>
        /// A normal line ends at its vertex plus this factor times the facet normal, so a unit
        /// normal gives a 3.2-unit line.
        /// </summary>
        protected const float LINE_LENGTH = 3.2f;
        protected VertexArrayObject VertexArray;
        private bool _normalsVisible;
        private PolygonDisplayMode _displayMode;
        private float _PolygonOffsetFactor;
        private float _PolygonOffsetUnits;
        private bool _BothSideRenderingSameAlpha;

        /// <summary>
        /// Front diffuse RGBA is refreshed by the Color setter; _backDiffuse copies its RGB, with
        /// an alpha chosen by Color or BothSideRenderingSameAlpha.
        /// </summary>
        protected readonly float[] _frontDiffuse = {1.0f, 1.0f, 1.0f, 1.0f};
        protected readonly float[] _backDiffuse = {0.0f, 0.0f, 0.0f, 1.0f};

        /// <summary>
        /// Each GL buffer handle is -1 while no buffer exists; Clean and the render methods check
        /// for this value.
        /// </summary>
        protected int _indexVbo = -1;
        protected int _trIdVbo = -1;
        protected int _vertIdVbo = -1;
        protected int _vertexVbo = -1;
        protected int _normalVbo = -1;
        protected int _lineVbo = -1;

        /// <summary>
        /// Leaves VertexArray, Facets and the vertex bounds unset, so a derived class has to fill
        /// them before anything reads them, for instance through the protected InitBufferValues and
        /// FindMinMax.
        /// </summary>
        [Obsolete]
        public TriangleSetModel() // Only for inheritance
        {
        }
        //---------------------------------------------------------------------

        public TriangleSetModel(List<Triangle> facets)
        {
            // The arrays and bounds are computed here from the facets, but no GL buffers exist
            // until CreateBuffers runs.
            Facets = facets;
            InitBufferValues(facets);
            FindMinMax(facets);
            _normalsVisible = false;
            Color = Color.FromArgb(192, 192, 255);
            DrawingMode = DrawingMode.Normal;

            DisplayMode = PolygonDisplayMode.Solid;
            BothSideRendering = true;
        }


        public float PolygonOffsetFactor
        {
            get { return _PolygonOffsetFactor; }
            set { _PolygonOffsetFactor = value; }
        }

        public float PolygonOffsetUnits
        {
            get { return _PolygonOffsetUnits; }
            set { _PolygonOffsetUnits = value; }
        }

        /// <summary>
        /// Assigning Facets later rebuilds neither VertexArray nor the bounds; those come only from
        /// InitBufferValues and FindMinMax.
        /// </summary>
        public virtual List<Triangle> Facets { get; set; }

        public Point3[] Vertices
        {
            get => VertexArray.Vertices;
        }

        public Vector3[] Normals => VertexArray.Normals;

        /// <summary>
        /// Holds the facet index of each vertex, with three equal entries per triangle; the
        /// triangle-picking draw turns these into colors.
        /// </summary>
        public uint[] TrianglesIDs => VertexArray.TrianglesIDs;
        
        public override Color Color
        {
            get
            {
                return _Color;
            }
            set
            {
                // An equal color returns early and leaves the diffuse arrays as they are.
                if (value == _Color) return;
                _Color = value;

                // Channels are scaled from 0–255 to 0–1. For example, the default (192,192,255)
                // with alpha 255 gives a front of {0.753, 0.753, 1, 1} and a back alpha of 0.5.
                _frontDiffuse[0] = value.R/(float) 255;
                _frontDiffuse[1] = value.G/(float) 255;
                _frontDiffuse[2] = value.B/(float) 255;
                _frontDiffuse[3] = value.A/(float) 255;

                _backDiffuse[0] = _frontDiffuse[0];
                _backDiffuse[1] = _frontDiffuse[1];
                _backDiffuse[2] = _frontDiffuse[2];
                // The back alpha set here is always half the front one; BothSideRenderingSameAlpha
                // takes effect only when that property itself is assigned.
                _backDiffuse[3] = _frontDiffuse[3]/(float) 2;
            }
        }

        public Point3 VertexMin { get; protected set; }
        public Point3 VertexMax { get; protected set; }

        /// <summary>
        /// Режим отрисовки по умолчанию
        /// После любой смены выставлять это значение
        /// </summary>
        public DrawingMode DrawingMode { get; set; }

        /// <summary>
        /// The setter only stores the mode, and RenderTriangles reads it on every frame.
        /// </summary>
        public PolygonDisplayMode DisplayMode
        {
            get { return _displayMode; }
            set
            {
                if (value == _displayMode)
                    return;

                _displayMode = value;
            }
        }

        public bool NormalsVisible
        {
            get { return _normalsVisible; }
            set
            {
                if (value == _normalsVisible)
                    return;

                _normalsVisible = value;
            }
        }

        /// <summary>
        /// When true, face culling is switched off during the filled passes, so back faces are
        /// drawn too.
        /// </summary>
        public bool BothSideRendering { get; set; }

        public bool BothSideRenderingSameAlpha
        {
            get { return _BothSideRenderingSameAlpha; }
            set
            {
                _BothSideRenderingSameAlpha = value;
                // Recomputes only the back alpha from the current front alpha, as equal or as
                // half, so 1.0 gives 0.5.
                _backDiffuse[3] = _BothSideRenderingSameAlpha ? _frontDiffuse[3] : _frontDiffuse[3]/(float) 2;
            }
        }

        //---------------------------------------------------------------------

        public override void Clean()
        {
            // Only handles that were created (non-negative) are deleted, one call each, and a GL
            // context has to be current.
            var buffers = new List<int>();
            if (_indexVbo >= 0)
                buffers.Add(_indexVbo);
            if (_trIdVbo >= 0)
                buffers.Add(_trIdVbo);
            if (_vertIdVbo >= 0)
                buffers.Add(_vertIdVbo);
            if (_vertexVbo >= 0)
                buffers.Add(_vertexVbo);
            if (_normalVbo >= 0)
                buffers.Add(_normalVbo);
            if (_lineVbo >= 0)
                buffers.Add(_lineVbo);
            if (buffers.Count > 0)
            {
                foreach (var b in buffers)
                {
                    var i = b;
                    GL.DeleteBuffers(1, ref i);
                }
            }
            // Resetting every handle to -1 makes the render methods skip drawing and makes a
            // second Clean delete nothing; _isInitiated is cleared too.
            _indexVbo = -1;
            _trIdVbo = -1;

            _vertIdVbo = -1;
            _vertexVbo = -1;
            _normalVbo = -1;
            _lineVbo = -1;
            _isInitiated = false;
        }

        public void SetTriangleIDs(uint[] triangleIDs)
        {
            // The new array needs one id per vertex (three per facet), because the picking draw
            // reads one entry for each vertex.
            VertexArray.TrianglesIDs = triangleIDs;
           
            // Only the triangle-id buffer is rebuilt. The old one is deleted first so its handle
            // is released, and a GL context has to be current.
            if (_trIdVbo >= 0)
                GL.DeleteBuffers(1, ref _trIdVbo);
            _trIdVbo = -1;
            _trIdVbo = GLHelper.CreateBuffer(BufferTarget.ArrayBuffer, VertexArray.TrianglesIDs,
                sizeof(uint), "TriangleID");
        }

        //---------------------------------------------------------------------

        protected void InitBufferValues(List<Triangle> facets)
        {
            // Each facet contributes three vertices of its own, with none shared between
            // triangles, so vertex j of facet i lands at index 3*i+j.
            var verticesCount = facets.Count * 3;
            VertexArray = new VertexArrayObject(verticesCount)
            {
                Indices = new int[verticesCount]
            };
           
            for (var i = 0; i < facets.Count; i++)
            {
                var facet = facets[i];
                for (var j = 0; j < 3; j++)
                {
                    var idVertex = 3*i + j;
                    // Per-vertex normals are used when the facet has them; otherwise all three
                    // vertices get the facet normal.
                    var normal = facet.Normals.Count == 0 ? facet.Normal : facet.Normals[j];

                    VertexArray.Vertices[idVertex] = facet.Vertices[j];
                    VertexArray.Normals[idVertex] = normal;

                    VertexArray.Indices[idVertex] = idVertex; // default vertex index

                    // Every vertex of facet i carries id i, so the triangle-picking draw colors
                    // the whole triangle with one value.
                    VertexArray.TrianglesIDs[idVertex] = (uint)i;
                    VertexArray.VerticesIDs[idVertex] = (uint)idVertex;

                    // Positions and normals take 3 floats per vertex, and a normal line takes 6.
                    // For example, vertex 1 of facet 2 is vertex 7, stored at floats 21–23 and at
                    // line floats 42–47.
                    for (var k = 0; k < 3; k++)
                    {
                        VertexArray.VerticesData[3*(3*i + j) + k] = (float) facet.Vertices[j][k];
                        VertexArray.NormalsData[3*(3*i + j) + k] = (float) normal[k];
                        // The line follows the facet normal even where per-vertex normals were
                        // used for shading.
                        VertexArray.NormalLinesData[6*(3*i + j) + k] = (float) facet.Vertices[j][k];
                        VertexArray.NormalLinesData[6*(3*i + j) + k + 3] = (float) (facet.Vertices[j][k] +
                                                                                    facet.Normal[k]*LINE_LENGTH);
                    }
                }
            }
        }

        /// <summary>
        /// Both the element buffer and the vertex-id buffer are filled from VerticesIDs, which
        /// holds 0..n-1, so indexed draws visit the vertices in order. The int Indices array is not
        /// uploaded; only its length is used when drawing.
        /// </summary>
        protected override void CreateBuffers()
        {
            _indexVbo = GLHelper.CreateBuffer(BufferTarget.ElementArrayBuffer, VertexArray.VerticesIDs, sizeof(uint),
                "Element");
            _trIdVbo = GLHelper.CreateBuffer(BufferTarget.ArrayBuffer, VertexArray.TrianglesIDs, sizeof(uint),
                "TriangleID");

            _vertIdVbo = GLHelper.CreateBuffer(BufferTarget.ArrayBuffer, VertexArray.VerticesIDs, sizeof(uint),
                "VertexID");
            _vertexVbo = GLHelper.CreateBuffer(BufferTarget.ArrayBuffer, VertexArray.VerticesData, sizeof(float),
                "Vertex");
            _normalVbo = GLHelper.CreateBuffer(BufferTarget.ArrayBuffer, VertexArray.NormalsData, sizeof(float),
                "Normal");
            _lineVbo = GLHelper.CreateBuffer(BufferTarget.ArrayBuffer, VertexArray.NormalLinesData, sizeof(float),
                "Line");
        }

        protected void FindMinMax(List<Triangle> facets)
        {
            // Starting from the extreme float values lets the first vertex replace them; with no
            // facets, the min stays at float.MaxValue and the max at float.MinValue.
            VertexMin = new Point3(float.MaxValue, float.MaxValue, float.MaxValue);
            VertexMax = new Point3(float.MinValue, float.MinValue, float.MinValue);


            foreach (var facet in facets)
            {
                for (var i = 0; i < 3; i++)
                {
                    var vert = facet.Vertices[i];
                    for (var i2 = 0; i2 < 3; i2++)
                    {
                        // Each axis is compared separately, so the result is the corner-wise min
                        // and max rather than any one vertex.
                        if (vert[i2] < VertexMin[i2])
                            VertexMin[i2] = vert[i2];
                        if (vert[i2] > VertexMax[i2])
                            VertexMax[i2] = vert[i2];
                    }
                }
            }
        }


        protected override BoundingBox GetBoundingBox()
        {
            // Fills the inherited box from the bounds that FindMinMax last computed.
            box.Min = VertexMin.ToVector();
            box.Max = VertexMax.ToVector();
            return box;
        }
        

        protected override void RenderModel()
        {
            CheckAndEnableBleding();

            RenderTriangles();

            // Normal lines are drawn only in the lit mode, which keeps them out of the id-colored
            // picking image.
            if (_normalsVisible && DrawingMode == DrawingMode.Normal)
                RenderNormals();

            CheckAndDisableBlending();
        }

        private void RenderTriangles()
        {
            // Nothing is drawn before CreateBuffers has run or after Clean.
            if (_vertexVbo == -1)
                return;
          
            switch (_displayMode)
            {
                case PolygonDisplayMode.SolidWireframe:
                    // In the line pass, lighting is off so the black from GL.Color3 is used as
                    // given, and culling is off so every edge shows.
                    GL.Disable(EnableCap.Lighting);
                    GL.Disable(EnableCap.CullFace);

                    GL.PolygonMode(MaterialFace.FrontAndBack, OpenTK.Graphics.OpenGL.PolygonMode.Line);
                    GL.Color3(Color.Black);
                    ShowTriangles();

                    GL.Enable(EnableCap.Lighting);
                    GL.Enable(EnableCap.CullFace);


                    if (BothSideRendering) GL.Disable(EnableCap.CullFace);

                    // The fill pass is pushed back in depth by offset (1,1), so the black lines
                    // drawn first stay in front of it.
                    GL.Enable(EnableCap.PolygonOffsetFill);
                    GL.PolygonOffset(1.0f, 1.0f);

                    GL.PolygonMode(MaterialFace.FrontAndBack, OpenTK.Graphics.OpenGL.PolygonMode.Fill);

                    ShowTriangles();

                    GL.Disable(EnableCap.PolygonOffsetFill);
                    GL.PolygonOffset(0, 0);
                    if (BothSideRendering) GL.Enable(EnableCap.CullFace);
                    break;

                case PolygonDisplayMode.Solid:
                    // The offset here comes from PolygonOffsetFactor and PolygonOffsetUnits, which
                    // are 0 unless set, so by default the fill gets no depth shift.
                    if (BothSideRendering) GL.Disable(EnableCap.CullFace);

                    GL.Enable(EnableCap.PolygonOffsetFill);
                    GL.PolygonOffset(PolygonOffsetFactor, PolygonOffsetUnits);

                    GL.PolygonMode(MaterialFace.FrontAndBack, OpenTK.Graphics.OpenGL.PolygonMode.Fill);

                    ShowTriangles();

                    if (BothSideRendering) GL.Enable(EnableCap.CullFace);
                    GL.Disable(EnableCap.PolygonOffsetFill);
                    GL.PolygonOffset(0, 0);
                    break;

                case PolygonDisplayMode.Wireframe:
                    GL.Disable(EnableCap.Lighting);
                    GL.Disable(EnableCap.CullFace);

                    GL.PolygonMode(MaterialFace.FrontAndBack, OpenTK.Graphics.OpenGL.PolygonMode.Line);
                    GL.Color3(Color);
                    ShowTriangles();

                    GL.Enable(EnableCap.Lighting);
                    GL.Enable(EnableCap.CullFace);
                    break;

                // Only the vertices are drawn, at 2 pixels, and the point size goes back to 1
                // afterwards.
                case PolygonDisplayMode.Point:
                    GL.Disable(EnableCap.Lighting);
                    GL.Disable(EnableCap.CullFace);
                    GL.PolygonMode(MaterialFace.FrontAndBack, OpenTK.Graphics.OpenGL.PolygonMode.Point);
                    GL.PointSize(2);
                    GL.Color3(Color);
                    ShowTriangles();
                    GL.PointSize(1);
                    GL.Enable(EnableCap.Lighting);
                    GL.Enable(EnableCap.CullFace);
                    break;
            }

        }

        private void ShowTriangles()
        {
            // The mode picks which id buffer becomes the color; PickingPoints reuses the triangle
            // ids, so it gives the same image as PickingTriangles.
            switch (DrawingMode)
            {
              case DrawingMode.Normal:
                    ShowTiranglesNormal();
                    break;
              case DrawingMode.PickingTriangles:
                    ShowTiranglesForPicking(_trIdVbo);
                    break;
              case DrawingMode.PickingVertices:
                    ShowTiranglesForPicking(_vertIdVbo);
                    break;
              case DrawingMode.PickingPoints:
                    ShowTiranglesForPicking(_trIdVbo);
                    break;
            }
        }


        /// <summary>
        /// Ограничение на количество вершин
        /// Индексы должны быть uint - 4 байта, соотвественно количество вершин ограничено UInt32.MaxValue (4 294 967 295)
        /// </summary>
        protected virtual void  ShowTiranglesNormal()
        {
            // Needs both the normal and vertex buffers; the element buffer bound below holds the
            // same 0..n-1 sequence as _indexVbo.
            if (_normalVbo == -1)
                return;

            GL.EnableClientState(ArrayCap.NormalArray);
            GL.BindBuffer(BufferTarget.ArrayBuffer, _normalVbo);
            GL.NormalPointer(NormalPointerType.Float, 3 * sizeof(float), IntPtr.Zero);

            GL.EnableClientState(ArrayCap.VertexArray);
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexVbo);
            GL.VertexPointer(3, VertexPointerType.Float, 3 * sizeof(float), IntPtr.Zero);

            GL.BindBuffer(BufferTarget.ElementArrayBuffer, _vertIdVbo);
            // Front faces use _frontDiffuse and back faces use _backDiffuse, which may carry a
            // different alpha.
            GL.Material(MaterialFace.Front, MaterialParameter.Diffuse, _frontDiffuse);
            GL.Material(MaterialFace.Back, MaterialParameter.Diffuse, _backDiffuse);
            GL.DrawElements(PrimitiveType.Triangles, VertexArray.VerticesCount, DrawElementsType.UnsignedInt,
                IntPtr.Zero);

            // Unbinding the buffers and disabling the client arrays stops later draws in the scene
            // from reading them.
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);

            GL.DisableClientState(ArrayCap.VertexArray);
            GL.DisableClientState(ArrayCap.NormalArray);
        }

        /// <summary>
        /// Draws the mesh with each 4-byte id read as an unsigned-byte RGBA color, so the frame
        /// holds ids instead of shading; on a little-endian machine, id 5 gives the bytes
        /// (5,0,0,0).
        /// </summary>
        private void ShowTiranglesForPicking(int idVbo)
        {
            if (idVbo == -1)
                return;

            GL.EnableClientState(ArrayCap.ColorArray);
            GL.BindBuffer(BufferTarget.ArrayBuffer, idVbo);
            GL.ColorPointer(4, ColorPointerType.UnsignedByte, sizeof(uint), IntPtr.Zero);

            GL.EnableClientState(ArrayCap.VertexArray);
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexVbo);
            GL.VertexPointer(3, VertexPointerType.Float, 3 * sizeof(float), IntPtr.Zero);

            GL.BindBuffer(BufferTarget.ElementArrayBuffer, _indexVbo);
            // Lighting is off, so the color array reaches the framebuffer unshaded and the id
            // bytes stay exact; lighting is turned back on after the draw.
            GL.Color3(Color.White);
            GL.Disable(EnableCap.Lighting);
            GL.Disable(EnableCap.CullFace);
            GL.PolygonMode(MaterialFace.FrontAndBack, OpenTK.Graphics.OpenGL.PolygonMode.Fill);
            GL.DrawElements(PrimitiveType.Triangles, VertexArray.Indices.Length, DrawElementsType.UnsignedInt,
                IntPtr.Zero);
            GL.Enable(EnableCap.Lighting);

            GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.DisableClientState(ArrayCap.VertexArray);
            GL.DisableClientState(ArrayCap.ColorArray);
        }

        /// <summary>
        /// Draws one green segment per vertex by taking 2*VerticesCount points in pairs from the
        /// line buffer, start point then end point.
        /// </summary>
        private void RenderNormals()
        {
            GL.EnableClientState(ArrayCap.VertexArray);
            GL.BindBuffer(BufferTarget.ArrayBuffer, _lineVbo);
            GL.VertexPointer(3, VertexPointerType.Float, 3 * sizeof(float), IntPtr.Zero);
            GL.Disable(EnableCap.Lighting);

            GL.Color3(Color.Green);
            GL.DrawArrays(PrimitiveType.Lines, 0, 2*VertexArray.VerticesCount);

            GL.Enable(EnableCap.Lighting);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);

            GL.DisableClientState(ArrayCap.VertexArray);
        }
    }
}
