/*
 * Provides a base for offscreen renderers driven by the mouse. A subclass supplies RendererBody,
 * and RenderColors draws it through the owned camera into an offscreen buffer, then returns the
 * pixels. Button-down calls record the start point and pick a mode. MouseButtonMove turns each
 * pointer step into a camera pan, zoom or rotation, and MouseButtonUp ends the drag. SetBitmapSize
 * must set a nonzero size before RenderColors returns any pixels.
 */
using OpenTK.Graphics;

namespace VolumeDataSimpleRenderer3D
{
    public abstract class MouseBehaviourRenderer
    {
        protected OffscreenRenderer _OffscreenRenderer;
        protected Camera _worldCamera;
        /// <summary>
        /// Set by the button-down methods and reset to Standard by MouseButtonUp; MouseButtonMove
        /// does nothing while it is Standard.
        /// </summary>
        protected MouseMode _mouseMode;
        /// <summary>
        /// Pointer position from the last button-down or move. MouseButtonMove briefly reuses these
        /// fields to hold the step, then overwrites them with the new position.
        /// </summary>
        protected float _fXPrev;
        protected float _fYPrev;

        protected enum MouseMode
        {
            Standard,
            Panning,
            Zooming,
            Rotating
        };

        protected abstract void RendererBody();

        /// <summary>
        /// The clear color is transparent, so pixels where nothing is drawn come back with zero
        /// alpha.
        /// </summary>
        public MouseBehaviourRenderer()
        {
            _OffscreenRenderer = new OffscreenRenderer();
            _worldCamera = new Camera()
            {
                ClearColor = Color4.Transparent
            };
        }

        public void SetBitmapSize(int width, int height)
        {
            _worldCamera.ViewportWidth = width;
            _worldCamera.ViewportHeight = height;
        }

        /// <summary>
        /// A zero width or height returns null with both sizes set to 0. Otherwise the offscreen
        /// buffer is sized to the viewport, and the camera's viewport and matrices are applied
        /// before RendererBody draws into it.
        /// </summary>
        public virtual byte[] RenderColors(out int width, out int height)
        {
            if (_worldCamera.ViewportWidth == 0 || _worldCamera.ViewportHeight == 0)
            {
                width = 0;
                height = 0;
                return null;
            }

            _OffscreenRenderer.SetBitmapSize(_worldCamera.ViewportWidth, _worldCamera.ViewportHeight);
            _worldCamera.ActivateViewport();
            _worldCamera.ApplyMatrices();

            return _OffscreenRenderer.RenderToColors(() => { RendererBody(); }, out width, out height, true);
        }

        /// <summary>
        /// Releases nothing here; subclasses may override it.
        /// </summary>
        public virtual void Dispose()
        {
        }

        public void MouseButtonDownRotating(int x, int y)
        {
            _mouseMode = MouseMode.Rotating;
            _fXPrev = x;
            _fYPrev = y;
        }

        public void MouseButtonDownPanning(int x, int y)
        {
            _mouseMode = MouseMode.Panning;
            _fXPrev = x;
            _fYPrev = y;
        }

        public void MouseButtonDownZooming(int x, int y)
        {
            _mouseMode = MouseMode.Zooming;
            _fXPrev = x;
            _fYPrev = y;
        }

        public void MouseButtonUp()
        {
            _mouseMode = MouseMode.Standard;
        }

        public virtual void MouseButtonMove(int x, int y)
        {
            if (_mouseMode == MouseMode.Standard) return;

            switch (_mouseMode)
            {
                case MouseMode.Panning:
                    // Example: a drag from x 100 to 110 gives a step of 10, and Translate receives
                    // -10 horizontally; the vertical step passes through with its sign kept.
                    _fXPrev = (x - _fXPrev)*1f;
                    _fYPrev = (y - _fYPrev)*1f;
                    _worldCamera.Translate(-_fXPrev, _fYPrev);
                    break;
                case MouseMode.Zooming:
                    // Zooming uses only the vertical step, scaled by a quarter: moving 8 pixels
                    // down passes 2 to Zoom.
                    _fYPrev = (y - _fYPrev)*1f/4f;
                    _worldCamera.Zoom(_fYPrev);
                    break;
                case MouseMode.Rotating:
                    // Rotation steps are also quartered; the vertical step goes to Rotate's first
                    // argument and the negated horizontal step to its second.
                    _fXPrev = (x - _fXPrev)*1f/4f;
                    _fYPrev = (y - _fYPrev)*1f/4f;
                    _worldCamera.Rotate(_fYPrev, -_fXPrev, 0);
                    break;
            }

            // Both fields end as the current position, whichever mode ran, so the next move
            // measures from here.
            _fXPrev = x;
            _fYPrev = y;
        }

        public void MouseWheelTurn(int delta)
        {
            // A delta of 120 passes -6 to Zoom.
            _worldCamera.Zoom(-(float)delta/20);
        }
    }
}
