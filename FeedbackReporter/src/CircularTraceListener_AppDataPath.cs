using System;
using System.Diagnostics;
using System.IO;
using DataManagement;

namespace FeedbackReporter
{
    /// <summary>
    /// Trace listener that writes to two files in the logs folder of the application data,
    /// "{prefix}00.txt" and "{prefix}01.txt": when the current one reaches MaxFileSize it goes on
    /// in the other, emptied first. Registered in a program's config file, with the prefix as
    /// initializeData, e.g. "MiraNeoDesktopLog".
    /// </summary>
    public class CircularTraceListener_AppDataPath : TraceListener
    {
        public long MaxFileSize { get; set; } = 5 * 1024 * 1024;

        readonly string _fileNamePrefix;
        readonly object _locker = new object();
        StreamWriter _writer;
        int _fileIndex = -1;

        public CircularTraceListener_AppDataPath(string fileNamePrefix)
        {
            _fileNamePrefix = fileNamePrefix;
        }

        /// <summary>
        /// The folder of the log files, where FeedbackController also keeps the reports not yet sent.
        /// </summary>
        public static string GetPath()
        {
            return Path.Combine(ApplicationDataPathGetter.ExpandAppDataPath(), "Logs");
        }

        public override void Write(string message)
        {
            lock (_locker)
            {
                GetWriter()?.Write(message);
            }
        }

        public override void WriteLine(string message)
        {
            lock (_locker)
            {
                GetWriter()?.WriteLine(message);
            }
        }

        private StreamWriter GetWriter()
        {
            if (_writer != null && _writer.BaseStream.Length < MaxFileSize)
            {
                return _writer;
            }
            try
            {
                var folder = GetPath();
                Directory.CreateDirectory(folder);
                FileMode mode;
                if (_writer == null)
                {
                    // A new start goes on in the file written last.
                    var file1 = new FileInfo(GetFilePath(folder, 1));
                    _fileIndex = file1.Exists && file1.LastWriteTimeUtc > File.GetLastWriteTimeUtc(GetFilePath(folder, 0)) ? 1 : 0;
                    mode = FileMode.Append;
                }
                else
                {
                    _writer.Dispose();
                    _fileIndex = 1 - _fileIndex;
                    mode = FileMode.Create;
                }
                var stream = new FileStream(GetFilePath(folder, _fileIndex), mode, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                _writer = new StreamWriter(stream) { AutoFlush = true };
            }
            catch (Exception)
            {
                _writer = null;
            }
            return _writer;
        }

        private string GetFilePath(string folder, int index)
        {
            return Path.Combine(folder, $"{_fileNamePrefix}{index:00}.txt");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (_locker)
                {
                    _writer?.Dispose();
                    _writer = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
