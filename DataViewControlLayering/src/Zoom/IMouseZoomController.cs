/*
 * Declares the mouse zoom contract: wheel zoom around a point, dragging the zoomed window, and a
 * check for whether panning is available.
 */
using System;
using System.Windows;
using DataViewControlLayering.Zoom;

namespace DataViewControlLayering.Zoom
{
    public interface IMouseZoomController
    {
        void MouseWheelReaction(Tuple<Point, double> args);
        void MoveZoomWindow(Point p);
        bool PanAvailable();
    }
}
