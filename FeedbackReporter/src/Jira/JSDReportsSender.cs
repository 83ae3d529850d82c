/*
 * Sends feedback to an issue tracker through JSDRestAPIHelper, or stores it offline as a zip for
 * sending later. SaveContentToFile writes the content as JSON into a .content file and zips it
 * beside the attachments. LoadAndSendReport reverses that, points the attachment paths at the
 * unzipped copies and calls SendContent. InitRestApiHelper has to run after the connection
 * properties are set and before any sending, because the helper copies their values at that
 * moment.
 */
using FeedbackReporter;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace FeedbackReporter.Jira
{
    public class JSDReportsSender : IFeedbackSenderInformer
    {
        public string URL { get; set; } = "https://jira.example/rest/api/2/";
        public string JIRAProjectKey { get; set; } = "MND";
        public string UserName { get; set; }
        public string UserToken { get; set; }

        private JSDRestAPIHelper _jsdRestApiHelper;
        /// <summary>
        /// Later changes to URL, JIRAProjectKey, UserName or UserToken do not reach the helper
        /// until this method is called again.
        /// </summary>
        public void InitRestApiHelper()
        {
            _jsdRestApiHelper = new JSDRestAPIHelper()
            {
                JIRAProjectKey = JIRAProjectKey,
                URL = URL,
                UserName = UserName,
                UserToken = UserToken
            };
        }

        /// <summary>
        /// Creates the issue first, then uploads each non-null attachment one at a time under the
        /// returned key; an empty key stops with an ArgumentException before any upload.
        /// </summary>
        public async Task SendContent(FeedbackContent content)
        {
            var issueKey = await _jsdRestApiHelper.AddRequest(content);
            if (string.IsNullOrWhiteSpace(issueKey))
            {
                throw new ArgumentException("Issue key is empty");
            }
            foreach (var attachment in content.Attachments)
            {
                if (attachment == null)
                {
                    continue;
                }
                await _jsdRestApiHelper.AttachFile(issueKey, attachment);
            }
        }

        

        public async Task SaveContentToFile(FeedbackContent content, string filePath)
        {
            FilesZipper zipper = new FilesZipper()
            {
                ZipFilesDirectory = Path.GetDirectoryName(filePath),
                ArchiveFileName = Path.GetFileName(filePath)
            };
            string contentSerialized = JsonConvert.SerializeObject(content);
            string tempContentFilename = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            tempContentFilename = Path.ChangeExtension(tempContentFilename, ".content");
            try
            {
                File.WriteAllText(tempContentFilename, contentSerialized);
                // Copying the list leaves content.Attachments unchanged; attachments are stored in
                // the archive by file name only, next to the .content file.
                var archFiles = new List<string>(content.Attachments);
                archFiles.Add(tempContentFilename);
                zipper.ZipFiles(archFiles);
            }
            finally
            {
                if (File.Exists(tempContentFilename))
                {
                    File.Delete(tempContentFilename);
                }
            }
        }

        public async Task LoadAndSendReport(string filename)
        {
            // Names not ending in zip are ignored silently; the check has no leading dot and is
            // case-sensitive.
            if (!filename.EndsWith(ValidExtension))
            {
                return;
            }

            // Let's unzip the archive
            FilesZipper zipper = new FilesZipper();
            string tmpPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                var unzippedFiles = zipper.UnzipFiles(filename, tmpPath);
                // Only the first .content entry is used; an archive without one is unpacked,
                // deleted again, and nothing is sent.
                var contentFilename = unzippedFiles.FirstOrDefault(fn => fn.EndsWith(".content"));
                if (contentFilename != null)
                {
                    string contentSerialized = File.ReadAllText(contentFilename);
                    FeedbackContent content = JsonConvert.DeserializeObject<FeedbackContent>(contentSerialized);
                    for (int i = 0; i < content.Attachments.Count; i++)
                    {
                        var attFilePath = content.Attachments[i];
                        var attFileName = Path.GetFileName(attFilePath);
                        // Matches by bare file name, e.g. a stored path logs/app.log becomes
                        // tmpPath/app.log; without a match the entry becomes null, which
                        // SendContent skips.
                        var newAttFilePath = unzippedFiles.FirstOrDefault(f => Path.GetFileName(f) == attFileName);
                        content.Attachments[i] = newAttFilePath;
                    }
                    await SendContent(content);
                }
            }
            finally
            {
                if (Directory.Exists(tmpPath))
                {
                    // The recursive delete removes the unzipped files whether sending succeeded or
                    // threw.
                    Directory.Delete(tmpPath, true);
                }
            }
        }
        public string ValidExtension { get { return "zip"; } }

        public string GetFileNameToStore()
        {
            // Local time formatted as yyyyMMdd_HHmmss plus .zip, so two saves within the same
            // second get the same name.
            return $"{DateTime.Now:yyyyMMdd_HHmmss}.{ValidExtension}";
        }
       
    }
}
