// Stand-in for OpenTK.GLControl (not served): a WinForms control with a GL context drawing into
// the control's own window, on Mono's WinForms (X11) or on Windows.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using OpenTK.Graphics;
using OpenTK.Platform;

namespace OpenTK
{
    public class GLControl : UserControl
    {
        private readonly GraphicsMode _mode;
        private GraphicsContext _context;
        private IWindowInfo _windowInfo;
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
                if (_context != null) _context.SwapInterval = value ? 1 : 0;
            }
        }

        public void MakeCurrent()
        {
            // The GL context is made on the first MakeCurrent call, not when the window handle is
            // created as in OpenTK, so before that call VSync only stores its value and
            // SwapBuffers does nothing.
            if (_context == null)
            {
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    // X window ids are valid on every connection to the server, so the context
                    // uses a connection of its own.
                    IntPtr display = XOpenDisplay(IntPtr.Zero);
                    int screen = XDefaultScreen(display);
                    _windowInfo = Utilities.CreateX11WindowInfo(display, screen, Handle, XRootWindow(display, screen), IntPtr.Zero);
                }
                else
                {
                    _windowInfo = Utilities.CreateWindowsWindowInfo(Handle);
                }
                _context = new GraphicsContext(_mode, _windowInfo);
                _context.MakeCurrent(_windowInfo);
                _context.LoadAll();
                VSync = _vsync;
            }
            _context.MakeCurrent(_windowInfo);
        }

        public void SwapBuffers()
        {
            _context?.SwapBuffers();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _context != null)
            {
                _context.Dispose();
                _context = null;
            }
            base.Dispose(disposing);
        }

        [DllImport("libX11")]
        private static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11")]
        private static extern int XDefaultScreen(IntPtr display);
        [DllImport("libX11")]
        private static extern IntPtr XRootWindow(IntPtr display, int screen);
    }
}
