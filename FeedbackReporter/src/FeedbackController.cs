using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace FeedbackReporter
{
    /// <summary>
    /// Sends a report gathered by FeedbackCollector through EmailInformer, and keeps a report that
    /// cannot be sent in LogsFolderPath, from where SendStoredMessages sends it later.
    /// </summary>
    public class FeedbackController : IDisposable
    {
        public IFeedbackSenderInformer EmailInformer { get; set; }
        public IFeedbackCollector FeedbackCollector { get; set; }
        public string LogsFolderPath { get; set; }

        /// <summary>
        /// Returns the path of the stored report when sending failed; null when it was sent or
        /// nothing was gathered.
        /// </summary>
        public async Task<string> SendFeedback(string reportType)
        {
            var content = await FeedbackCollector.GetFeedback();
            if (content == null)
            {
                Trace.TraceWarning("FeedbackController: no feedback collected, nothing to send");
                return null;
            }
            content.ReportType = reportType;
            try
            {
                await EmailInformer.SendContent(content);
                Trace.TraceInformation("FeedbackController: feedback sent");
                return null;
            }
            catch (Exception ex)
            {
                Trace.TraceWarning($"FeedbackController: unable to send feedback, it is stored to be sent later: {ex.Message}");
            }
            Directory.CreateDirectory(LogsFolderPath);
            var filePath = Path.Combine(LogsFolderPath, EmailInformer.GetFileNameToStore());
            await EmailInformer.SaveContentToFile(content, filePath);
            return filePath;
        }

        /// <summary>
        /// Sends every stored report but fileToSkip and removes each one sent; one that fails stays
        /// for the next time.
        /// </summary>
        public async Task SendStoredMessages(string fileToSkip)
        {
            if (!Directory.Exists(LogsFolderPath))
            {
                return;
            }
            foreach (var file in Directory.GetFiles(LogsFolderPath, "*." + EmailInformer.ValidExtension))
            {
                if (file == fileToSkip)
                {
                    continue;
                }
                try
                {
                    await EmailInformer.LoadAndSendReport(file);
                    File.Delete(file);
                    Trace.TraceInformation($"FeedbackController: stored feedback '{file}' sent");
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning($"FeedbackController: unable to send stored feedback '{file}': {ex.Message}");
                }
            }
        }

        public void Dispose()
        {
            FeedbackCollector?.CleanUp().Wait();
        }
    }
}
