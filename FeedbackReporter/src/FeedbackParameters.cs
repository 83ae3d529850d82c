/*
 * Holds reporter name and email, with a parameterless constructor that satisfies new() generic
 * constraints.
 */
using System.Text.Json;
using WPFShared;


namespace FeedbackReporter
{
    public class FeedbackParameters
    {
        public string Reporter { get; set; }
        public string ReporterEmail { get; set; }

        public FeedbackParameters()
        {
        }
    }
}
