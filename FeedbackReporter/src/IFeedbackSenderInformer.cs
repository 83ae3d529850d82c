/*
 * Contract for a feedback channel: send a report now, save it to a file, later load and send that
 * file, and produce file names with the extension it accepts.
 */
using System.Threading.Tasks;

namespace FeedbackReporter
{
    public interface IFeedbackSenderInformer
    {
        Task SendContent(FeedbackContent content);
        Task SaveContentToFile(FeedbackContent content, string filePath);
        Task LoadAndSendReport(string filename);
        string ValidExtension { get; }
        string GetFileNameToStore();
    }
}
