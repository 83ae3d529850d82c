/*
 * Declares two-way conversions between world and pixel coordinates, with positions and distances
 * handled by separate methods.
 */
using System.Windows;
namespace DataViewControlLayering
{
    public interface IViewCoordinateConvertor
    {
        Point ConvertPositionWorld2Pixel(Point p);
        Point ConvertPositionPixel2World(Point p);
        Point ConvertDistancePixel2World(Point delta);
        Point ConvertDistanceWorld2Pixel(Point delta);
    }
}
