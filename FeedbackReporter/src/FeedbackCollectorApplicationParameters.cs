/*
 * Extends a wrapped feedback collector by zipping the top-level JSON files of the expanded
 * application-data folder and attaching that archive to the returned feedback. GetFeedback has to
 * run before CleanUp, because the single FilesZipper instance keeps the archive that CleanUp later
 * removes.
 */
using DataManagement;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace FeedbackReporter
{
    public class FeedbackCollectorApplicationParameters : FeedbackCollectorBase
    {
        readonly FilesZipper _filesZipper = new FilesZipper();

        public string ArchiveFileName { get; set; } = "parameters.zip";

        public FeedbackCollectorApplicationParameters(IFeedbackCollector feedbackCollector) : base(feedbackCollector)
        {
        }


        public override async Task<FeedbackContent> GetFeedback()
        {
            var content = await base.GetFeedback();
            var appdata = ApplicationDataPathGetter.ExpandAppDataPath();
            // The name is copied on every call, so a change to ArchiveFileName after construction
            // still takes effect.
            _filesZipper.ArchiveFileName = ArchiveFileName;
            // Only *.json files directly in the folder are taken, and subfolders are not searched.
            var files = Directory.GetFiles(appdata, "*.json", SearchOption.TopDirectoryOnly).ToList();
            var zipFilename = _filesZipper.ZipFiles(files);


            // A null or empty name from the zipper leaves the content without a new attachment.
            if (!string.IsNullOrEmpty(zipFilename))
            {
                try
                {
                    if (content.Attachments == null)
                    {
                        content.Attachments = new List<string>();
                    }

                    content.Attachments.Add(zipFilename);
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning($"Unable add zip file '{zipFilename}' to attachment: " + ex.Message);
                    // If adding the attachment fails, the caller gets null instead of the partly
                    // built content.
                    return null;

                }
            }
            return content;
        }

        public override async Task CleanUp()
        {
            try
            {
                // Both steps share one try block, so if the base cleanup throws, the zip file is
                // not removed, and either failure is only logged.
                await base.CleanUp();
                _filesZipper.RemoveZipFile();
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Error on cleanup FeedbackCollectorApplicationParameters: " + ex.Message);
            }
        }
    }

}
