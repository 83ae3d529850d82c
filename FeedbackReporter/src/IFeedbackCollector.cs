using System.Threading.Tasks;

namespace FeedbackReporter
{
    /// <summary>
    /// Gathers the content of a report. Collectors wrap one another, each adding its part to the
    /// content of the one it wraps.
    /// </summary>
    public interface IFeedbackCollector
    {
        /// <summary>
        /// Null means the report could not be gathered and is not sent.
        /// </summary>
        Task<FeedbackContent> GetFeedback();

        /// <summary>
        /// Removes the temporary files made for the report, once it is sent or stored.
        /// </summary>
        Task CleanUp();
    }
}
