/*
 * Describes a view to the code that uses it: the bitmap and data sizes, the initial and current
 * viewports, the pixel and sample convertors, and change events for these. The main-control
 * variant also accepts a new bitmap size and a refresh request.
 */
using System;
using System.Windows;
using GraphicTypes;

namespace DataViewControlLayering
{
    public interface IViewDescriptor
    {
        event Action InitViewportSet;
        event Action BitmapSizeChanged;
        event Action ViewportChanged;
        event Action DataSizeChanged;

        Size BitmapSize { get; }
        Viewport InitViewport { get; }
        Viewport CurrentViewport { get; set; }
        Size DataSize { get; }
        Size RenderDataSize { get; }

        IViewCoordinateConvertor PixelConvertor { get; }
        ISampleCoordinateConvertor SampleConvertor { get; }
    }

    public interface IViewDescriptorMainControl : IViewDescriptor
    {
        void UpdateBitmapSize(Size size);
        void Refresh();
    }
}
