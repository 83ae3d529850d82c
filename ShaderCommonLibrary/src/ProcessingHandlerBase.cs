using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ShaderCommonLibrary
{
    /// <summary>
    /// Base of a shader processing handler: its own GL context thread (_worker), the stage times
    /// of the last timed run and reading results back from a storage buffer.
    /// </summary>
    public abstract class ProcessingHandlerBase : IDisposable
    {
        /// <summary>
        /// Runs all GL work of the handler on the thread owning its context
        /// </summary>
        protected ProcessingWorker _worker;

        /// <summary>
        /// Stage name to time in milliseconds
        /// </summary>
        public Dictionary<string, long> TimeLog { get; } = new Dictionary<string, long>();

        protected Stopwatch Watcher { get; } = new Stopwatch();

        protected ProcessingHandlerBase()
        {
            _worker = new ProcessingWorker();
        }

        protected void ClearTimeLog()
        {
            foreach (string key in TimeLog.Keys.ToList())
            {
                TimeLog[key] = 0;
            }
        }

        protected float[] ReadFloatData(StorageBufferObject buffer)
        {
            return _worker.Execute(() => buffer.ReadFloats());
        }

        public virtual void Dispose()
        {
            _worker?.Dispose();
            _worker = null;
        }
    }
}
