using System;
using System.Drawing;
using System.Runtime.InteropServices;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using OpenTK.Platform;

namespace FrameBuffer
{
    /// <summary>
    /// Off-screen drawing target of the renderers: one hidden window per thread gives the GL
    /// context that all handlers made on that thread share (each rendering engine draws on its own
    /// thread; models, textures and shaders made by one of its renderers can be drawn by any), and
    /// each handler owns a frame buffer object with a colour and a depth/stencil buffer of the size
    /// asked for in Prepare. A handler is used on the thread that made it.
    /// </summary>
    public class FrameBufferHandler
    {
        [ThreadStatic]
        private static GraphicsContext _threadContext;
        [ThreadStatic]
        private static IWindowInfo _threadWindowInfo;

        private readonly GraphicsContext _context;
        private readonly IWindowInfo _windowInfo;

        private int _frameBuffer = -1;
        private int _colorBuffer = -1;
        private int _depthBuffer = -1;
        private Size _size = Size.Empty;

        /// <summary>
        /// Makes the thread's context current, so the caller may set GL state right after.
        /// </summary>
        public FrameBufferHandler()
        {
            if (_threadContext == null)
            {
                CreateContext();
            }
            _context = _threadContext;
            _windowInfo = _threadWindowInfo;
            MakeContextCurrent();
        }

        /// <summary>
        /// On X11 the hidden window is a plain X window that is never mapped; elsewhere it is a
        /// native window that is never shown.
        /// </summary>
        private static void CreateContext()
        {
            var mode = new GraphicsMode(new ColorFormat(32), 24, 8);
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                IntPtr display = XOpenDisplay(IntPtr.Zero);
                if (display == IntPtr.Zero)
                {
                    throw new InvalidOperationException("No X display for the off-screen context");
                }
                int screen = XDefaultScreen(display);
                IntPtr root = XRootWindow(display, screen);
                IntPtr window = XCreateSimpleWindow(display, root, 0, 0, 16, 16, 0, UIntPtr.Zero, UIntPtr.Zero);
                _threadWindowInfo = Utilities.CreateX11WindowInfo(display, screen, window, root, IntPtr.Zero);
            }
            else
            {
                _threadWindowInfo = new NativeWindow(16, 16, "FrameBuffer", GameWindowFlags.Default, mode, DisplayDevice.Default).WindowInfo;
            }
            _threadContext = new GraphicsContext(mode, _threadWindowInfo);
            _threadContext.MakeCurrent(_threadWindowInfo);
            _threadContext.LoadAll();
        }

        private void MakeContextCurrent()
        {
            if (GraphicsContext.CurrentContext != _context)
            {
                _context.MakeCurrent(_windowInfo);
            }
        }

        [DllImport("libX11")]
        private static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11")]
        private static extern int XDefaultScreen(IntPtr display);
        [DllImport("libX11")]
        private static extern IntPtr XRootWindow(IntPtr display, int screen);
        [DllImport("libX11")]
        private static extern IntPtr XCreateSimpleWindow(IntPtr display, IntPtr parent, int x, int y, uint width, uint height, uint borderWidth, UIntPtr border, UIntPtr background);

        /// <summary>
        /// Binds this handler's frame buffer, (re)created when the size changes, so the drawing
        /// and reading that follow go to it.
        /// </summary>
        public void Prepare(Size size)
        {
            MakeContextCurrent();

            if (size != _size || _frameBuffer == -1)
            {
                Delete();
                _size = size;

                _frameBuffer = GL.GenFramebuffer();
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, _frameBuffer);

                _colorBuffer = GL.GenRenderbuffer();
                GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, _colorBuffer);
                GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferStorage.Rgba8, size.Width, size.Height);
                GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0, RenderbufferTarget.Renderbuffer, _colorBuffer);

                _depthBuffer = GL.GenRenderbuffer();
                GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, _depthBuffer);
                GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferStorage.Depth24Stencil8, size.Width, size.Height);
                GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, FramebufferAttachment.DepthStencilAttachment, RenderbufferTarget.Renderbuffer, _depthBuffer);
                GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, 0);

                var status = GL.CheckFramebufferStatus(FramebufferTarget.Framebuffer);
                if (status != FramebufferErrorCode.FramebufferComplete)
                {
                    throw new InvalidOperationException("Frame buffer incomplete: " + status);
                }
            }

            GL.BindFramebuffer(FramebufferTarget.Framebuffer, _frameBuffer);
            GL.DrawBuffer(DrawBufferMode.ColorAttachment0);
            GL.ReadBuffer(ReadBufferMode.ColorAttachment0);
        }

        /// <summary>
        /// Ends the frame: waits until the drawing is done. The frame buffer stays bound.
        /// </summary>
        public void SwapBuffers()
        {
            GL.Finish();
            _context.SwapBuffers();
        }

        private void Delete()
        {
            if (_frameBuffer != -1)
            {
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
                GL.DeleteFramebuffer(_frameBuffer);
                GL.DeleteRenderbuffer(_colorBuffer);
                GL.DeleteRenderbuffer(_depthBuffer);
                _frameBuffer = _colorBuffer = _depthBuffer = -1;
            }
        }
    }
}
