using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MiraNeoInterfaces;
using ScreenshotProducers;

namespace MiraNeoDesktop
{
    /// <summary>
    /// Renders the control the main window hands over when it is loaded: as JPEG for the shots'
    /// screenshots, as PNG for the report.
    /// </summary>
    public class ScreenshotHelper : ScreenshotSaver, IScreenshotHelper
    {
        public ScreenshotHelper(Visual controlForScreenshot)
        {
            SetControlToSave(controlForScreenshot);
        }

        public void SaveScreenshotAsJPG(Stream streamToWrite)
        {
            SaveScreenshot(streamToWrite, new JpegBitmapEncoder());
        }
    }
}
