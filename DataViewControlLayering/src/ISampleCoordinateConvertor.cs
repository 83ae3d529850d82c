/*
 * Declares conversions from world coordinates to sample coordinates for points, rectangles and
 * sizes, one conversion back to world, and two viewport-to-sample rectangle mappings.
 */
using System.Windows;

namespace DataViewControlLayering
{
    public interface ISampleCoordinateConvertor
    {
        Rect ConvertWindowParametersToSamples(Viewport currentViewport);
        Rect ConvertWindowParametersToSamples_Transposed(Viewport currentViewport);
        Point ConvertPositionWorld2Samples(Point p);
        Point ConvertPositionSamples2World(Point p);
        Rect ConvertRectWorld2Samples(Rect p);
        Size ConvertSizeWorld2Samples(Size size_w);
    }
}
