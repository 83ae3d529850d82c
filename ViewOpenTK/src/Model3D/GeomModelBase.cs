/*
 * Serves as the shared base for models made of triangles. InitVertexArray flattens a triangle list
 * into per-vertex positions, per-vertex face normals and a sequential index array. CreateBuffers
 * uploads the three arrays, and RenderModel passes control to the subclass's RenderGeomModel only
 * when all three buffers exist. The colour is mirrored into a four-float diffuse array that
 * subclasses pass to GL.Material.
 */
using System.Collections.Generic;
using System.Drawing;
using MathLib;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace ViewOpenTK.Model3D
{
    public abstract class GeomModelBase : ModelBase
    {
        #region Fields
        protected int _indexVbo = -1;
        protected int _vertexVbo = -1;
        protected int _normalVbo = -1;

        protected int[] _indices;
        protected float[] _verticesData;
        protected float[] _normalsData;

        /// <summary>
        /// RGBA diffuse colour scaled to the 0..1 range that GL.Material expects.
        /// </summary>
        protected readonly float[] _frontDiffuse = new float[] { 1f, 1f, 1f, 1f };
        #endregion

        #region Constructor
        public GeomModelBase()
        {
            // This writes the field directly, so _frontDiffuse keeps its initial white until the
            // setter runs with a different colour.
            this._Color = Color.Lime;
        }
        #endregion

        #region Properties
        public override Color Color
        {
            get
            {
                return _Color;
            }
            set
            {
                if (value == _Color)
                    return;

                _Color = value;
                // Each channel is divided by 255: Gold (255, 215, 0, 255) becomes about (1, 0.84,
                // 0, 1).
                _frontDiffuse[0] = value.R / 255.0f;
                _frontDiffuse[1] = value.G / 255.0f;
                _frontDiffuse[2] = value.B / 255.0f;
                _frontDiffuse[3] = value.A / 255.0f;
            }
        }
        #endregion

        #region Overridden methods
        public override void Clean()
        {
            List<int> buffers = new List<int>();
            if (_indexVbo >= 0) buffers.Add(_indexVbo);
            if (_vertexVbo >= 0) buffers.Add(_vertexVbo);
            if (_normalVbo >= 0) buffers.Add(_normalVbo);

            if (buffers.Count > 0)
            {
                foreach (int buffer in buffers)
                {
                    // A copy is needed because the foreach variable cannot be passed by ref.
                    int t = buffer;
                    GL.DeleteBuffers(1, ref t);
                }
            }

            _indexVbo = -1;
            _vertexVbo = -1;
            _normalVbo = -1;
            // Clearing the flag makes the next Render call Init again, which re-uploads all three
            // arrays.
            _isInitiated = false;
        }
        #endregion

        protected void InitVertexArray(List<Triangle> facets)
        {
            // No vertices are shared: every triangle gets three vertices of its own, each carrying
            // the triangle's normal, so shading is flat per face.
            int triCount = facets.Count;
            _indices = new int[3 * triCount];
            _verticesData = new float[triCount * 3 * 3];
            _normalsData = new float[triCount * 3 * 3];

            for (int i = 0; i < triCount; ++i)
            {
                Triangle t = facets[i];

                for (int j = 0; j < 3; ++j)
                {
                    _indices[3 * i + j] = 3 * i + j;

                    for (int k = 0; k < 3; ++k)
                    {
                        // Vertex j of triangle i has index 3i+j and its floats start at 3(3i+j):
                        // for triangle 1, vertex 2 is index 5 with floats 15 to 17.
                        _verticesData[3 * (3 * i + j) + k] = (float)t.Vertices[j][k];
                        _normalsData[3 * (3 * i + j) + k] = (float)t.Normal[k];
                    }
                }
            }

        }

        #region Overriden members

        protected override void CreateBuffers()
        {
            _indexVbo = GLHelper.CreateBuffer<int>(BufferTarget.ElementArrayBuffer, _indices, sizeof(int), "Element");
            _vertexVbo = GLHelper.CreateBuffer<float>(BufferTarget.ArrayBuffer, _verticesData, sizeof(float), "Vertex");
            _normalVbo = GLHelper.CreateBuffer<float>(BufferTarget.ArrayBuffer, _normalsData, sizeof(float), "Normal");
        }

        protected override void RenderModel()
        {
            // A model that was never initialised or has been cleaned draws nothing.
            if (_vertexVbo == -1 || _indexVbo == -1 || _normalVbo == -1)
                return;

            RenderGeomModel();
        }

        protected abstract void RenderGeomModel();
        #endregion
    }
}
