/*
 * Renders any UIElement with its desired width and a height limit of 100000, so content taller
 * than its current height is captured in full. Unlike the base class, it leaves the element laid
 * out at that new size and does not restore the previous layout.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ScreenshotProducers
{
    public class ScreenshotSaverExtending : ScreenshotSaver
    {
        public override BitmapSource RenderBitmapSource()
        {
            if (_visualToRender == null)
            {
                return null;
            }

            var uc = _visualToRender as UIElement;
            if (uc == null)
            {
                Trace.TraceWarning("ScreenshotSaver: Cannot cast given Visual into UserControl -> no screenshot will be produced");
                return null;
            }

            uc.Measure(new Size(uc.DesiredSize.Width, 100000.0));
            uc.Arrange(new Rect(uc.DesiredSize));

            // Render into bitmap
            var rtb = new RenderTargetBitmap((int)uc.DesiredSize.Width + 1, (int)uc.DesiredSize.Height + 1, Dpi, Dpi, PixelFormats.Pbgra32);
            rtb.Render(uc);

            return rtb;
        }
    }
}
