using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;

namespace VolumeDataSimpleRenderer3D
{
    public class MarchingCubesVolume
    {
        #region Protected Fields

        protected int _facetsCount;
        protected int _verticesCount;

        protected bool _isDirty;
        protected float _isoLevel;
        protected float _gain;

        /// <summary>
        /// The volume is the box, in world space, representing the imaged area.
        /// </summary>
        private BoundingBox _boundingBox;
        protected CubesImage _image;
        protected float _spacingX;
        protected float _spacingY;
        protected float _spacingZ;
        /// <summary>
        /// Cubes Color.
        /// </summary>
        public Color4 CubesColor;

        #endregion

        /// <summary>
        /// GL buffers used for rendering.
        /// </summary>
        protected int _vertIdVbo = -1;
        protected int _vertexVbo = -1;
        protected int _normalVbo = -1;


        /// <summary>
        /// Sets the IsoLevel used. Valid values are in [0.0, 1.0].
        /// </summary>
        public float IsoLevel
        {
            // Marks the surface for rebuilding on the next Render.
            set { _isoLevel = value; _isDirty = true; }
        }

        public float Gain
        {
            // Marks the surface for rebuilding on the next Render.
            set { _gain = value; _isDirty = true; }
        }

        /// <summary>
        /// Must be set before a rebuild, since ComputeTriangles reads it to bound the processed
        /// region.
        /// </summary>
        public GatesDescription GatePosition { get; set; }

        public MarchingCubesVolume(CubesImage image, BoundingBox bb)
        {
            _image = image;
            _boundingBox = bb;

            // Spacing is the world distance between adjacent samples. For example, a size of 10
            // over 11 samples gives 1.0, since n samples span n-1 intervals.
            _spacingX = _boundingBox.Size.X / (_image.DimX - 1);
            _spacingY = _boundingBox.Size.Y / (_image.DimY - 1);
            _spacingZ = _boundingBox.Size.Z / (_image.DimZ - 1);

            _isoLevel = 0f;
            _gain = 1f;
            _isDirty = true;
            CubesColor = Color4.Gold;
        }

        public void Refresh()
        {
            UpdateTriangles();
        }

        public void Render()
        {
            // Rebuilding happens inside Render, so triangle computation and upload run where a GL
            // context is current.
            if (_isDirty)
            {
                UpdateTriangles();
            }

            RenderMarchingCubes();
        }

        public void Dispose()
        {
            CleanGLBuffers();
        }

        //! Delete OpenGL buffers used to store rendering data.
        private void CleanGLBuffers()
        {
            // -1 marks a buffer that was never created or was already deleted.
            if (_vertIdVbo >= 0)
                GL.DeleteBuffers(1, ref _vertIdVbo);
            if (_vertexVbo >= 0)
                GL.DeleteBuffers(1, ref _vertexVbo);
            if (_normalVbo >= 0)
                GL.DeleteBuffers(1, ref _normalVbo);

            _vertIdVbo = -1;
            _vertexVbo = -1;
            _normalVbo = -1;
        }

        //! Update OpenGL buffers with newly computed triangles..
        private void UpdateTriangles()
        {
            // The previous buffers are released before new ones are generated, so rebuilding does
            // not accumulate GL buffer objects.
            CleanGLBuffers();

            var triangles = ComputeTriangles();
            var nbTriangles = triangles.Count;

            // 3 points by triangle.
            _verticesCount = nbTriangles * 3;

            // we don't use per triangle indexing,
            // but everything is a list of vertices,
            // 3 consecutive vertices forming a triangle.
            var idData = new uint[_verticesCount];
            var vertexData = new float[_verticesCount * 3];
            var normalData = new float[_verticesCount * 3];

            for (var i = 0; i < nbTriangles; i++)
            {
                var triangle = triangles[i];

                for (var j = 0; j < 3; j++)
                {
                    var idx = 3 * i + j;
                    // Indices are simply 0..n-1 because vertices are never shared between
                    // triangles.
                    idData[idx] = (uint) idx;

                    for (var k = 0; k < 3; k++)
                    {
                        vertexData[3 * idx + k] = triangle[j][k];
                        // Every vertex of a triangle gets the same face normal, so shading is flat
                        // per facet.
                        normalData[3 * idx + k] = triangle[3][k];
                    }
                }
            }

            // Write triangles to video memory
            _vertIdVbo = CreateBuffer(idData, sizeof(uint));
            _vertexVbo = CreateBuffer(vertexData, sizeof(float));
            _normalVbo = CreateBuffer(normalData, sizeof(float));
        }

        //! \brief Return computed triangles in an array.
        //! \return Triangles array: 3 consecutive points for a triangle,
        //! and the last one (index 3) is the normal of the triangle.
        private List<Vector3[]> ComputeTriangles()
        {
            // At threshold 0 or 1 an empty list is returned. UpdateTriangles then uploads
            // zero-length buffers and nothing is drawn.
            if (_isoLevel == 0 || _isoLevel == 1)
                return new List<Vector3[]>();

            // Isolevel is rescaled on [0, 65535]
            // (option images are always between 0 and 65535).
            var rescaledIsoLevel = _isoLevel * 65535;
            // For example, an IsoLevel of 0.5 becomes 32767.5, compared against raw ushort
            // samples.
            var triangles = new List<Vector3[]>();

            // Gate bounds are converted from world offsets to sample indices. Ceiling on the start
            // and floor on the end keep only samples inside the gate. For example, a begin of 2.5
            // with spacing 1 gives index 3, and an end of 7.9 gives 7.
            var minx = (int)Math.Ceiling(GatePosition.GatePositionXBeginVolume / _spacingX);
            var maxx = (int)Math.Floor(GatePosition.GatePositionXEndVolume / _spacingX);
            var miny = (int)Math.Ceiling(GatePosition.GatePositionYBeginVolume / _spacingY);
            var maxy = (int)Math.Floor(GatePosition.GatePositionYEndVolume / _spacingY);
            var minz = (int)Math.Ceiling(GatePosition.GatePositionZBeginVolume / _spacingZ);
            var maxz = (int)Math.Floor(GatePosition.GatePositionZEndVolume / _spacingZ);

            // A cell at index x also reads sample x+1, so the last cell processed reads up to
            // sample maxx-1.
            for (var z = minz; z < maxz - 1; z++)
            {
                for (var y = miny; y < maxy - 1; y++)
                {
                    for (var x = minx; x < maxx - 1; x++)
                    {
                        triangles.AddRange( 
                            Process(rescaledIsoLevel, x, y, z));
                    }
                }
            }

            return triangles;
        }


        /// <summary>
        /// Creates the triangles within a box
        /// </summary>
        /// <returns>The array of triangles.</returns>
        /// <param name="isolevel">Isolevel.</param>
        /// <param name="x">offset in the data space along the x dimension.</param>
        /// <param name="y">offset in the data space along the y dimension.</param>
        /// <param name="z">offset in the data space along the z dimension.</param>
        private List<Vector3[]> Process(float isolevel, int x, int y, int z)
        {
            var triangles = new List<Vector3[]>();
            /*----------------------------------------------
                 BOX INDEXING:
                  n3                    n2
                   o-----------1---------o
                  /|                    /|
                 11|                   9 |
                / 10                  / 5                             y
               /  |        0         /  |                             |
              o---------3-----------o   |                             |
              |n7 2        n6       | n5 6                            --->x
              |   |                 |   |                           /
              3   o-----------0-----|---o n4                       z
              |  /                  7  /
              | 8                   | 4
              |/                    |/
              o------------2--------o
             n0                      n1
           ----------------------------------------------*/
            
            // get data values in round cube (at the vertices of the cube)
            var val0 = GetDataValue(x, y+1, z);
            var val1 = GetDataValue(x+1, y+1, z);
            var val2 = GetDataValue(x+1, y, z);
            var val3 = GetDataValue(x, y, z);
            var val5 = GetDataValue(x, y+1, z+1);
            var val6 = GetDataValue(x+1, y+1, z+1);
            var val7 = GetDataValue(x+1, y, z+1);
            var val4 = GetDataValue(x, y, z+1);

            // Each bit records one corner above the threshold. The bit order must match the corner
            // numbering of MarchingCubesTables, which is why val4 takes bit 128 and val5 takes bit
            // 16, not their names' order.
            byte cubeIndex = 0;

            // determine the index into the edge table which
            // tells us which vertices are inside of the surface
            if (val0 > isolevel) cubeIndex |= 1;
            if (val1 > isolevel) cubeIndex |= 2;
            if (val2 > isolevel) cubeIndex |= 4;
            if (val3 > isolevel) cubeIndex |= 8;
            if (val5 > isolevel) cubeIndex |= 16;
            if (val6 > isolevel) cubeIndex |= 32;
            if (val7 > isolevel) cubeIndex |= 64;
            if (val4 > isolevel) cubeIndex |= 128;

            // Cube is entirely in/out of the surface: have not to process it.
            var edges = MarchingCubesTables.Edges[cubeIndex];
            // A zero edge mask means all eight corners lie on the same side of the threshold, so
            // no edge is crossed.
            if (edges == 0)
                return triangles;

            // get cube lower bound
            float sx = _boundingBox.Min.X + _spacingX * x;
            float sy = _boundingBox.Min.Y + _spacingY * y;
            float sz = _boundingBox.Min.Z + _spacingZ * z;
            // get cube upper bound
            float ex = _boundingBox.Min.X + _spacingX * (x + 1);
            float ey = _boundingBox.Min.Y + _spacingY * (y + 1);
            float ez = _boundingBox.Min.Z + _spacingZ * (z + 1);

            // get relative cube position in world space
            var p0 = new Vector3(sx, ey, sz);
            var p1 = new Vector3(ex, ey, sz);
            var p2 = new Vector3(ex, sy, sz);
            var p3 = new Vector3(sx, sy, sz);
            var p5 = new Vector3(sx, ey, ez);
            var p6 = new Vector3(ex, ey, ez);
            var p7 = new Vector3(ex, sy, ez);
            var p4 = new Vector3(sx, sy, ez);

            // Find the vertices where the surface intersects the cube
            var vertList = new Vector3[12];

            // Only edges flagged in the mask are interpolated. The other slots keep the default
            // zero vector.
            if ((edges & 1) > 0)
                vertList[0] = VertexInterp(isolevel, p0, p1, val0, val1);

            if ((edges & 2) > 0)
                vertList[1] = VertexInterp(isolevel, p1, p2, val1, val2);

            if ((edges & 4) > 0)
                vertList[2] = VertexInterp(isolevel, p2, p3, val2, val3);

            if ((edges & 8) > 0)
                vertList[3] = VertexInterp(isolevel, p3, p0, val3, val0);

            if ((edges & 16) > 0)
                vertList[4] = VertexInterp(isolevel, p5, p6, val5, val6);

            if ((edges & 32) > 0)
                vertList[5] = VertexInterp(isolevel, p6, p7, val6, val7);

            if ((edges & 64) > 0)
                vertList[6] = VertexInterp(isolevel, p7, p4, val7, val4);

            if ((edges & 128) > 0)
                vertList[7] = VertexInterp(isolevel, p4, p5, val4, val5);

            if ((edges & 256) > 0)
                vertList[8] = VertexInterp(isolevel, p0, p5, val0, val5);

            if ((edges & 512) > 0)
                vertList[9] = VertexInterp(isolevel, p1, p6, val1, val6);

            if ((edges & 1024) > 0)
                vertList[10] = VertexInterp(isolevel, p2, p7, val2, val7);

            if ((edges & 2048) > 0)
                vertList[11] = VertexInterp(isolevel, p3, p4, val3, val4);

            // Create the triangles with computed vertices
            for (int i = 0; MarchingCubesTables.Faces[cubeIndex, i] != -1; i += 3)
            {
                // Faces rows hold triples of edge indices, and the loop above stops at the -1
                // terminator.
                var a = vertList[MarchingCubesTables.Faces[cubeIndex, i]];
                var b = vertList[MarchingCubesTables.Faces[cubeIndex, i + 1]];
                var c = vertList[MarchingCubesTables.Faces[cubeIndex, i + 2]];

                var ab = b - a;
                var ac = c - a;

                var normal = Vector3.Cross(ab, ac);
                // Coincident or collinear points give a zero cross product. Normalizing it would
                // divide by zero, so such triangles are dropped.
                if (normal.Length == 0)
                    continue;
                normal.Normalize();

                // Index 3 carries the face normal. UpdateTriangles depends on this four-element
                // layout.
                triangles.Add(new[] { a, b, c, normal });
            }

            return triangles;
        }

        /// <summary>
        /// Retrieves the data value at image coordinates (x,y,z), allowing subclass volumes to have different behaviours.
        /// </summary>
        /// <returns>The data value.</returns>
        /// <param name="x">x coordinate.</param>
        /// <param name="y">y coordinate.</param>
        /// <param name="z">z coordinate.</param>
        protected virtual ushort GetDataValue(int x, int y, int z)
        {
            return _image.GetValue(x, y, z);
        }

        /// Interpolate the coordinates of a point between p1 and p2 as it would be on an isosurface
        /// for the given isolevel.
        private Vector3 VertexInterp(float isolevel, Vector3 p1, Vector3 p2, ushort v1, ushort v2)
        {
            // The ushort operands are promoted, and the float isolevel makes the division floating
            // point. For example, isolevel 100 between values 50 and 150 gives 0.5, the midpoint.
            // Equal values produce NaN or infinity, which fails the range test and falls back to
            // the origin.
            var coef = (isolevel - v1) / (v2 - v1);
            if (0 <= coef && coef <= 1)
                return p1 + coef * (p2 - p1);
            return new Vector3();
        }

        /// <summary>
        /// Create OpenGL buffer from given array.
        /// </summary>
        private int CreateBuffer<T>(T[] data, int elementSize)
            where T : struct
        {
            int result;
            GL.GenBuffers(1, out result);
            GL.BindBuffer(BufferTarget.ArrayBuffer, result);
            // The byte size is computed from elementSize, which must match the size of T for the
            // whole array to be sent.
            GL.BufferData(BufferTarget.ArrayBuffer, new IntPtr(data.Length * elementSize), data, BufferUsageHint.StaticDraw);

            int bufferLength;
            GL.GetBufferParameter(BufferTarget.ArrayBuffer, BufferParameterName.BufferSize, out bufferLength);

            // A size mismatch means the driver did not store the full array, so upload failure is
            // reported instead of drawing partial data.
            if (data.Length * elementSize != bufferLength)
                throw new Exception("data not uploaded correctly");

            return result;
        }

        /// <summary>
        /// Render the marching cubes triangles.
        /// </summary>
        private void RenderMarchingCubes()
        {
            // don't render on non-initialized buffers
            if (_vertIdVbo == -1 || _vertexVbo == -1 || _normalVbo == -1)
                return;

            // Lighting and color initialization
            GL.Enable(EnableCap.Lighting);
            // Two-sided lighting with culling off lights faces seen from either side of the
            // surface.
            GL.LightModel(LightModelParameter.LightModelTwoSide, 1.0f);
            GL.Disable(EnableCap.CullFace);
            GL.PolygonMode(MaterialFace.FrontAndBack, PolygonMode.Fill);
            GL.Enable(EnableCap.ColorMaterial);
            // With ColorMaterial enabled, the current color set below drives the ambient and
            // diffuse material.
            GL.ColorMaterial(MaterialFace.FrontAndBack, ColorMaterialParameter.AmbientAndDiffuse);
            GL.Enable(EnableCap.DepthTest);
            GL.Color4(CubesColor);

            // Bind normal buffer
            GL.EnableClientState(ArrayCap.NormalArray);
            GL.BindBuffer(BufferTarget.ArrayBuffer, _normalVbo);
            // A stride of 12 bytes is three tightly packed floats per normal, matching normalData.
            GL.NormalPointer(NormalPointerType.Float, 12, IntPtr.Zero);

            // Bind vertex position buffer
            GL.EnableClientState(ArrayCap.VertexArray);
            GL.BindBuffer(BufferTarget.ArrayBuffer, _vertexVbo);
            // The same three-float layout is used for positions as in vertexData.
            GL.VertexPointer(3, VertexPointerType.Float, 12, IntPtr.Zero);

            // Bind index buffer and render
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, _vertIdVbo);
            // The count is vertices, not triangles: three per triangle.
            GL.DrawElements(PrimitiveType.Triangles, _verticesCount,
                DrawElementsType.UnsignedInt, IntPtr.Zero);

            // Unbinding and disabling the client arrays keeps later fixed-function drawing from
            // reading these buffers.
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.DisableClientState(ArrayCap.VertexArray);
            GL.DisableClientState(ArrayCap.NormalArray);
        }
    }
}
