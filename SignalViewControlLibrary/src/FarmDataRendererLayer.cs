/*
 * Render layer that runs a FarmRenderingEngine on its own thread and talks to it only through
 * queued messages. Viewport changes become ZoomHorizonalMessage and colour tables become
 * ColorTableMessage. Initialize must run before any message is pushed, and OnRendererStarted tells
 * the caller once the engine's context exists. The explicit IRendererLayer members forward to the
 * base class.
 */
using System;
using System.Runtime.Remoting;
using System.Windows;
using RenderingEngine;
using ColorTables;
using DataViewControlLayering;
using DataViewControlsRenderingLayers;
using DataViewControlsDrawingLayers;
using GraphicTypes;
using VisualizationComponentInterfaces;
using VisualControlElements;
using WPFShared;

namespace SignalViewControlLibrary
{
    public class FarmDataRendererLayer : DataRendererLayer, IRendererLayer
    {
        protected FarmRenderingEngine _renderer;

        protected override void InitializeViewModel()
        {
            _ImageViewModel = new BitmapImageViewVM();
        }

        public event Action<IRendererLayer> OnRendererStarted;

        public void Initialize(string threadName = "")
        {
            Renderer = _renderer = new FarmRenderingEngine();
            _renderer.OnContextCreated += _renderer_OnContextCreated;
            // The caller's name is appended in parentheses when one is given, so "Left" gives
            // "Farm data renderer (Left)"; an empty name gives the bare one.
            _renderer.LaunchRenderingThread("Farm data renderer" + (String.IsNullOrEmpty(threadName)?"":" (" + threadName + ")"));
        }

        private void _renderer_OnContextCreated()
        {
            // Unsubscribes itself so OnRendererStarted fires only once per Initialize.
            _renderer.OnContextCreated -= _renderer_OnContextCreated;
            OnRendererStarted?.Invoke(this);
        }

        protected override void UpdateViewport()
        {
            Rect limits = ConvertCurrentViewportToSamples();
            
            RenderingEngine.ZoomHorizonalMessage ms = new ZoomHorizonalMessage();
            // Left and Width are truncated to whole samples: a viewport from 10.7 to 50.2 samples
            // gives Start 10 and Length 39.
            ms.Start  = (int)limits.Left;
            ms.Length = (int)limits.Width;
            PushMessageToRenderer(ms);
        }

        public void SetColorTable(ColorTable ct)
        {
            PushMessageToRenderer(new ColorTableMessage() { Table = ct });
        }

        event Action IRendererLayer.OnRendered // simple event redirection for interface usage
        {
            add
            {
                base.OnRendered += value;
            }
            remove
            {
                base.OnRendered -= value;
            }
        }

        void IRendererLayer.Render()
        {
            base.Render();
        }

        bool IRendererLayer.ImmediateRenderer
        {
            set { base.ImmediateRenderer = value; }
        }
    }
}
