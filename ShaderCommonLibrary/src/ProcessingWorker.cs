/*
 * Gives the shader processing code a single thread with a current GL 4.3 context and runs work
 * items on it in the order they are queued. The constructor starts the thread and blocks until the
 * context exists or its creation has failed. Execute hands an action to the thread through a
 * blocking queue and waits for it. Dispose closes the queue; the thread then finishes the actions
 * already queued and releases the context itself, because the context is current on that thread.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using OpenTK.Platform;

namespace ShaderCommonLibrary
{
    /// <summary>
    /// A thread that owns a GL 4.3 context on a hidden window and runs the handler's GL work on
    /// it, one action at a time. Execute waits for the action and rethrows its exception.
    /// On X11 the window is a plain unmapped X window, since OpenTK's own X11 window needs an
    /// entry assembly, which a host without one (a test runner) lacks.
    /// </summary>
    public class ProcessingWorker : IDisposable
    {
        /// <summary>
        /// Only Execute adds to this queue. It wraps each action so that its exceptions never
        /// escape into the worker loop.
        /// </summary>
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;
        private NativeWindow _window;
        private GraphicsContext _context;
        /// <summary>
        /// Both are set only on Unix, and they are released together in DestroyContext.
        /// </summary>
        private IntPtr _display;
        private IntPtr _x11Window;

        /// <summary>
        /// Xlib calls that create and release the hidden X window and its display connection.
        /// </summary>
        [DllImport("libX11")]
        private static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11")]
        private static extern int XDefaultScreen(IntPtr display);
        [DllImport("libX11")]
        private static extern IntPtr XRootWindow(IntPtr display, int screen);
        [DllImport("libX11")]
        private static extern IntPtr XCreateSimpleWindow(IntPtr display, IntPtr parent, int x, int y,
            uint width, uint height, uint borderWidth, UIntPtr border, UIntPtr background);
        [DllImport("libX11")]
        private static extern int XDestroyWindow(IntPtr display, IntPtr window);
        [DllImport("libX11")]
        private static extern int XCloseDisplay(IntPtr display);

        public ProcessingWorker()
        {
            // Writes to error before ready.Set are visible after ready.Wait returns, because the
            // event orders them.
            ManualResetEventSlim ready = new ManualResetEventSlim(false);
            Exception error = null;

            _thread = new Thread(() =>
            {
                try
                {
                    CreateContext();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                // Signalled on success and on failure, so the constructor never waits forever.
                ready.Set();

                if (error == null)
                {
                    // Blocks until an action arrives. It ends once CompleteAdding has been called
                    // and the queue is empty.
                    foreach (Action action in _queue.GetConsumingEnumerable())
                    {
                        action();
                    }
                    // Runs on this thread, where the context is current.
                    DestroyContext();
                }
            });
            // A background thread does not keep the process alive if Dispose is never called.
            _thread.IsBackground = true;
            _thread.Name = "GL processing worker";
            _thread.Start();

            // A failed context creation is rethrown here, so no half-built worker is returned.
            ready.Wait();
            if (error != null)
            {
                throw new InvalidOperationException("GL context for shader processing could not be created", error);
            }
        }

        private void CreateContext()
        {
            IWindowInfo windowInfo;
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // A null name opens the display given by the environment.
                _display = XOpenDisplay(IntPtr.Zero);
                if (_display == IntPtr.Zero)
                {
                    throw new InvalidOperationException("No X display");
                }
                int screen = XDefaultScreen(_display);
                IntPtr root = XRootWindow(_display, screen);
                _x11Window = XCreateSimpleWindow(_display, root, 0, 0, 16, 16, 0, UIntPtr.Zero, UIntPtr.Zero);
                windowInfo = Utilities.CreateX11WindowInfo(_display, screen, _x11Window, root, IntPtr.Zero);
            }
            else
            {
                _window = new NativeWindow(16, 16, "", GameWindowFlags.Default, GraphicsMode.Default, DisplayDevice.Default);
                windowInfo = _window.WindowInfo;
            }

            // Version 4.3 is requested because the compute shaders are compiled as "#version 430".
            _context = new GraphicsContext(GraphicsMode.Default, windowInfo, 4, 3, GraphicsContextFlags.Default);
            _context.MakeCurrent(windowInfo);
            // LoadAll needs a current context, so it follows MakeCurrent.
            _context.LoadAll();
        }

        private void DestroyContext()
        {
            // The context is released from the thread before it is disposed.
            _context?.MakeCurrent(null);
            _context?.Dispose();
            _window?.Dispose();
            // Only the Unix path sets _x11Window, so on other platforms the X display is not
            // touched.
            if (_x11Window != IntPtr.Zero)
            {
                XDestroyWindow(_display, _x11Window);
                XCloseDisplay(_display);
            }
            _context = null;
            _window = null;
            _x11Window = IntPtr.Zero;
        }

        /// <summary>
        /// Runs action on the context thread and waits for it; called from that thread it runs
        /// at once.
        /// </summary>
        public void Execute(Action action)
        {
            // Running inline avoids a deadlock: an action queued from the worker thread would wait
            // for that same thread.
            if (Thread.CurrentThread == _thread)
            {
                action();
                return;
            }

            // The exception is captured with ExceptionDispatchInfo, so it is rethrown on the
            // caller's thread with its original stack trace.
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim(false))
            {
                _queue.Add(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        error = ExceptionDispatchInfo.Capture(ex);
                    }
                    done.Set();
                });
                // Waits until the action has finished, whether it succeeded or failed; done is not
                // disposed before then.
                done.Wait();
            }

            error?.Throw();
        }

        public T Execute<T>(Func<T> func)
        {
            // The result is written on the worker thread and read here once Execute has returned.
            T result = default(T);
            Execute(() => { result = func(); });
            return result;
        }

        /// <summary>
        /// Ends the thread after the queued actions and releases the context.
        /// </summary>
        public void Dispose()
        {
            // A second Dispose returns at once.
            if (_queue.IsAddingCompleted)
            {
                return;
            }

            _queue.CompleteAdding();
            // Called from the worker thread, a Join would wait for that thread itself, so there it
            // only completes the queue.
            if (Thread.CurrentThread != _thread)
            {
                _thread.Join();
            }
        }
    }
}
