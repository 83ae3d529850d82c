using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace ShaderCommonLibrary
{
    /// <summary>
    /// A thread that owns a GL 4.3 context on a hidden window and runs the handler's GL work on
    /// it, one action at a time. Execute waits for the action and rethrows its exception.
    /// </summary>
    public class ProcessingWorker : IDisposable
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;
        private NativeWindow _window;
        private GraphicsContext _context;

        public ProcessingWorker()
        {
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
                ready.Set();

                if (error == null)
                {
                    foreach (Action action in _queue.GetConsumingEnumerable())
                    {
                        action();
                    }
                    DestroyContext();
                }
            });
            _thread.IsBackground = true;
            _thread.Name = "GL processing worker";
            _thread.Start();

            ready.Wait();
            if (error != null)
            {
                throw new InvalidOperationException("GL context for shader processing could not be created", error);
            }
        }

        private void CreateContext()
        {
            _window = new NativeWindow(16, 16, "", GameWindowFlags.Default, GraphicsMode.Default, DisplayDevice.Default);
            _context = new GraphicsContext(GraphicsMode.Default, _window.WindowInfo, 4, 3, GraphicsContextFlags.Default);
            _context.MakeCurrent(_window.WindowInfo);
            _context.LoadAll();
        }

        private void DestroyContext()
        {
            _context?.MakeCurrent(null);
            _context?.Dispose();
            _window?.Dispose();
            _context = null;
            _window = null;
        }

        /// <summary>
        /// Runs action on the context thread and waits for it; called from that thread it runs
        /// at once.
        /// </summary>
        public void Execute(Action action)
        {
            if (Thread.CurrentThread == _thread)
            {
                action();
                return;
            }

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
                done.Wait();
            }

            error?.Throw();
        }

        public T Execute<T>(Func<T> func)
        {
            T result = default(T);
            Execute(() => { result = func(); });
            return result;
        }

        /// <summary>
        /// Ends the thread after the queued actions and releases the context.
        /// </summary>
        public void Dispose()
        {
            if (_queue.IsAddingCompleted)
            {
                return;
            }

            _queue.CompleteAdding();
            if (Thread.CurrentThread != _thread)
            {
                _thread.Join();
            }
        }
    }
}
