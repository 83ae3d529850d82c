/*
 * Draws a list of mesh entries, each a point, two vectors and a list of shot points, as optional
 * layers: points, polylines, short line segments and arrows. The constructor packs every entry
 * into the flat float arrays of a MeshVertexArrayObject and builds an ArrowModel for every sixth
 * entry. CreateBuffers uploads those arrays into vertex buffers. RenderModel draws each layer
 * whose visibility flag is set, reading the colours and flags at every draw, so toggling them
 * needs no rebuild. Clean deletes the buffers and the arrows' resources, and resets the ids to -1,
 * which makes RenderModel draw nothing until the buffers are created again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using MathLib;
using OpenTK.Graphics.OpenGL;

namespace ViewOpenTK.Model3D
{
    public class MeshSingleLineModel : ModelBase
    {
        /// <summary>
        /// The normal and direction segments run from the point along Item2 or Item3 scaled by this
        /// length. A point at (0,0,0) with Item2 = (0,0,1) gives a normal segment ending at
        /// (0,0,3.2).
        /// </summary>
        protected const float LINE_LENGTH = 3.2f;

        /// <summary>
        /// Number of entries; used as the vertex count for the point and strip draws, and doubled
        /// for the segment draws.
        /// </summary>
        private int _meshPositionsCount;
        /// <summary>
        /// Shot counts per entry, used as draw counts so that the zero padding at the end of
        /// shorter entries' arrays is not drawn.
        /// </summary>
        private List<int> _shotPointsCount;
        private List<ArrowModel> _arrows;
        private int _centerVbo;
        /// <summary>
        /// One vertex buffer per entry, holding that entry's shot points.
        /// </summary>
        private int[] _shootsVbo;
        private int _normalLineVbo;
        private int _directionLineVbo;
        private MeshVertexArrayObject _vertexArray;

        /// <summary>
        /// Item1 is the point, Item2 and Item3 are the vectors for the normal and direction
        /// segments, and Item4 holds the shot points. By default only the two point layers are
        /// shown. Arrow colours are taken from ColorScanning during construction, so changing
        /// ColorScanning later does not recolour existing arrows.
        /// </summary>
        public MeshSingleLineModel(List<Tuple<Point3, Vector3, Vector3, List<Point3>>> mesh)
            : base()
        {
            ColorCenter = Color.Yellow;
            ColorShoots = Color.Lime;
            ColorCenterLine = Color.LightYellow;
            ColorShootsLine = Color.LightGreen;
            ColorNormal = Color.FromArgb(192, 192, 255);
            ColorDirection = Color.Coral;
            ColorScanning = Color.DarkViolet;

            CenterPointsVisible = true;
            ShootsPointsVisible = true;
            CenterLineVisible = false;
            ShootsLineVisible = false;
            NormalVisible = false;
            DirectionVisible = false;
            ScanningVisible = false;

            InitVertexArray(mesh);
        }

        public Color ColorCenter { get; set; }

        public Color ColorShoots { get; set; }

        public Color ColorCenterLine { get; set; }

        public Color ColorShootsLine { get; set; }

        public Color ColorNormal { get; set; }

        public Color ColorDirection { get; set; }

        public Color ColorScanning { get; set; }

        public bool CenterPointsVisible { get; set; }

        public bool ShootsPointsVisible { get; set; }

        public bool CenterLineVisible { get; set; }

        public bool ShootsLineVisible { get; set; }

        public bool NormalVisible { get; set; }

        public bool DirectionVisible { get; set; }

        public bool ScanningVisible { get; set; }
        
        public override void Clean()
        {
            // Arrows are only cleaned, not removed, so the same list is still there to render
            // afterwards.
            for (int i=0; i<_arrows.Count; i++)
            {
                _arrows[i].Clean();
            }

            var vboes = new List<int>();
            if (_centerVbo != -1)
            {
                vboes.Add(_centerVbo);
            }
            
            if (_shootsVbo != null)
            {
                for (int i=0; i<_shootsVbo.Length; i++)
                {
                    vboes.Add(_shootsVbo[i]);
                }
            }

            if (_normalLineVbo != -1)
            {
                vboes.Add(_normalLineVbo);
            }
            
            if (_directionLineVbo != -1)
            {
                vboes.Add(_directionLineVbo);
            }

            if (vboes.Count > 0)
            {
                foreach (var vbo in vboes)
                {
                    // A foreach iteration variable cannot be passed by ref, so each id is copied
                    // into a local first.
                    int vboLocal = vbo;
                    GL.DeleteBuffers(1, ref vboLocal);
                }
            }

            _centerVbo = -1;
            _shootsVbo = null;
            _normalLineVbo = -1;
            _directionLineVbo = -1;
            // This clears the base flag as well as the buffer ids.
            _isInitiated = false;
        }

        private void InitVertexArray(List<Tuple<Point3, Vector3, Vector3, List<Point3>>> mesh)
        {
            _meshPositionsCount = mesh.Count;
            // Counts are kept per entry, and the vertex arrays are sized from the largest entry's
            // count, so every entry fits in its array.
            _shotPointsCount = mesh.Select(o=>o.Item4.Count).ToList();
            // An empty mesh throws here, because Max needs at least one entry.
            _vertexArray = new MeshVertexArrayObject(mesh.Count, _shotPointsCount.Max());
            for (int i = 0; i < mesh.Count; ++i)
            {
                var item = mesh[i];
                // Each point takes three floats at i * 3. The normal and direction arrays take six
                // floats per entry, a start vertex then an end vertex, so they draw as separate
                // line segments. For example, entry 2 fills center indices 6 to 8, and normal
                // start 12 to 14 and end 15 to 17.
                for (int ci = 0; ci < 3; ++ci)
                {
                    _vertexArray.CenterVerticesData[i * 3 + ci] = (float) item.Item1[ci];
                    _vertexArray.NormalLinesData[i * 6 + ci] = (float) item.Item1[ci];
                    _vertexArray.NormalLinesData[i * 6 + ci + 3] = (float) (item.Item1[ci] + item.Item2[ci] * LINE_LENGTH);
                    _vertexArray.DirectionLinesData[i * 6 + ci] = (float)item.Item1[ci];
                    _vertexArray.DirectionLinesData[i * 6 + ci + 3] = (float) (item.Item1[ci] + item.Item3[ci] * LINE_LENGTH);
                }
                
                for (int si = 0; si < item.Item4.Count; ++si)
                {
                    for (int ci = 0; ci < 3; ++ci)
                    {
                        // Shot si of entry i goes at si * 3 in that entry's own array.
                        _vertexArray.ShootsVerticesData[i][si * 3 + ci] = (float) item.Item4[si][ci];
                    }
                }
            }

            _arrows = new List<ArrowModel>();

            // One arrow per six entries, from entry i's point to entry i + 3's point; the bound i
            // < Count - 3 keeps i + 3 in range. For Count 10 this gives arrows 0→3 and 6→9; for
            // Count 3 or less it gives none.
            for (int i=0; i<mesh.Count - 3; i += 6)
            {
                var arrow = new ArrowModel(mesh[i].Item1, mesh[i+3].Item1);
                arrow.Color = ColorScanning;
                _arrows.Add(arrow);
            }
        }

        protected override void CreateBuffers()
        {
            for (int i = 0; i < _arrows.Count-3; i+=6)
            {
                _arrows[i].Init();
            }

            _centerVbo = GLHelper.CreateBuffer(BufferTarget.ArrayBuffer, _vertexArray.CenterVerticesData, 4,
                "Center vertex");
            _normalLineVbo = GLHelper.CreateBuffer(BufferTarget.ArrayBuffer, _vertexArray.NormalLinesData, 4,
                "Normal line");
            _directionLineVbo = GLHelper.CreateBuffer(BufferTarget.ArrayBuffer, _vertexArray.DirectionLinesData, 4,
                "Direction line");

            // The buffer array gets one slot per entry, matching the outer length of the shot
            // arrays.
            _shootsVbo = new int[_vertexArray.ShootsVerticesData.GetLength(0)];
            for (int i = 0; i < _vertexArray.ShootsVerticesData.GetLength(0); ++i)
            {
                _shootsVbo[i] = GLHelper.CreateBuffer(BufferTarget.ArrayBuffer, _vertexArray.ShootsVerticesData[i], 4,
                    "Shoot vertex");
            }
        }

        private void RenderCenterPoints()
        {
            GL.Disable(EnableCap.Lighting);

            GL.EnableClientState(ArrayCap.VertexArray);

            GL.BindBuffer(BufferTarget.ArrayBuffer, _centerVbo);
            // A stride of 12 bytes is three 4-byte floats, which matches the tightly packed xyz
            // layout.
            GL.VertexPointer(3, VertexPointerType.Float, 12, IntPtr.Zero);

            // Lighting is off during this draw so Color3 gives a flat colour. It is switched back
            // on unconditionally at the end, whatever its state was before.
            GL.Color3(ColorCenter);
            GL.PointSize(4);
            GL.DrawArrays(PrimitiveType.Points, 0, _meshPositionsCount);
            GL.PointSize(1);

            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.DisableClientState(ArrayCap.VertexArray);

            GL.Enable(EnableCap.Lighting);
        }

        private void RenderShootsPoints()
        {
            GL.Disable(EnableCap.Lighting);

            GL.EnableClientState(ArrayCap.VertexArray);

            GL.Color3(ColorShoots);
            GL.PointSize(4);
            // Each entry's buffer is bound in turn and drawn with its own count.
            for (var i = 0; i < _meshPositionsCount; ++i)
            {
                GL.BindBuffer(BufferTarget.ArrayBuffer, _shootsVbo[i]);
                GL.VertexPointer(3, VertexPointerType.Float, 12, IntPtr.Zero);
                GL.DrawArrays(PrimitiveType.Points, 0, _shotPointsCount[i]);
            }

            GL.PointSize(1);

            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.DisableClientState(ArrayCap.VertexArray);

            GL.Enable(EnableCap.Lighting);
        }

        private void RenderCenterLine()
        {
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);
            GL.Disable(EnableCap.Lighting);
            GL.Disable(EnableCap.CullFace);

            GL.EnableClientState(ArrayCap.VertexArray);

            GL.BindBuffer(BufferTarget.ArrayBuffer, _centerVbo);
            GL.VertexPointer(3, VertexPointerType.Float, 12, IntPtr.Zero);

            GL.Color3(ColorCenterLine);
            GL.LineWidth(3.0f);
            // The line strip joins the points in list order.
            GL.DrawArrays(PrimitiveType.LineStrip, 0, _meshPositionsCount);
            GL.LineWidth(1.0f);

            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.DisableClientState(ArrayCap.VertexArray);

            GL.Enable(EnableCap.Lighting);
            GL.Enable(EnableCap.CullFace);
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
        }

        private void RenderShootsLine()
        {
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Line);
            GL.Disable(EnableCap.Lighting);
            GL.Disable(EnableCap.CullFace);

            GL.EnableClientState(ArrayCap.VertexArray);

            GL.Color3(ColorShootsLine);
            GL.LineWidth(2.0f);
            for (var i = 0; i < _meshPositionsCount; ++i)
            {
                GL.BindBuffer(BufferTarget.ArrayBuffer, _shootsVbo[i]);
                GL.VertexPointer(3, VertexPointerType.Float, 12, IntPtr.Zero);
                GL.DrawArrays(PrimitiveType.LineStrip, 0, _shotPointsCount[i]);
            }

            GL.LineWidth(1.0f);

            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.DisableClientState(ArrayCap.VertexArray);

            GL.Enable(EnableCap.Lighting);
            GL.Enable(EnableCap.CullFace);
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
        }

        private void RenderNormal()
        {
            GL.Disable(EnableCap.Lighting);

            GL.EnableClientState(ArrayCap.VertexArray);

            GL.BindBuffer(BufferTarget.ArrayBuffer, _normalLineVbo);
            GL.VertexPointer(3, VertexPointerType.Float, 12, IntPtr.Zero);

            GL.Color3(ColorNormal);
            // Each entry contributes two vertices, so the count is twice the entry count.
            GL.DrawArrays(PrimitiveType.Lines, 0, _meshPositionsCount * 2);

            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.DisableClientState(ArrayCap.VertexArray);
            GL.Enable(EnableCap.Lighting);
        }

        private void RenderDirection()
        {
            GL.Disable(EnableCap.Lighting);

            GL.EnableClientState(ArrayCap.VertexArray);

            GL.BindBuffer(BufferTarget.ArrayBuffer, _directionLineVbo);
            GL.VertexPointer(3, VertexPointerType.Float, 12, IntPtr.Zero);

            GL.Color3(ColorDirection);
            GL.DrawArrays(PrimitiveType.Lines, 0, _meshPositionsCount * 2);

            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.DisableClientState(ArrayCap.VertexArray);
            GL.Enable(EnableCap.Lighting);
        }

        private void RenderScanning()
        {
            for (int i = 0; i < _arrows.Count; i++)
            {
                // Each arrow sets its own state and draws itself.
                _arrows[i].Render();
            }
        }

        protected override void RenderModel()
        {
            // A -1 id is set by Clean; nothing is drawn until CreateBuffers runs again.
            if (_centerVbo == -1)
            {
                return;
            }

            if (CenterPointsVisible)
            {
                RenderCenterPoints();
            }
            
            if (ShootsPointsVisible)
            {
                RenderShootsPoints();
            }

            if (CenterLineVisible)
            {
                RenderCenterLine();
            }
           
            if (ShootsLineVisible)
            {
                RenderShootsLine();
            }

            if (NormalVisible)
            {
                RenderNormal();
            }

            if (DirectionVisible)
            {
                RenderDirection();
            }

            if (ScanningVisible)
            {
                RenderScanning();
            }
        }

        protected override BoundingBox GetBoundingBox()
        {
            return box;
        }
    }
}
