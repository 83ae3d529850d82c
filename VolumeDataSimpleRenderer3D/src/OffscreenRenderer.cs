using System;
using System.Diagnostics;
using System.Drawing;
using OpenTK.Graphics.OpenGL;

namespace VolumeDataSimpleRenderer3D
{
    /// <summary>
    /// Draws into an off-screen frame buffer and reads the colours back. Unlike the scene
    /// renderer of ViewOpenTK, the callers set the viewport, clear and apply the camera matrices
    /// themselves between SetBitmapSize and RenderToColors, so the frame buffer is bound already
    /// in SetBitmapSize.
    /// </summary>
    public class OffscreenRenderer
    {
        FrameBuffer.FrameBufferHandler framebufferHandler = new FrameBuffer.FrameBufferHandler();

        int _Width = 100;
        int _Height = 100;

        public void SetBitmapSize(int width, int height)
        {
            _Width = width;
            _Height = height;
            framebufferHandler.Prepare(new Size(_Width, _Height));
        }

        /// <summary>
        /// Runs the drawing and returns the pixels, four bytes (BGRA) each, rows bottom-up as GL
        /// gives them, or top-down when flipY is set.
        /// </summary>
        public byte[] RenderToColors(Action method, out int width, out int height, bool flipY)
        {
            width = _Width;
            height = _Height;
            try
            {
                method();
                byte[] buffer = new byte[width * height * 4];
                GL.ReadPixels<byte>(0, 0, _Width, _Height, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, buffer);
                framebufferHandler.SwapBuffers();
                if (flipY)
                {
                    int stride = width * 4;
                    byte[] row = new byte[stride];
                    for (int j = 0; j < height / 2; j++)
                    {
                        Buffer.BlockCopy(buffer, j * stride, row, 0, stride);
                        Buffer.BlockCopy(buffer, (height - j - 1) * stride, buffer, j * stride, stride);
                        Buffer.BlockCopy(row, 0, buffer, (height - j - 1) * stride, stride);
                    }
                }
                return buffer;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
                return null;
            }
        }
    }
}
