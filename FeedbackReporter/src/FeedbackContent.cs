using System;
using System.Collections.Generic;

namespace FeedbackReporter
{
    /// <summary>
    /// One report: who sends it, what kind it is, the text and the files attached. It is sent as
    /// it is or stored as JSON inside a zip to be sent later.
    /// </summary>
    public class FeedbackContent
    {
        public string Reporter { get; set; }
        public string ReporterEmail { get; set; }
        public string ReporterSerial { get; set; }
        public DateTime ReportTime { get; set; }

        /// <summary>
        /// "crash" or "feedback"; see JSDRestAPIHelper.GetIssueType.
        /// </summary>
        public string ReportType { get; set; }
        public string Description { get; set; }
        public List<string> Attachments { get; set; } = new List<string>();
    }
}
