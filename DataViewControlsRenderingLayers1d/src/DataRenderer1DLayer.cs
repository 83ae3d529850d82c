/*
 * Abstract base for layers that draw one-dimensional data with a rendering engine chosen by each
 * subclass through AssignRenderer. Initialize creates the engine, subscribes to its
 * context-created event and starts its rendering thread. Once the context exists, the cached
 * orientation is copied to the engine and OnRendererStarted is raised. UpdateViewport converts the
 * current viewport into sample coordinates and queues it to the engine as a horizontal zoom
 * message. The IRendererLayer members forward to the inherited OnRendered event, Render method and
 * ImmediateRenderer property.
 */
using RenderingEngine;
using System;
using System.Windows;
using DataViewControlLayering;
using DataViewControlsRenderingLayers;
using VisualControlElements;
using VisualizationComponentInterfaces;

namespace DataViewControlsRenderingLayers1d
{
    public abstract class DataRenderer1DLayer
        : DataRendererLayer
        , IRendererLayer
    {
        public event Action<IRendererLayer> OnRendererStarted;

        /// <summary>
        /// Renderer for this layer
        /// </summary>
        protected IRenderingEngine1D<ColorData> _renderer1D;

        /// <summary>
        /// Orientation is cached here because the engine may not exist yet; it reaches the engine
        /// only in _renderer1D_OnContextCreated, and setting IsVertical changes nothing else.
        /// </summary>
        bool _IsVertical = false;

        protected abstract IRenderingEngine1D<ColorData> AssignRenderer();

        /// <summary>
        /// Default constructor
        /// </summary>
        public DataRenderer1DLayer()
        {
        }

        /// <summary>
        /// Bind the view model to this layer
        /// </summary>
        protected override void InitializeViewModel()
        {
            _ImageViewModel = new BitmapImageViewVM();
        }

        public void Initialize(string threadName = "")
        {
            // One engine instance is stored both in the inherited Renderer and in the typed field
            // used for orientation and for unsubscribing in Dispose.
            Renderer = _renderer1D = AssignRenderer();
            // The handler is attached before the thread is launched, so it is already in place
            // when the engine can first raise OnContextCreated.
            _renderer1D.OnContextCreated += _renderer1D_OnContextCreated;
            // With threadName "A" the thread is named "1D data renderer (A)"; a null or empty name
            // gives "1D data renderer".
            _renderer1D.LaunchRenderingThread("1D data renderer" + (string.IsNullOrEmpty(threadName) ? "" : " (" + threadName + ")"));
        }

        void _renderer1D_OnContextCreated()
        {
            _renderer1D.IsVertical = this._IsVertical;
            OnRendererStarted?.Invoke(this);
        }

        public bool IsVertical
        {
            set
            {
                _IsVertical = value;
            }
        }

        protected override void UpdateViewport()
        {
            Rect dataViewPort;

            if (_IsVertical)
            {
                // When we are in tranposed mode, i.e. IsVertical == true,  we actually not changing the viewport. We are only asking the renderer to rotate the context.
                dataViewPort = ConvertCurrentViewportToSamples_Transposed();
            }
            else
            {
                dataViewPort = ConvertCurrentViewportToSamples();
            }

            // The casts truncate toward zero, so a viewport with Left 10.7 and Width 99.9 is sent
            // as Start 10 and Length 99.
            var viewport = new ZoomHorizonalMessage
            {
                Start = (int)dataViewPort.Left,
                Length = (int)dataViewPort.Width
            };

            // start the rendering
            PushMessageToRenderer(viewport);
        }

        public override void Dispose()
        {
            // The field is still null if Initialize was never called, so there is no handler to
            // remove.
            if (_renderer1D != null)
                _renderer1D.OnContextCreated -= _renderer1D_OnContextCreated;

            base.Dispose();
        }

        #region IRendererLayer Members

        event Action IRendererLayer.OnRendered
        {
            add { OnRendered += value; }
            remove { OnRendered -= value; }
        }

        void IRendererLayer.Render()
        {
            this.Render();
        }

        bool IRendererLayer.ImmediateRenderer
        {
            set { this.ImmediateRenderer = value; }
        }

        #endregion
    }
}
