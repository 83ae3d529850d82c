/*
 * Builds line drawing objects that span the whole current viewport, with their ends given in
 * control pixels. It reads the viewport and the world-to-pixel conversion from the view descriptor
 * each time a line is requested, so View must be set first.
 */
using System.Windows;
using System.Windows.Media;
using VisualControlElements;
using DataViewControlLayering;

namespace DataViewControlsDrawingLayers
{
  /// <summary>
  /// Helper for the most necessaru objects for drawing operations specific to x-ray control
  /// </summary>
  public class BaseObjectsDrawingHelper
  {
    public IViewDescriptor View { private get; set; }

    private Viewport CurrentViewport
    {
      get { return View.CurrentViewport; }
    }

    private Point ConvertPositionWorld2Pixel(Point p)
    {
      return View.PixelConvertor.ConvertPositionWorld2Pixel(p);
    }

    public LineDO VerticalLine(double pos, Brush color, double thickness)
    {
      // Both ends share world X = pos and run from the viewport's Top to its Bottom; for example,
      // pos 3 with Top 0 and Bottom 10 converts (3,0) and (3,10).
      return new LineDO { From = ConvertPositionWorld2Pixel(new Point(pos, CurrentViewport.Top)),
                To = ConvertPositionWorld2Pixel(new Point(pos, CurrentViewport.Bottom)),
                Color = color, Thickness = thickness
              };
    }

    /// <summary>
    /// Unlike VerticalLine, this takes an optional dash pattern, which is copied into LinePattern
    /// as given.
    /// </summary>
    public LineDO HorizontalLine(double pos, Brush color, double thickness, DoubleCollection pattern=null)
    {
      return new LineDO { From = ConvertPositionWorld2Pixel(new Point(CurrentViewport.Left, pos)),
                          To = ConvertPositionWorld2Pixel(new Point(CurrentViewport.Right, pos)),
                          Color = color, Thickness = thickness,
                          LinePattern = pattern
      };
    }

  }
}
