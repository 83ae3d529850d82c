/*
 * Wraps one OpenGL buffer name with lazy creation: the id stays -1 until SetBufferData calls
 * Create, and Delete returns it to -1 so the same object can be filled again later. Bind does
 * nothing while no buffer exists, and SetBufferData leaves the target unbound after checking the
 * uploaded size.
 */
using System;

using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace VolumeDataSimpleRenderer3D
{
    public class BufferObject
    {
        /// <summary>
        /// -1 marks that no GL buffer exists yet; every other method tests this through IsCreated.
        /// </summary>
        int _id;

        public BufferTarget Target { get; set; }

        public BufferUsageHint Usage { get; set; }

        public BufferObject (BufferTarget target = BufferTarget.ArrayBuffer,
                              BufferUsageHint usage = BufferUsageHint.StaticDraw)
        {
            _id = -1;
            Target = target;
            Usage = usage;
        }

        public bool IsCreated ()
        {
            return _id != -1;
        }

        public void Create ()
        {
            if (IsCreated ()) {
                return;
            }
            GL.GenBuffers (1, out _id);
        }

        public void Delete ()
        {
            if (!IsCreated ()) {
                return;
            }
            // Unbinds first so Target is left with no binding once the name is deleted.
            UnBind ();
            GL.DeleteBuffers (1, ref _id);
            _id = -1;
        }

        public void Bind ()
        {
            if (!IsCreated ()) {
                return;
            }
            GL.BindBuffer (Target, _id);
        }

        public void UnBind ()
        {
            // Binding 0 detaches any buffer from Target, whichever buffer that happens to be.
            GL.BindBuffer (Target, 0);
        }

        public void SetBufferData (int dataSize, uint[] data)
        {
            Create ();
            Bind ();

            // dataSize is a byte count, not an element count: 24 uints must be passed as 96.
            GL.BufferData (Target, new IntPtr (dataSize), data, Usage);

            // Check data correctly transferred.
            // The function glGetBufferParameter returns the size of the buffer object, in basic machine units.
            int size;
            GL.GetBufferParameter (Target, BufferParameterName.BufferSize, out size);
            // A mismatch throws before UnBind runs, so the buffer stays created and bound.
            if (dataSize != size) {
                throw new ApplicationException ("Buffer data not uploaded correctly");
            }
            UnBind ();
        }

        public void SetBufferData (int dataSize, float[] data)
        {
            Create ();
            Bind ();

            // Same steps as the uint overload; for 24 floats dataSize is 96.
            GL.BufferData (Target, new IntPtr (dataSize), data, Usage);

            // Check data correctly transferred.
            // The function glGetBufferParameter returns the size of the buffer object, in basic machine units.
            int size;
            GL.GetBufferParameter (Target, BufferParameterName.BufferSize, out size);
            if (dataSize != size) {
                throw new ApplicationException ("Buffer data not uploaded correctly");
            }
            UnBind ();
        }
    }
}
