using System.Diagnostics;
using System.Threading.Tasks;
using FeedbackReporter.Jira;

namespace FeedbackReporter
{
    /// <summary>
    /// Start of FeedbackReporter.exe. MiraNeoDesktop starts it with "1" when it crashes: the report
    /// is then a crash report, otherwise a feedback. It gathers MiraNeoDesktop's logs, the
    /// application's parameter files and its own logs, sends them to the service desk named in
    /// jsd.json, and stores the report in the logs folder when that fails.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var reportType = args.Length > 0 && args[0] == "1" ? "crash" : "feedback";
            var jsdParameters = new JSDParametersProvider().GetJSDParameters();
            if (jsdParameters == null)
            {
                Trace.TraceWarning("Parameters for sending feedbacks are empty, no feedback sent");
                return 1;
            }
            return SendReport(reportType, jsdParameters).Result ? 0 : 1;
        }

        /// <summary>
        /// True when the report was sent. Reports stored earlier are sent after it, unless it was
        /// just stored itself.
        /// </summary>
        public static async Task<bool> SendReport(string reportType, JSDParameters jsdParameters)
        {
            var sender = new JSDReportsSender()
            {
                UserToken = jsdParameters.UserToken,
                JIRAProjectKey = jsdParameters.JIRAProjectKey,
                URL = jsdParameters.URL,
                UserName = jsdParameters.UserName
            };
            sender.InitRestApiHelper();
            using (var fbc = new FeedbackController())
            {
                fbc.EmailInformer = sender;
                fbc.LogsFolderPath = CircularTraceListener_AppDataPath.GetPath();
                fbc.FeedbackCollector = new FeedbackCollectorWithOwnLogs(new FeedbackCollectorApplicationParameters(new FeedbackCollectorWithLogs(null)));
                var storedFile = await fbc.SendFeedback(reportType);
                await fbc.SendStoredMessages(storedFile);
                return storedFile == null;
            }
        }
    }
}
