/*
 * Adds right-button panning to a one-dimensional renderer controller. Pressing the right button
 * shows a grabbing cursor when the zoom controller allows panning. Moving with the button held
 * moves the zoom window to the pointer's second point, and releasing restores the arrow cursor.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using static System.Windows.Input.Cursors;

using DataViewControlLayering;
using DataViewControlLayering.Zoom;
using WPFShared;

namespace VisualisationControlBase
{
    public abstract partial class ZoomSupporting1DController : RendererBasedControlController
    {
        protected MouseCatchingLayer _MouseLayer;

        protected Cursor Cursors_GrabbingHand = new Cursor( new MemoryStream( Resources.grabbing ) );

        private IMouseZoomController _zoomController;

        /// <summary>
        /// The handlers use this controller without a null check, so it must be set before any
        /// mouse input reaches them.
        /// </summary>
        public void SetZoomController( IMouseZoomController controller )
        {
            _zoomController = controller;
            InitZoomCommands();
        }

        protected void ZoomStateMouseDownRight( Tuple< Point, Point > p )
        {
            if( _zoomController.PanAvailable() )
            {
                _ControlViewModel.CurrentCursor = Cursors_GrabbingHand;
            }
        }

        protected void ZoomMouseUpCommand( Tuple< Point, Point > point )
        {
            _ControlViewModel.CurrentCursor = System.Windows.Input.Cursors.Arrow;
        }



        protected void ZoomStateMouseMovePressedRightButton( Tuple< Point, Point > p )
        {
            _zoomController.MoveZoomWindow( p.Item2 );
        }
    }
}
