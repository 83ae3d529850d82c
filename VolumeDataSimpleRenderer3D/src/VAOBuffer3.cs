/*
 * Keeps CPU-side mesh arrays together with one GPU buffer per attribute and drives fixed-function
 * drawing from them. Callers size the arrays through the constructor or ResetCapacity, fill them,
 * then call Init, which uploads each non-empty array once; later edits reach the GPU only through
 * Init(true). To draw, the Apply*Pointer methods bind a buffer and describe its layout at offset
 * zero, then DrawElements or DrawArrays issues the call. ClearBuffers and Dispose delete the GPU
 * buffers but keep the arrays, so a later Init can upload them again.
 */
using System;

using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace VolumeDataSimpleRenderer3D
{
    public class VAOBuffer3
    {
        /// <summary>
        /// Set after an upload so repeated Init calls do nothing; only ClearBuffers resets it.
        /// </summary>
        private bool _isInitiated = false;

        public uint[] Indices { get; protected set; }

        /// <summary>
        /// Vertices and TexCoords are not uploaded by Init; only the flat VerticesData, NormalsData
        /// and TexCoordsData arrays reach the GPU.
        /// </summary>
        public Vector3[] Vertices { get; protected set; }

        /// <summary>
        /// Each uint holds one color as four bytes, read by GL.ColorPointer with a 4-byte stride.
        /// </summary>
        public uint[] Colors { get; protected set; }

        public uint[] SecondColors { get; protected set; }

        public Vector3[] TexCoords { get; protected set; }

        public float[] VerticesData { get; protected set; }

        public float[] NormalsData { get; protected set; }

        public float[] TexCoordsData { get; protected set; }

        public BufferObject IndexBuffer { get; }

        public BufferObject VertexBuffer { get;  }

        public BufferObject ColorBuffer { get; }

        public BufferObject SecondColorBuffer { get; }

        public BufferObject NormalBuffer { get; }

        public BufferObject TextureBuffer { get; }

        /// <summary>
        /// No GL call happens here, so a context is needed only from Init onward.
        /// </summary>
        public VAOBuffer3 (uint capacity)
        {
            ResetCapacity (capacity);

            VertexBuffer = new BufferObject(BufferTarget.ArrayBuffer);
            ColorBuffer = new BufferObject(BufferTarget.ArrayBuffer);
            SecondColorBuffer = new BufferObject(BufferTarget.ArrayBuffer);
            NormalBuffer = new BufferObject(BufferTarget.ArrayBuffer);
            TextureBuffer = new BufferObject(BufferTarget.ArrayBuffer);
            IndexBuffer = new BufferObject(BufferTarget.ElementArrayBuffer);
        }

        /// <summary>
        /// Replaces every array with a zeroed one of the new size; the flat arrays get three floats
        /// per vertex, so capacity 100 gives 300 floats. The GPU buffers keep their old contents
        /// until Init(true).
        /// </summary>
        public void ResetCapacity (uint capacity)
        {
            Indices = new uint[capacity];
            Vertices = new Vector3[capacity];
            Colors = new uint[capacity];
            SecondColors = new uint[capacity];
            TexCoords = new Vector3[capacity];
            VerticesData = new float[capacity * 3];
            NormalsData = new float[capacity * 3];
            TexCoordsData = new float[capacity * 3];
        }

        public void ResetIndicesCapacity (uint capacity)
        {
            // DrawElements takes its count from this array, so after resizing, Init(true) keeps
            // the uploaded indices the same length.
            Indices = new uint[capacity];
        }

        public void ClearBuffers ()
        {
            IndexBuffer.Delete ();
            VertexBuffer.Delete ();
            ColorBuffer.Delete ();
            SecondColorBuffer.Delete ();
            NormalBuffer.Delete ();
            TextureBuffer.Delete ();
            _isInitiated = false;
        }

        public void Dispose ()
        {
            ClearBuffers ();
        }

        public void Init (bool force = false)
        {
            if (force) {
                ClearBuffers ();
            }
            
            if (_isInitiated) {
                return;
            }

            // Empty arrays are skipped and their buffer stays uncreated, so the matching Apply or
            // Draw method returns without effect; with capacity 0 nothing is uploaded.
            if (Indices.Length != 0)
                IndexBuffer.SetBufferData (Indices.Length * sizeof(uint), Indices);

            if (VerticesData.Length != 0)
                VertexBuffer.SetBufferData (VerticesData.Length * sizeof(float), VerticesData);

            if (NormalsData.Length != 0)
                NormalBuffer.SetBufferData (NormalsData.Length * sizeof(float), NormalsData);

            if (Colors.Length != 0)
                ColorBuffer.SetBufferData (Colors.Length * sizeof(uint), Colors);

            if (SecondColors.Length != 0)
                SecondColorBuffer.SetBufferData (SecondColors.Length * sizeof(uint), SecondColors);

            if (TexCoordsData.Length != 0)
                TextureBuffer.SetBufferData (TexCoordsData.Length * sizeof(float), TexCoordsData);

            // Set even when some arrays were empty, so those stay unuploaded until Init(true).
            _isInitiated = true;
        }

        public void ApplyColorPointer ()
        {
            if (!ColorBuffer.IsCreated ()) {
                return;
            }
            ColorBuffer.Bind ();
            // Pointer calls only describe the bound buffer's layout; the matching client array
            // must be enabled for GL to read it.
            GL.ColorPointer (4, ColorPointerType.UnsignedByte, sizeof(uint), IntPtr.Zero);
        }

        public void ApplySecondColorPointer ()
        {
            if (!SecondColorBuffer.IsCreated ()) {
                return;
            }
            SecondColorBuffer.Bind ();
            // Uses the same primary color array as ApplyColorPointer, so whichever of the two runs
            // last supplies the colors.
            GL.ColorPointer (4, ColorPointerType.UnsignedByte, sizeof(uint), IntPtr.Zero);
        }

        public void ApplyVertexPointer ()
        {
            if (!VertexBuffer.IsCreated ()) {
                return;
            }
            VertexBuffer.Bind ();
            GL.VertexPointer (3, VertexPointerType.Float, sizeof(float) * 3, IntPtr.Zero);
        }

        public void ApplyNormalPointer ()
        {
            if (!NormalBuffer.IsCreated ()) {
                return;
            }
            NormalBuffer.Bind ();
            GL.NormalPointer (NormalPointerType.Float, sizeof(float) * 3, IntPtr.Zero);
        }

        public void ApplyTexCoordPointer ()
        {
            if (!TextureBuffer.IsCreated ()) {
                return;
            }
            TextureBuffer.Bind ();
            GL.TexCoordPointer (3, TexCoordPointerType.Float, sizeof(float) * 3, IntPtr.Zero);
        }

        public void DrawElements (PrimitiveType renderMode = PrimitiveType.Triangles)
        {
            if (!IndexBuffer.IsCreated ()) {
                return;
            }
            IndexBuffer.Bind ();
            // The count comes from the CPU index array, which has to match what was uploaded.
            GL.DrawElements (renderMode, Indices.Length, DrawElementsType.UnsignedInt, IntPtr.Zero);
        }

        public void DrawArrays (PrimitiveType renderMode = PrimitiveType.Triangles)
        {
            if (!VertexBuffer.IsCreated ()) {
                return;
            }
            VertexBuffer.Bind ();
            // Three floats per vertex: 300 floats draw 100 vertices.
            GL.DrawArrays (renderMode, 0, VerticesData.Length / 3);
        }
    }
}
