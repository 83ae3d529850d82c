/*
 * Adds a single renderer layer to the layered controller and relays its start and render events.
 * When the layer reports that its renderer started, the handler detaches itself and applies the
 * stored immediate-rendering flag. It then lets the subclass finish setup, sizes the descriptor's
 * bitmap and raises OnRendererStarted.
 */
using System;
using DataViewControlLayering;
using WPFShared;

namespace VisualisationControlBase
{
    public abstract class RendererBasedControlController : Layered2DControlController
    {
        protected IRendererLayer _RendererLayer;


        public event Action OnRendererStarted;
        public event Action OnRendered;

        protected abstract void FinishInit( );

        protected RendererBasedControlController() : base( )
        {
        }

        protected void _DataRenderLayer_OnRendererStarted( IRendererLayer sender )
        {
            if( sender != null )
            {
                sender.OnRendererStarted -= _DataRenderLayer_OnRendererStarted;
            }
            _RendererLayer.ImmediateRenderer = _ImmediateRenderer;
            FinishInit( );
            UpdateViewDescriptorBitmapSize( );
            OnRendererStarted?.Invoke( );
        }

        protected void _DataRenderLayer_OnRendered()
        {
            OnRendered?.Invoke();
        }



        /// <summary>
        /// Needs the renderer layer to have been set by the subclass.
        /// </summary>
        public void Render()
        {
            _RendererLayer.Render();
        }


        /// <summary>
        /// Kept here so that a value set before the layer exists is applied when its renderer
        /// starts.
        /// </summary>
        private bool _ImmediateRenderer = true;

        public bool ImmediateRenderer
        {
            set
            {
                _ImmediateRenderer = value;
                if( _RendererLayer != null )
                {
                    _RendererLayer.ImmediateRenderer = _ImmediateRenderer;
                }
            }
        }

        public override void Dispose()
        {
            if( _RendererLayer != null )
            {
                // The layer must implement IDisposable, or the cast throws.
                _RendererLayer.OnRendered -= _DataRenderLayer_OnRendered;
                ( (IDisposable)_RendererLayer ).Dispose();
            }
            base.Dispose();
        }
    }
}
