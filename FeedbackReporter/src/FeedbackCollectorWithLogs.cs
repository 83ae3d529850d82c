/*
 * Adds a zip of the log files to the report that the wrapped collector gathers. GetFeedback takes
 * the base content first and returns null unchanged, so nothing is zipped for a report that will
 * not be sent. It then zips each name in FilesToStore, joined to LogsFolderPath, under
 * ArchiveFileName, and attaches the zip's path only when the zipper returns one. CleanUp runs the
 * wrapped collector's cleanup before removing the zip, and logs a failure of either as a warning
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace FeedbackReporter
{
    /// <summary>
    /// Zips the log files of MiraNeoDesktop (those its CircularTraceListener_AppDataPath writes)
    /// and attaches the archive to the feedback.
    /// </summary>
    public class FeedbackCollectorWithLogs : FeedbackCollectorBase
    {
        /// <summary>
        /// One zipper for the life of the collector, so RemoveZipFile in CleanUp acts on the same
        /// instance that ZipFiles used.
        /// </summary>
        readonly FilesZipper _filesZipper = new FilesZipper();

        /// <summary>
        /// File names in LogsFolderPath.
        /// </summary>
        public List<string> FilesToStore { get; set; } = new List<string>() { "MiraNeoDesktopLog00.txt", "MiraNeoDesktopLog01.txt" };
        public string ArchiveFileName { get; set; } = "logs.zip";
        public string LogsFolderPath { get; set; } = CircularTraceListener_AppDataPath.GetPath();

        public FeedbackCollectorWithLogs(IFeedbackCollector feedbackCollector) : base(feedbackCollector)
        {
        }

        public override async Task<FeedbackContent> GetFeedback()
        {
            var content = await base.GetFeedback();
            if (content == null)
            {
                return null;
            }
            // Set on each call, so a change to ArchiveFileName after construction still takes
            // effect.
            _filesZipper.ArchiveFileName = ArchiveFileName;
            var zipFilename = _filesZipper.ZipFiles(FilesToStore.Select(f => Path.Combine(LogsFolderPath, f)).ToList());
            if (!string.IsNullOrEmpty(zipFilename))
            {
                content.Attachments.Add(zipFilename);
            }
            return content;
        }

        public override async Task CleanUp()
        {
            try
            {
                await base.CleanUp();
                _filesZipper.RemoveZipFile();
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Error on cleanup FeedbackCollectorWithLogs: " + ex.Message);
            }
        }
    }
}
