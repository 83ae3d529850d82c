/*
 * Wraps one GL buffer handle and its element count. It creates the buffer, overwrites its start,
 * binds it to a shader binding point, reads elements back and deletes it. Each method issues GL
 * calls, so it must run on the thread whose context is current, as ProcessingHandlerBase does
 * through its worker. Every method except EnableBinding leaves the storage buffer target unbound.
 */
using System;
using System.Runtime.InteropServices;
using OpenTK.Graphics.OpenGL;

namespace ShaderCommonLibrary
{
    /// <summary>
    /// A shader storage buffer of floats or ints, bound to a binding point of the compute shaders.
    /// New buffers are filled with zeros.
    /// </summary>
    public class StorageBufferObject : IDisposable
    {
        /// <summary>
        /// Zero after Dispose.
        /// </summary>
        private int _handle;

        /// <summary>
        /// Number of elements
        /// </summary>
        public int Length { get; private set; }

        /// <summary>
        /// Length counts elements, not bytes, whatever the element type.
        /// </summary>
        protected StorageBufferObject(int handle, int length)
        {
            _handle = handle;
            Length = length;
        }

        private static StorageBufferObject Create<T>(T[] data, BufferUsageHint hint) where T : struct
        {
            int handle = GL.GenBuffer();
            GL.BindBuffer(BufferTarget.ShaderStorageBuffer, handle);
            // The size is given in bytes: for example 1000 floats take 1000 * 4 = 4000 bytes.
            GL.BufferData(BufferTarget.ShaderStorageBuffer, data.Length * Marshal.SizeOf(typeof(T)), data, hint);
            // Unbinding leaves later buffer calls unaffected by this buffer.
            GL.BindBuffer(BufferTarget.ShaderStorageBuffer, 0);

            return new StorageBufferObject(handle, data.Length);
        }

        public static StorageBufferObject CreateFloat(int length)
        {
            // DynamicCopy hints that shaders write the buffer repeatedly and it is read back.
            return Create(new float[length], BufferUsageHint.DynamicCopy);
        }

        public static StorageBufferObject CreateInt(int length)
        {
            return Create(new int[length], BufferUsageHint.DynamicCopy);
        }

        public static StorageBufferObject CreateConstantFloat(float[] data)
        {
            // StaticDraw hints that the contents are uploaded once and only read by the shaders.
            return Create(data, BufferUsageHint.StaticDraw);
        }

        public static StorageBufferObject CreateConstantInt(int[] data)
        {
            return Create(data, BufferUsageHint.StaticDraw);
        }

        /// <summary>
        /// Writes data from the start of the buffer.
        /// </summary>
        public void Update<T>(T[] data) where T : struct
        {
            GL.BindBuffer(BufferTarget.ShaderStorageBuffer, _handle);
            // Only the first data.Length elements change; the rest of the buffer keeps its
            // contents.
            GL.BufferSubData(BufferTarget.ShaderStorageBuffer, IntPtr.Zero, data.Length * Marshal.SizeOf(typeof(T)), data);
            GL.BindBuffer(BufferTarget.ShaderStorageBuffer, 0);
        }

        public void EnableBinding(int index)
        {
            // Links the buffer to the binding index the shader declares for it, independent of the
            // unbind calls elsewhere.
            GL.BindBufferBase(BufferRangeTarget.ShaderStorageBuffer, index, _handle);
        }

        /// <summary>
        /// Releases the buffer from the storage buffer target; the buffer itself stays.
        /// </summary>
        public void Disable()
        {
            GL.BindBuffer(BufferTarget.ShaderStorageBuffer, 0);
        }

        /// <summary>
        /// Reads count elements from offset; a negative count reads to the end.
        /// </summary>
        public float[] ReadFloats(int offset = 0, int count = -1)
        {
            return Read<float>(offset, count);
        }

        public int[] ReadInts(int offset = 0, int count = -1)
        {
            return Read<int>(offset, count);
        }

        private T[] Read<T>(int offset, int count) where T : struct
        {
            // For example, Length 100 and offset 40 give count 60, read from byte 160 as 240 bytes
            // of floats.
            if (count < 0)
            {
                count = Length - offset;
            }

            int size = Marshal.SizeOf(typeof(T));
            T[] data = new T[count];

            // Makes writes by earlier shader dispatches visible to the GetBufferSubData read
            // below.
            GL.MemoryBarrier(MemoryBarrierFlags.BufferUpdateBarrierBit);
            GL.BindBuffer(BufferTarget.ShaderStorageBuffer, _handle);
            GL.GetBufferSubData(BufferTarget.ShaderStorageBuffer, new IntPtr(offset * size), count * size, data);
            GL.BindBuffer(BufferTarget.ShaderStorageBuffer, 0);

            return data;
        }

        public void Dispose()
        {
            // The zero check makes a repeated Dispose do nothing.
            if (_handle != 0)
            {
                GL.DeleteBuffer(_handle);
                _handle = 0;
            }
        }
    }
}
