/*
 * Each subclass picks the rendering engine through CreateRenderingEngine. Initialize creates that
 * engine, stores it as the base Renderer and in _renderer, waits for its context through
 * OnContextCreated and starts its thread. Every setting method and write-only property builds one
 * message and hands it to PushMessageToRenderer, so the layer keeps no copy of what it sent.
 * BeginDataLoading and EndDataLoading suspend and resume the engine, and they do nothing before
 * Initialize. The IRendererLayer members only forward to the base layer.
 */
namespace VolumeViewControlLibrary
{
    using System;

    using ColorTables;

    using DataViewControlLayering;

    using DataViewControlsRenderingLayers;

    using OpenTKBasedRenderer3D;

    using RenderingEngine;

    using VisualControlElements;

    /// <summary>
    /// Image layer of a 2D volume view: drives its volume rendering engine on its own thread and
    /// shows the engine's images. The settings of the view are passed on as engine messages.
    /// </summary>
    public abstract class Volume2DRendererLayer : DataRendererLayer, IRendererLayer
    {
        /// <summary>
        /// The same engine instance as the base Renderer, kept under its 2D engine type for the
        /// thread, context and suspend calls; it is null until Initialize runs.
        /// </summary>
        protected VolumeData2DRenderingEngine _renderer;

        /// <summary>
        /// Called by Initialize every time that runs; the B-, C- and D-scan subclasses below differ
        /// only in the engine they return.
        /// </summary>
        protected abstract VolumeData2DRenderingEngine CreateRenderingEngine();

        /// <summary>
        /// The layer's images are shown through a bitmap image view model.
        /// </summary>
        protected override void InitializeViewModel()
        {
            _ImageViewModel = new BitmapImageViewVM();
        }

        public event Action<IRendererLayer> OnRendererStarted;

        /// <summary>
        /// The handler is attached before the thread is launched, so a context created as soon as
        /// the thread starts still reaches it. Thread name example: threadName "B" gives "Volume 2D
        /// renderer (B)", and null or empty gives "Volume 2D renderer".
        /// </summary>
        public void Initialize(string threadName = "")
        {
            Renderer = _renderer = CreateRenderingEngine();
            _renderer.OnContextCreated += Renderer_OnContextCreated;
            _renderer.LaunchRenderingThread("Volume 2D renderer" + (String.IsNullOrEmpty(threadName) ? "" : " (" + threadName + ")"));
        }

        private void Renderer_OnContextCreated()
        {
            // Detaching first makes OnRendererStarted fire once for this engine, even if the
            // engine raises OnContextCreated again.
            _renderer.OnContextCreated -= Renderer_OnContextCreated;
            OnRendererStarted?.Invoke(this);
        }

        public void BeginDataLoading()
        {
            // Meant to pair with EndDataLoading; the null-conditional call makes both do nothing
            // before Initialize.
            _renderer?.SuspendProcess();
        }

        public void EndDataLoading()
        {
            _renderer?.ResumeProcess();
        }

        public void SetVolumeSize(VolumeSize volumeSize)
        {
            // All six values of VolumeSize go into one message, so the engine receives the
            // dimensions and sizes together.
            PushMessageToRenderer(new SetVolumeSizeMessage
            {
                DimX = volumeSize.DimX, DimY = volumeSize.DimY, DimZ = volumeSize.DimZ,
                SizeX = volumeSize.SizeX, SizeY = volumeSize.SizeY, SizeZ = volumeSize.SizeZ
            });
        }

        public void SetVolumeData(ushort[] data)
        {
            PushMessageToRenderer(new SetVolumeDataMessage { Data = data });
        }

        public void SetIsoSurfaceColor(byte r, byte g, byte b)
        {
            PushMessageToRenderer(new SetIsoSurfaceColorMessage { R = r, G = g, B = b });
        }

        /// <summary>
        /// Write-only: the table goes to the engine and cannot be read back from the layer.
        /// </summary>
        public ColorTable ColorTable
        {
            set { PushMessageToRenderer(new SetVolumeColorTableMessage { Table = value }); }
        }

        public void SetSliceXIndex(int posInd) { SetSliceIndex(SetSliceGateMessage.DimensionEnum.X, posInd); }
        public void SetSliceYIndex(int posInd) { SetSliceIndex(SetSliceGateMessage.DimensionEnum.Y, posInd); }
        public void SetSliceZIndex(int posInd) { SetSliceIndex(SetSliceGateMessage.DimensionEnum.Z, posInd); }

        /// <summary>
        /// The X, Y and Z wrappers differ only in the axis value; slices and gates share the
        /// DimensionEnum of SetSliceGateMessage.
        /// </summary>
        private void SetSliceIndex(SetSliceGateMessage.DimensionEnum dimension, int posInd)
        {
            PushMessageToRenderer(new SetSliceIndexMessage { Dimension = dimension, Index = posInd });
        }

        public void SetGateXIndex(int beginInd, int endInd) { SetGateIndex(SetSliceGateMessage.DimensionEnum.X, beginInd, endInd); }
        public void SetGateYIndex(int beginInd, int endInd) { SetGateIndex(SetSliceGateMessage.DimensionEnum.Y, beginInd, endInd); }
        public void SetGateZIndex(int beginInd, int endInd) { SetGateIndex(SetSliceGateMessage.DimensionEnum.Z, beginInd, endInd); }

        private void SetGateIndex(SetSliceGateMessage.DimensionEnum dimension, int beginInd, int endInd)
        {
            // Begin and end indices are passed as given, with no ordering or range check here.
            PushMessageToRenderer(new SetGateIndexMessage { Dimension = dimension, BeginIndex = beginInd, EndIndex = endInd });
        }

        /// <summary>
        /// Truncated, the view shows only what lies inside the gates of all three axes; otherwise
        /// only the gates of its own axis apply.
        /// </summary>
        public void Truncate(bool b)
        {
            PushMessageToRenderer(new UseAllGates { Use = b });
        }

        public void SetMipView() { SetViewMode(ChangeViewModeMessage.ViewModeEnum.MIP); }
        public void SetTextureView() { SetViewMode(ChangeViewModeMessage.ViewModeEnum.TEXTURE); }
        public void SetIsoView() { SetViewMode(ChangeViewModeMessage.ViewModeEnum.ISO); }
        public void SetSlicedView() { SetViewMode(ChangeViewModeMessage.ViewModeEnum.SLICES); }

        private void SetViewMode(ChangeViewModeMessage.ViewModeEnum mode)
        {
            PushMessageToRenderer(new ChangeViewModeMessage { ViewMode = mode });
        }

        /// <summary>
        /// Each assignment pushes a new message, even when the value equals the last one sent;
        /// nothing is stored in the layer.
        /// </summary>
        public float SoftwareGain
        {
            set { PushMessageToRenderer(new SetVolumeGainMessage { Gain = value }); }
        }

        public float Threshold
        {
            set { PushMessageToRenderer(new SetVolumeThresholdMessage { Threshold = value }); }
        }

        public float Opacity
        {
            set { PushMessageToRenderer(new SetVolumeOpacityMessage { Opacity = value }); }
        }

        public float IsoLevel
        {
            set { PushMessageToRenderer(new SetIsoLevelMessage { IsoLevel = value }); }
        }

        /// <summary>
        /// These explicit interface members route IRendererLayer callers to the base layer's
        /// OnRendered event, Render and ImmediateRenderer.
        /// </summary>
        event Action IRendererLayer.OnRendered
        {
            add { base.OnRendered += value; }
            remove { base.OnRendered -= value; }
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

    public class VolumeBscanRendererLayer : Volume2DRendererLayer
    {
        protected override VolumeData2DRenderingEngine CreateRenderingEngine()
        {
            return new VolumeDataBscanRenderingEngine();
        }
    }

    public class VolumeCscanRendererLayer : Volume2DRendererLayer
    {
        protected override VolumeData2DRenderingEngine CreateRenderingEngine()
        {
            return new VolumeDataCscanRenderingEngine();
        }
    }

    public class VolumeDscanRendererLayer : Volume2DRendererLayer
    {
        protected override VolumeData2DRenderingEngine CreateRenderingEngine()
        {
            return new VolumeDataDscanRenderingEngine();
        }
    }
}
