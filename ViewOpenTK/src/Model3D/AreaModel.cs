/*
 * Draws a planar polygon either as a coloured outline or as ID-coloured triangles for picking. The
 * constructor copies the polygon into a VertexArrayObject: positions, identity indices, per-vertex
 * IDs and the polygon normal. CreateBuffers uploads the indices, flattened positions and IDs into
 * three GL buffers, and RenderModel draws only when all three handles are set. Clean deletes those
 * buffers and resets the handles to -1, so renders draw nothing until the buffers are created
 * again. Highlighted switches Color to gold and back, remembering the colour it replaced.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using MathLib;
using OpenTK.Graphics.OpenGL;
using ViewOpenTK.Utils;
using Point3 = MathLib.Point3;

namespace ViewOpenTK.Model3D
{
    public class AreaModel : ModelBase
    {
        /// <summary>
        /// Chooses the branch in RenderLineLoop: Normal draws the outline and PickingTriangles
        /// draws filled triangles coloured by vertex ID; any other value draws nothing.
        /// </summary>
        public DrawingMode DrawingMode { get; set; }

        public VertexArrayObject VertexArray { get; protected set; }

        protected Polygon3 _vertices;
        /// <summary>
        /// GL buffer handles, where -1 means not created; RenderModel skips drawing and Clean skips
        /// deletion for such handles.
        /// </summary>
        protected int _indexVbo = -1;
        protected int _vertexVbo = -1;
        protected int _idVbo = -1;
        protected Color _colorHighlighted = Color.Gold;
        private Color _colorBeforeHighlight;
        private bool _isHighlighted;

        private float _LineWidth = 3;

        public AreaModel(Polygon3 vertices)
            : base()
        {
            Color = Color.DarkOrchid;
            DrawingMode = Model3D.DrawingMode.Normal;
            InitVertexArray(vertices);
        }

        public float LineWidth
        {
            get { return _LineWidth; }
            set { _LineWidth = value; }
        }


        public bool Highlighted
        {
            set
            {
                // Turning highlight off restores the colour held before the highlight was applied.
                if (value && !_isHighlighted)
                {
                    _colorBeforeHighlight = Color;
                }
                // Setting true twice keeps the colour saved on the first call, because it is
                // captured only on the off-to-on change; setting false while not highlighted
                // leaves Color unchanged.
                Color = value ? _colorHighlighted : (_isHighlighted ? _colorBeforeHighlight : Color);
                _isHighlighted = value;
            }
        }

        public override void Clean()
        {
            var buffInds = new List<int>();
            if (_indexVbo >= 0)
            {
                buffInds.Add(_indexVbo);
            }
            if (_vertexVbo >= 0)
            {
                buffInds.Add(_vertexVbo);
            }
            if (_idVbo >= 0)
            {
                buffInds.Add(_idVbo);
            }


            if (buffInds.Count > 0)
            {
                foreach (int x in buffInds)
                {
                    int id = x;
                    GL.DeleteBuffers(1, ref id);
                }
            }

            _indexVbo = -1;
            _vertexVbo = -1;
            _idVbo = -1;
            // Clears the inherited initialisation flag along with the -1 handles once the buffers
            // are deleted.
            _isInitiated = false;
        }

        #region Abstract Class Inheritance
        protected override BoundingBox GetBoundingBox()
        {
            return _vertices.BoundingBox;
        }

        protected override void CreateBuffers()
        {
            // All three arrays are filled by InitVertexArray, so the constructor must have run
            // first; each returned handle replaces the -1 that RenderModel checks.
            _indexVbo = GLHelper.CreateBuffer<int>(BufferTarget.ElementArrayBuffer, VertexArray.Indices, 4, "Element");
            _vertexVbo = GLHelper.CreateBuffer<float>(BufferTarget.ArrayBuffer, VertexArray.VerticesData, 4, "Vertex");
            _idVbo = GLHelper.CreateBuffer<uint>(BufferTarget.ArrayBuffer, VertexArray.TrianglesIDs, 4, "ID");
        }

        protected override void RenderModel()
        {
            if (_vertexVbo == -1 || _indexVbo == -1 || _idVbo == -1)
            {
                return;
            }

            ShowLineLoop();
        }
        #endregion // Abstract Class Inheritance

        protected void InitVertexArray(Polygon3 vertices)
        {
            _vertices = vertices;

            // One entry per polygon vertex; for a triangle nVert is 3 and Indices becomes {0, 1,
            // 2}.
            int nVert = _vertices.Vertices.Count;

            VertexArray = new VertexArrayObject(nVert);
            VertexArray.Indices = new int[nVert];
            for (int i = 0; i < nVert; i++)
            {
                var vert = _vertices.Vertices[i];
                VertexArray.Vertices[i] = vert;
                VertexArray.Indices[i] = i;
                // The vertex index also serves as its picking ID, which the PickingTriangles
                // branch reads back as colour bytes.
                VertexArray.TrianglesIDs[i] = (uint)i;
                VertexArray.Normals[i] = _vertices.Normal;

                for (int j = 0; j < 3; j++)
                {
                    // Flattened x, y, z layout, so vertex 2 fills VerticesData[6..8]; this matches
                    // the 12-byte stride passed to GL.VertexPointer.
                    VertexArray.VerticesData[3 * i + j] = (float)vert[j];
                    VertexArray.NormalsData[3 * i + j] = (float)_vertices.Normal[j];
                }
            }
        }

        private void ShowLineLoop()
        {
            RenderLineLoop();
        }

        private void RenderLineLoop()
        {
            GL.EnableClientState(ArrayCap.VertexArray);
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexVbo);
            // Three floats per vertex, tightly packed, give a stride of 3 × 4 = 12 bytes.
            GL.VertexPointer(3, VertexPointerType.Float, 12, System.IntPtr.Zero);
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, _indexVbo);

            GL.Disable(EnableCap.Lighting);
            if (DrawingMode == Model3D.DrawingMode.Normal)
            {
                // Culling is off so the outline shows from either side. Line mode and the
                // requested width apply only to this draw; width, fill mode and culling are
                // restored right after it.
                GL.Disable(EnableCap.CullFace);
                GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);
                GL.Color3(Color);
                GL.LineWidth(LineWidth);
                // LineLoop joins the last vertex back to the first, so a polygon of n vertices
                // gives n edges.
                GL.DrawArrays(PrimitiveType.LineLoop, 0, _vertices.Vertices.Count);
                GL.LineWidth(1);
                GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
                GL.Enable(EnableCap.CullFace);
            }

            if (DrawingMode == Model3D.DrawingMode.PickingTriangles)
            {
                GL.EnableClientState(ArrayCap.ColorArray);
                GL.BindBuffer(BufferTarget.ArrayBuffer, _idVbo);
                // Each vertex's 32-bit ID is read as four unsigned RGBA bytes spaced 4 bytes
                // apart, so the drawn colour carries the ID's bytes.
                GL.ColorPointer(4, ColorPointerType.UnsignedByte, 4, System.IntPtr.Zero);

                GL.Enable(EnableCap.CullFace);
                GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
                GL.Color3(System.Drawing.Color.White);
                // The index count equals the vertex count, and the indices are taken in
                // consecutive groups of three as triangles.
                GL.DrawElements(PrimitiveType.Triangles, this.VertexArray.Vertices.Length, DrawElementsType.UnsignedInt, System.IntPtr.Zero);
            }
            // In both modes lighting is re-enabled, both buffers are unbound and both client
            // states are disabled afterwards.
            GL.Enable(EnableCap.Lighting);
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.DisableClientState(ArrayCap.VertexArray);
            GL.DisableClientState(ArrayCap.ColorArray);
        }
    }
}
