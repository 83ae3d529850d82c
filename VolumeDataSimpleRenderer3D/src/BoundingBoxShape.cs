/*
 * Draws a box's outline with the fixed-function pipeline: the constructor uploads the eight
 * corners and six faces into two GPU buffers once, Render draws them as wireframe quads, and
 * Dispose frees both buffers. A current GL context is needed when the constructor and Dispose run,
 * since both call into GL through BufferObject.
 */
using System;

using OpenTK;
using OpenTK.Graphics.OpenGL;

using Color = OpenTK.Graphics.Color4;
namespace VolumeDataSimpleRenderer3D
{
    public class BoundingBoxShape
    {
        private BufferObject _vertexBuffer;
        private BufferObject _indexBuffer;
        /// <summary>
        /// Six faces of four corners each; this count must match the length of the index array
        /// built in the constructor.
        /// </summary>
        private int indicesCount = 24;

        public Color BoundingBoxColor {get;set;} = Color.Red;
        public float BorderWidth {get;set;} = 1f;

        public BoundingBoxShape (BoundingBox bb)
        {
            float minx = (float)bb.Min.X;
            float miny = (float)bb.Min.Y;
            float minz = (float)bb.Min.Z;
            float maxx = (float)bb.Max.X;
            float maxy = (float)bb.Max.Y;
            float maxz = (float)bb.Max.Z;

            // Corners 0-3 lie on the max-Z face and 4-7 on the min-Z face, each set starting at
            // min-X, min-Y and going counter-clockwise when seen from +Z.
            Vector3[] vertices = new[] {
                new Vector3 (minx, miny, maxz), new Vector3 (maxx, miny, maxz), new Vector3 (maxx, maxy, maxz), new Vector3 (minx, maxy, maxz),
                new Vector3 (minx, miny, minz), new Vector3 (maxx, miny, minz), new Vector3 (maxx, maxy, minz), new Vector3 (minx, maxy, minz),
            };
            // Flattened to x,y,z triples, so corner i occupies floats 3i to 3i+2, 24 floats in
            // total.
            float[] verticesData = new float[3 * vertices.Length];
            for (int i = 0; i < vertices.Length; i++) {
                for (int j = 0; j < 3; j++) {
                    verticesData [3 * i + j] = (float)vertices [i] [j];
                }
            }
            _vertexBuffer = new BufferObject (BufferTarget.ArrayBuffer);
            _vertexBuffer.SetBufferData (verticesData.Length * sizeof(float), verticesData);

            uint[] indices = new uint[] {
                0, 1, 2, 3,
                1, 5, 6, 2,
                5, 4, 7, 6,
                4, 0, 3, 7,
                3, 2, 6, 7,
                4, 5, 1, 0
            };
            _indexBuffer = new BufferObject (BufferTarget.ElementArrayBuffer);
            _indexBuffer.SetBufferData (indices.Length * sizeof(float), indices);
        }

        public void Dispose ()
        {
            _vertexBuffer.Delete ();
            _indexBuffer.Delete ();
        }

        public void Render ()
        {
            // Dispose resets both ids, so rendering a disposed shape draws nothing instead of
            // using deleted buffers.
            if (!_vertexBuffer.IsCreated() || !_indexBuffer.IsCreated ()) {
                return;
            }

            _vertexBuffer.Bind ();
            _indexBuffer.Bind ();

            GL.Disable (EnableCap.Lighting);
            // Line polygon mode turns the quads into their edges, and with lighting off the plain
            // GL.Color4 value is what colors them.
            GL.PolygonMode (MaterialFace.FrontAndBack, PolygonMode.Line);
            GL.LineWidth (BorderWidth);
            GL.Color4 (BoundingBoxColor);
            GL.EnableClientState (ArrayCap.VertexArray);
            GL.VertexPointer (3, VertexPointerType.Float, sizeof(float) * 3, IntPtr.Zero);
            GL.DrawElements (PrimitiveType.Quads, indicesCount, DrawElementsType.UnsignedInt, IntPtr.Zero);

            GL.DisableClientState (ArrayCap.VertexArray);
            // Restores fixed values (width 1, lighting on, fill mode) rather than whatever was set
            // before, and leaves both buffers bound.
            GL.LineWidth (1f);
            GL.Enable (EnableCap.Lighting);
            GL.PolygonMode (MaterialFace.FrontAndBack, PolygonMode.Fill);
        }
    }
}
