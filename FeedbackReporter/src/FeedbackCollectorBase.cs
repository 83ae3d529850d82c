using System;
using System.Threading.Tasks;

namespace FeedbackReporter
{
    /// <summary>
    /// Base of the collectors: takes the content of the wrapped collector, or a new content stamped
    /// with the current time when it wraps none, for the derived class to add to.
    /// </summary>
    public class FeedbackCollectorBase : IFeedbackCollector
    {
        readonly IFeedbackCollector _feedbackCollector;

        public FeedbackCollectorBase(IFeedbackCollector feedbackCollector)
        {
            _feedbackCollector = feedbackCollector;
        }

        public virtual async Task<FeedbackContent> GetFeedback()
        {
            if (_feedbackCollector == null)
            {
                return new FeedbackContent() { ReportTime = DateTime.Now };
            }
            return await _feedbackCollector.GetFeedback();
        }

        public virtual async Task CleanUp()
        {
            if (_feedbackCollector != null)
            {
                await _feedbackCollector.CleanUp();
            }
        }
    }
}
