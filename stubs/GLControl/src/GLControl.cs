// Stand-in for OpenTK.GLControl (not served): a WinForms control with a GL context, working on
// Mono's WinForms. The context belongs to a hidden window kept at the control's size; SwapBuffers
// copies the drawn frame into the control.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace OpenTK
{
    public class GLControl : UserControl
    {
        private readonly GraphicsMode _mode;
        private GameWindow _window;
        private bool _vsync;

        public GLControl(GraphicsMode mode)
        {
            _mode = mode;
            SetStyle(ControlStyles.Opaque | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
        }

        public bool VSync
        {
            get { return _vsync; }
            set
            {
                _vsync = value;
                if (_window != null) _window.VSync = value ? VSyncMode.On : VSyncMode.Off;
            }
        }

        public void MakeCurrent()
        {
            int width = Math.Max(1, ClientSize.Width);
            int height = Math.Max(1, ClientSize.Height);
            if (_window == null)
            {
                _window = new GameWindow(width, height, _mode, Name ?? "GLControl");
                VSync = _vsync;
            }
            else if (_window.ClientSize != new Size(width, height))
            {
                _window.ClientSize = new Size(width, height);
            }
            _window.MakeCurrent();
        }

        /// <summary>
        /// Shows the frame drawn since the last swap in the control.
        /// </summary>
        public void SwapBuffers()
        {
            if (_window == null) return;

            int width = Math.Max(1, ClientSize.Width);
            int height = Math.Max(1, ClientSize.Height);
            using (var bmp = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                BitmapData data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                GL.ReadPixels(0, 0, width, height, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0);
                bmp.UnlockBits(data);
                bmp.RotateFlip(RotateFlipType.RotateNoneFlipY);
                if (IsHandleCreated)
                {
                    using (var g = CreateGraphics())
                    {
                        g.DrawImageUnscaled(bmp, 0, 0);
                    }
                }
            }
            _window.SwapBuffers();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _window != null)
            {
                _window.Dispose();
                _window = null;
            }
            base.Dispose(disposing);
        }
    }
}
