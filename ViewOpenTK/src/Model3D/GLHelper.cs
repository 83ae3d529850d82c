/*
 * Creates an OpenGL buffer object, uploads an array to it as static draw data, and reads the
 * buffer size back to check that the expected number of bytes arrived.
 */
using System;
using OpenTK.Graphics.OpenGL;

namespace ViewOpenTK.Model3D
{
    public static class GLHelper
    {
        public static int CreateBuffer<T>(BufferTarget bufferTarget, T[] data, int elementSize, string name) where T : struct
        {
            int _vbo;
            // Create an empty VBO
            GL.GenBuffers(1, out _vbo);

            // bind VBO and send data
            GL.BindBuffer(bufferTarget, _vbo);
            GL.BufferData(bufferTarget, new IntPtr(data.Length * elementSize), data, BufferUsageHint.StaticDraw);

            int data_size;
            GL.GetBufferParameter(bufferTarget, BufferParameterName.BufferSize, out data_size);
            // elementSize must match the size of T: six floats with elementSize 4 must give 24
            // bytes, otherwise the exception names the buffer.
            if (data.Length * elementSize != data_size)
                throw new ApplicationException(name + " data not uploaded correctly");

            // The new buffer is still bound to bufferTarget when this returns.
            return _vbo;
        }
    }
}
