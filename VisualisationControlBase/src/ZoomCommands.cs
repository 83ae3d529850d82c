using System;
using System.Windows;
using WPFShared;

namespace VisualisationControlBase
{
    public abstract partial class ZoomSupporting1DController
    {
        /// <summary>
        /// Hands the mouse layer's right button to panning and its wheel to zooming; _MouseLayer
        /// must exist before the zoom controller is set.
        /// </summary>
        private void InitZoomCommands()
        {
            _MouseLayer.MouseDownRightCommand = new RelayCommand<Tuple<Point, Point>>(ZoomStateMouseDownRight);
            _MouseLayer.MouseUpRightCommand = new RelayCommand<Tuple<Point, Point>>(ZoomMouseUpCommand);
            _MouseLayer.MouseMovePressedRightButtonCommand = new RelayCommand<Tuple<Point, Point>>(ZoomStateMouseMovePressedRightButton);
            _MouseLayer.MouseWheelCommand = new RelayCommand<Tuple<Point, double>>(_zoomController.MouseWheelReaction);
        }
    }

    public abstract partial class ZoomSupporting2DController
    {
        /// <summary>
        /// Same wiring as the 1D controller.
        /// </summary>
        private void InitZoomCommands()
        {
            _MouseLayer.MouseDownRightCommand = new RelayCommand<Tuple<Point, Point>>(ZoomStateMouseDownRight);
            _MouseLayer.MouseUpRightCommand = new RelayCommand<Tuple<Point, Point>>(ZoomMouseUpCommand);
            _MouseLayer.MouseMovePressedRightButtonCommand = new RelayCommand<Tuple<Point, Point>>(ZoomStateMouseMovePressedRightButton);
            _MouseLayer.MouseWheelCommand = new RelayCommand<Tuple<Point, double>>(_ZoomController.MouseWheelReaction);
        }
    }
}
