/*
 * Points the inherited log collector at the two FeedbackReporterLog files and packs them together
 * as feedback_logs.zip.
 */
using System.Collections.Generic;
using DataManagement;

namespace FeedbackReporter
{
    public sealed class FeedbackCollectorWithOwnLogs : FeedbackCollectorWithLogs
    {

        public FeedbackCollectorWithOwnLogs(IFeedbackCollector feedbackCollector) : base(feedbackCollector)
        {
            FilesToStore = new List<string>() { "FeedbackReporterLog00.txt", "FeedbackReporterLog01.txt" };
            ArchiveFileName = "feedback_logs.zip";
        }

    }
}
