using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using OpenTK.Graphics.OpenGL;

namespace ViewOpenTK
{
    public class OffscreenRenderer
    {
        public OffscreenRenderer()
        {

        }
        FrameBuffer.FrameBufferHandler framebufferHandler = new FrameBuffer.FrameBufferHandler();
        
        // make sure the standard value is smaller than the minimum you would set.
        int _Width = 100;
        int _Height = 100;

        public void SetBitmapSize(int width, int height)
        {
            _Width = width;
            _Height = height;
        }


        protected void RenderToFbo(Action method)
        {
            framebufferHandler.Prepare(new Size(_Width,_Height));

            // Solves render problem - setup here specially only for offscreen
            GL.MatrixMode(MatrixMode.Projection);
            GL.LoadIdentity();
            // flipping the y orientation due to Y going up but y being negative vertically in opengl view
            // instead of inverting y in the view model matrix. this solves an opengl/fbo problem (y is negative in ortho)
            float xh = _Width / 2f;
            float yh = _Height / 2f;
            // The near and far values are swapped to flip the orientation inside the FBO; the
            // result is flipped back after reading.
            GL.Ortho(-xh, +xh, -yh, +yh, 1000, -1000);

            GL.Viewport(0, 0, _Width, _Height);

            method();
        }
        protected void RenderToFboFinish()
        {
            // Pops a matrix that RenderToFbo never pushed, so the callback must leave one pushed.
            GL.PopMatrix();
            framebufferHandler.SwapBuffers();
        }


        public Bitmap Render(Action method)
        {
            try {

                Bitmap bmp2save = new Bitmap(_Width, _Height);

                // Bitmap memory stays locked while the rendering runs, and ReadPixels writes
                // straight into Scan0.
                BitmapData data = bmp2save.LockBits(new Rectangle(new Point(), bmp2save.Size), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                RenderToFbo(method);

                // Bgra with unsigned bytes matches the memory layout of Format32bppArgb.
                GL.ReadPixels(0, 0, _Width, _Height
                   , OpenTK.Graphics.OpenGL.PixelFormat.Bgra, OpenTK.Graphics.OpenGL.PixelType.UnsignedByte,
                    data.Scan0);

                RenderToFboFinish();

                bmp2save.UnlockBits(data);
                //bitmap has to be flipped her, to avoid more calculations in glsl
                bmp2save.RotateFlip(RotateFlipType.Rotate180FlipX);
                return bmp2save;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
                // On a failure the bitmap stays locked and is not disposed; callers receive null.
                return null;
            }
        }

        public byte[] RenderColors(Action method, out int width, out int height)
        {
            width = _Width;
            height = _Height;
            try
            {
                RenderToFbo(method);
                // Four bytes per pixel, BGRA, rows ordered bottom-up until ColorsFlipY reverses
                // them.
                byte[] buffer = new byte[width * height * 4];
                GL.ReadPixels<byte>(0, 0, _Width, _Height
                   , OpenTK.Graphics.OpenGL.PixelFormat.Bgra, OpenTK.Graphics.OpenGL.PixelType.UnsignedByte,
                   buffer);

                RenderToFboFinish();
                ColorsFlipY(buffer, width, height);
                return buffer;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Flip a bitmap the slow way
        /// since we have to loop over each pixel anyways for the color coding step
        /// The speed impact should be small...
        /// </summary>
        protected void ColorsFlipY(byte[] buffer, int width, int height)
        {
            // For an odd height the middle row stays in place.
            int yMax = height / 2;
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < yMax; j++)
                {
                    int index = (j * width + i) * 4; // oben
                    int index2 = ((height - j - 1) * width + i) * 4; // unten
                    for (int z = 0; z < 4; z++)
                    {
                        byte t = buffer[index + z];
                        buffer[index + z] = buffer[index2 + z];
                        buffer[index2 + z] = t;
                    }
                }
            }
        }


    }
}
