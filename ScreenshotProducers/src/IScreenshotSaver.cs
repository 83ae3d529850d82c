/*
 * Contract for choosing a visual, then writing its screenshot to a stream.
 */
using System.IO;
using System.Windows.Media;

namespace ScreenshotProducers
{
    public interface IScreenshotSaver
    {
        void SetControlToSave(Visual visualToRender);

        void RenderScreenshot(Stream streamToWrite);
    }
}
