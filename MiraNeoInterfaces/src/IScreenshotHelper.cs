using System.IO;

namespace MiraNeoInterfaces
{
    /// <summary>
    /// Renders the program's current view into a stream.
    /// </summary>
    public interface IScreenshotHelper
    {
        void SaveScreenshotAsPNG(Stream stream);
    }
}
