/*
 * Renders a WPF FrameworkElement into a 96-dpi bitmap and encodes it as PNG or BMP into a stream.
 * The target is stored by SetControlToSave and read by every render, so it must be set first.
 * Rendering clears the layout transform and lays the element out at its desired size, then
 * restores the transform and its position in the parent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ScreenshotProducers
{
    public class ScreenshotSaver
    {
        /// <summary>
        /// Stays null until SetControlToSave runs; while null, RenderBitmapSource returns null and
        /// SaveScreenshot throws.
        /// </summary>
        protected Visual _visualToRender;

        protected const double Dpi = 96d;

        public void SetControlToSave(Visual visualToRender)
        {
            _visualToRender = visualToRender;
        }

        public virtual BitmapSource RenderBitmapSource()
        {
            if (_visualToRender == null)
            {
                return null;
            }

            var fe = _visualToRender as FrameworkElement;
            if (fe == null)
            {
                Trace.TraceWarning("ScreenshotSaver: Cannot cast given Visual into UserControl -> no screenshot will be produced");
                return null;
            }

            // remember layout
            var layoutTransform = fe.LayoutTransform;
            // Capture happens at the untransformed size; the saved transform is put back after
            // rendering.
            fe.LayoutTransform = null;
            var relativeTo = fe.Parent as UIElement;
            Point startPoint;
            if (relativeTo == null)
            {
                Trace.TraceWarning("ScreenshotSaver: parent of given control is null, use (0,0) as starting point");
                startPoint = new Point(0, 0);
            }
            else
            {
                // Offset of the element inside its parent, used afterwards to arrange it back
                // where it was.
                startPoint = fe.TranslatePoint(new Point(0, 0), relativeTo);
            }

            var size = fe.DesiredSize;
            // Arranging at a rect starting at (0,0) puts the element at the bitmap origin rather
            // than at its offset in the parent.
            fe.Measure(size);
            var rect = new Rect(size);
            fe.Arrange(rect);
            fe.UpdateLayout();

            // Render into bitmap
            var rtb = new RenderTargetBitmap((int)size.Width + 1, (int)size.Height + 1, Dpi, Dpi, PixelFormats.Pbgra32);
            rtb.Render(fe);

            // restore original layout
            fe.LayoutTransform = layoutTransform;
            // Arranging at the remembered offset with the current actual size undoes the temporary
            // layout used for the capture.
            var restorenARect = new Rect(startPoint.X, startPoint.Y, fe.ActualWidth, fe.ActualHeight);
            fe.Arrange(restorenARect);
            fe.UpdateLayout();

            return rtb;
        }

        public Image GetImage()
        {
            var bmp = RenderBitmapSource();
            return new Image { Source = bmp, Width = bmp.Width, Height = bmp.Height };
        }

        protected void SaveScreenshot(Stream streamToWrite, BitmapEncoder encoder)
        {
            if (_visualToRender == null)
            {
                throw new ArgumentNullException("_visualToRender", "No target to render had been assigned to screenshot saver");
            }

            if (streamToWrite == null || !streamToWrite.CanWrite)
            {
                throw new ArgumentNullException("streamToWrite", "Stream is null or could not be written");
            }

            var bitmap = RenderBitmapSource();
            if (bitmap == null)
            {
                throw new Exception("No image could be extracted to save screenshot");
            }

            // Rewinding and truncating makes the image replace any earlier contents instead of
            // being appended.
            streamToWrite.Position = 0;
            streamToWrite.SetLength(0);
            // Each public save method passes a new encoder, so the stream receives exactly one
            // frame.
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            encoder.Save(streamToWrite);
        }

        public void SaveScreenshotAsPNG(Stream streamToWrite)
        {
            SaveScreenshot(streamToWrite, new PngBitmapEncoder());
        }

        public void SaveScreenshotAsBMP(Stream streamToWrite)
        {
            SaveScreenshot(streamToWrite, new BmpBitmapEncoder());
        }
    }
}
