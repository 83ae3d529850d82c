/*
 * Gives a two-dimensional color-table controller the same right-button panning as the
 * one-dimensional version, with its own grabbing cursor, and forwards render notifications as
 * OnZoomRendered.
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
    public abstract partial class ZoomSupporting2DController : Renderer2DControlController
    {
        protected MouseCatchingLayer _MouseLayer;

        private IMouseZoomController _ZoomController;

        public event Action OnZoomRendered;


        public void SetZoomController(IMouseZoomController controller)
        {
            _ZoomController = controller;
            InitZoomCommands( );
        }

        private void _DataRenderLayer_OnRendered1( )
        {
            OnZoomRendered?.Invoke( );
        }

        private void ZoomStateMouseMovePressedRightButton(Tuple<Point, Point> p)
        {
            // Only the second point of the pair is used as the new window position.
            _ZoomController.MoveZoomWindow(p.Item2);
        }

        /// <summary>
        /// Built from resource bytes when the controller is created, so each instance holds its own
        /// cursor.
        /// </summary>
        private Cursor _grabbinghand = new Cursor( new MemoryStream( Resources.grabbing ) );

        private void ZoomStateMouseDownRight( Tuple< Point, Point > p )
        {
            if( _ZoomController.PanAvailable( ) )
            {
                _ControlViewModel.CurrentCursor = _grabbinghand;
            }
        }

        /// <summary>
        /// Resets to the arrow whether or not the press changed the cursor.
        /// </summary>
        private void ZoomMouseUpCommand(Tuple<Point, Point> point)
        {
            _ControlViewModel.CurrentCursor = System.Windows.Input.Cursors.Arrow;
        }
    }
}
