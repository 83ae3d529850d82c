namespace VolumeViewControlLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;

    using ColorTables;

    using DataViewControlsDrawingLayers;
    using DataViewControlLayering;
    using DataViewControlLayering.Zoom;

    using Rules;

    using VisualisationControlBase;

    /// <summary>
    /// Abstract class for 2D regions of 3D volume views.
    /// </summary>
    public abstract class Volume2DViewController : ZoomSupporting2DController
    {
        /// <summary>
        /// View model.
        /// </summary>
        protected Volume2DViewViewModel _viewModel;

        /// <summary>
        /// Bascan volume renderer.
        /// </summary>
        protected Volume2DRendererLayer _ImageLayer;

        /// <summary>
        /// Cross cursor layer.
        /// </summary>
        protected ComplexCursorLayer _CrossCursorLayer;

        /// <summary>
        /// View descriptor.
        /// </summary>
        protected Volume2DViewDescriptor _descriptor;

        /// <summary>
        /// Zoom controller.
        /// </summary>
        protected Volume2DZoomController _zoomController;

        /// <summary>
        /// Inside rules.
        /// </summary>
        protected InsideRulesLayer _RulesLayer;

        /// <summary>
        /// Bitmap ratio.
        /// </summary>
        protected float _bitmapRatio = 1f;

        /// <summary>
        /// Initializes ViewModel.
        /// </summary>
        /// <returns>ViewModel</returns>
        protected override VisualisationControlBaseVM InitViewModel()
        {
            // The view model is also kept in a typed field so the setters below reach it without
            // casting. It takes its load and resize commands from the base class and starts with a
            // black background.
            _viewModel = new Volume2DViewViewModel
            {
                SetSizeOnLoadedCommand = this.SetSizeOnLoadedCommand,
                SizeChangedCommand = this.SizeChangedCommand,
                BackColor = Brushes.Black
            };

            return _viewModel;
        }

        /// <summary>
        /// Finishes initialization process after creation.
        /// </summary>
        protected override void FinishInit()
        {
            // Runs after InitLayers. The cursor and mouse layers it created are used below without
            // null checks.
            this.CreateDescriptorAndZoom();

            this._CrossCursorLayer.CursorChanged += CrossCursorLayer_CursorChanged;
            this._CrossCursorLayer.CursorMovedEvent += CrossCursorLayer_CursorMovedEvent;
            this._CrossCursorLayer.ZoomRequestEvent += CrossCursorLayer_ZoomRequestEvent;

            // Mouse input caught by the mouse layer goes straight to the cursor layer's commands,
            // so moving, dragging, clicking and double-clicking all drive the cursor.
            this._MouseLayer.MouseMoveCommand = _CrossCursorLayer.MouseMoveCommand;
            this._MouseLayer.MouseMovePressedLeftButtonCommand = _CrossCursorLayer.MouseMovePressedLeftCommand;
            this._MouseLayer.MouseDownLeftCommand = _CrossCursorLayer.MouseDownLeftCommand;
            this._MouseLayer.MouseUpLeftCommand = _CrossCursorLayer.MouseUpLeftCommand;
            this._MouseLayer.MouseDoubleClickLeftCommand = _CrossCursorLayer.MouseDoubleClickLeftCommand;
        }

        /// <summary>
        /// Creates layers.
        /// </summary>
        /// <returns>List of layers</returns>
        protected override List<ViewControlLayer> InitLayers()
        {
            // CreateLayer also assigns _ImageLayer as a side effect. It must run before the list
            // below is built, because the list reads _ImageLayer, not _RendererLayer.
            this._RendererLayer = this.CreateLayer();
            this._RulesLayer = new InsideRulesLayer();
            this._CrossCursorLayer = new ComplexCursorLayer();

            this._CrossCursorLayer.IsVerticalLineVisible = true;
            this._CrossCursorLayer.IsHorizontalLineVisible = true;

            this._MouseLayer = new MouseCatchingLayer();

            var layers = new List<ViewControlLayer>
            {
                this._ImageLayer,
                this._RulesLayer,
                this._CrossCursorLayer,
                this._MouseLayer
            };

            return layers;
        }

        /// <summary>
        /// Initializes renderers.
        /// </summary>
        /// <param name="controllerName">orientation of volume</param>
        protected override void InitializeRenderers(string controllerName = "")
        {
            // Subscribing before Initialize means a start raised during initialization still
            // reaches the handler.
            this._ImageLayer.OnRendererStarted += this._DataRenderLayer_OnRendererStarted;
            this._ImageLayer.Initialize(controllerName);
        }

        /// <summary>
        /// Creates the descriptor.
        /// </summary>
        protected void CreateDescriptorAndZoom()
        {
            // The same descriptor object is held by the base ViewDescriptor, by the typed field
            // and by the zoom controller. The controller receives it before it is registered.
            this._descriptor = new Volume2DViewDescriptor();
            this.ViewDescriptor = this._descriptor;

            this._zoomController = new Volume2DZoomController();
            this._zoomController.SetBscanDescriptor(this._descriptor);

            this.SetZoomController(this._zoomController);

            this._zoomController.ZoomChangedEvent += ZoomController_ZoomChangedEvent;
            this._zoomController.ZoomMovedEvent += ZoomController_ZoomMovedEvent;

            // Runs last so the bitmap size is written into the descriptor just created.
            this.UpdateViewDescriptorBitmapSize();
        }

        /// <summary>
        /// Creates layer.
        /// </summary>
        /// <returns>Renderer layer</returns>
        protected abstract IRendererLayer CreateLayer();

        /// <summary>
        /// Computes size and map properties.
        /// </summary>
        /// <param name="volumeSize">Volume size summary</param>
        /// <param name="width">Width of image</param>
        /// <param name="height">Height of image</param>
        /// <param name="left">x-coordinate of left edge</param>
        /// <param name="right">x-coordinate of right edge</param>
        /// <param name="top">y-coordinate of top edge</param>
        /// <param name="bottom">y-coordinate of bottom edge</param>
        protected abstract void ComputeDescriptorSizes(
            VolumeSize volumeSize,
            out int width,
            out int height,
            out float left,
            out float right,
            out float top,
            out float bottom);

        /// <summary>
        /// Sets image viewport from sizes subvolume.
        /// </summary>
        /// <param name="volumeSize">Volume size summary</param>
        protected void SetDataViewport(VolumeSize volumeSize)
        {
            int width, height;
            float left, right, top, bottom;
            this.ComputeDescriptorSizes(volumeSize, out width, out height, out left, out right, out top, out bottom);

            // DataSize counts samples, while DataViewport spans the physical extent from origin to
            // origin plus size. Take a B-scan with DimX 200, DimZ 100, OriginX 10, SizeX 50,
            // OriginZ 0 and SizeZ 25: DataSize is 200 by 100, and the viewport runs from (10, 0)
            // to (60, 25).
            this._descriptor.DataSize = new Size(width, height);

            this._descriptor.DataViewport = new Viewport
            {
                TopLeft = new Point(left, top),
                BottomRight = new Point(right, bottom),
            };
        }

        /// <summary>
        /// Disposes all external resources.
        /// </summary>
        public override void Dispose()
        {
            // Each layer is checked for null so Dispose still completes if InitLayers never ran.
            if (this._MouseLayer != null)
            {
                this._MouseLayer.Dispose();
            }

            if (this._CrossCursorLayer != null)
            {
                // Handlers are detached before the layer is disposed, so its events no longer hold
                // a reference to this controller.
                this._CrossCursorLayer.CursorChanged -= CrossCursorLayer_CursorChanged;
                this._CrossCursorLayer.CursorMovedEvent -= CrossCursorLayer_CursorMovedEvent;
                this._CrossCursorLayer.ZoomRequestEvent -= CrossCursorLayer_ZoomRequestEvent;
                this._CrossCursorLayer.Dispose();
            }

            // Base disposal runs last, after the layers released here.
            base.Dispose();
        }

        /// <summary>
        /// Set background color.
        /// </summary>
        /// <value>background color</value>
        public Color BackgroundColor
        {
            set
            {
                // A new brush is built from the colour on every set. InitViewModel must have run
                // first.
                this._viewModel.BackColor = new SolidColorBrush(value);
            }
        }

        /// <summary>
        /// Sets new descriptor for image scrolling rendering.
        /// </summary>
        public virtual void SetScrolling()
        {
            // Zoom is reset before each fit mode switch, here and in the two methods below, so the
            // new mode starts from an unzoomed view.
            this._zoomController.ResetZoom();
            this._descriptor.SetScrolling();
        }

        /// <summary>
        /// Sets new descriptor for image keeping proportion rendering.
        /// </summary>
        public virtual void SetKeepProportion()
        {
            this._zoomController.ResetZoom();
            this._descriptor.SetKeepProportion();
        }

        /// <summary>
        /// Sets new descriptor for image fit to screen rendering.
        /// </summary>
        public virtual void SetFitToScreen()
        {
            this._zoomController.ResetZoom();
            this._descriptor.SetFitToScreen();
        }

        /// <summary>
        /// Rules color.
        /// </summary>
        /// <value>color of rules</value>
        public Color RuleColor
        {
            set
            {
                this._RulesLayer.RulesColor = value;
            }
        }

        /// <summary>
        /// Gets or sets left rule visibility.
        /// </summary>
        /// <value>left rule visibility</value>
        public bool LeftRuleVisible
        {
            set
            {
                this._RulesLayer.LeftRuleVisible = value;
            }
        }

        /// <summary>
        /// Gets or sets right rule visibility.
        /// </summary>
        /// <value>right rule visibility</value>
        public bool RightRuleVisible
        {
            set
            {
                this._RulesLayer.RightRuleVisible = value;
            }
        }

        /// <summary>
        /// Gets or sets top rule visibility.
        /// </summary>
        /// <value>top rule visibility</value>
        public bool TopRuleVisible
        {
            set
            {
                this._RulesLayer.TopRuleVisible = value;
            }
        }

        /// <summary>
        /// Gets or sets bottom rule visibility.
        /// </summary>
        /// <value>bottom rule visibility</value>
        public bool BottomRuleVisible
        {
            set
            {
                this._RulesLayer.BottomRuleVisible = value;
            }
        }

        /// <summary>
        /// Color of cursor.
        /// </summary>
        /// <value>color of cursor</value>
        public Color CursorColor
        {
            set
            {
                this._CrossCursorLayer.CursorColor = value;
            }
        }

        /// <summary>
        /// Sets full cross cursor mode.
        /// </summary>
        public void SetFullCrossCursor()
        {
            this._CrossCursorLayer.CursorType = ComplexCursorLayer.CursorTypeEnum.CrossFull;
        }

        /// <summary>
        /// Sets lopped cross cursor mode.
        /// </summary>
        public void SetLoppedCrossCursor()
        {
            this._CrossCursorLayer.CursorType = ComplexCursorLayer.CursorTypeEnum.CrossLopped;
        }

        /// <summary>
        /// Sets area cursor mode.
        /// </summary>
        public void SetAreaCursor()
        {
            this._CrossCursorLayer.CursorType = ComplexCursorLayer.CursorTypeEnum.Area;
        }

        /// <summary>
        /// Gets crossed cursor position [index].
        /// </summary>
        /// <value>current cursor position</value>
        public Point CrossCursorPosition_sample
        {
            get
            {
                return this._CrossCursorLayer.PositionInSamples;
            }
        }

        /// <summary>
        /// Gets current crossed cursor position [distance].
        /// </summary>
        /// <value>current cursor position</value>
        public Point CrossCursorPosition_mm
        {
            get
            {
                return this._CrossCursorLayer.Position;
            }
        }

        /// <summary>
        /// Gets current crossed cursor position [distance].
        /// </summary>
        /// <value>current cursor position</value>
        public double XCrossCursorPosition_mm
        {
            set
            {
                // Position is reassigned only when X actually changes, and the current Y is kept.
                // The comparison is exact on doubles.
                if (this._CrossCursorLayer.Position.X != value)
                {
                    this._CrossCursorLayer.Position = new Point(value, this._CrossCursorLayer.Position.Y);
                }
            }
        }

        /// <summary>
        /// Gets current crossed cursor position [distance].
        /// </summary>
        /// <value>current cursor position</value>
        public double YCrossCursorPosition_mm
        {
            set
            {
                // Same rule as the X setter, keeping the current X.
                if (this._CrossCursorLayer.Position.Y != value)
                {
                    this._CrossCursorLayer.Position = new Point(this._CrossCursorLayer.Position.X, value);
                }
            }
        }

        /// <summary>
        /// Gets current area cursor size.
        /// </summary>
        /// <value>size of cursor area</value>
        public Size CursorSize_mm
        {
            get
            {
                return this._CrossCursorLayer.AreaSize;
            }
        }

        /// <summary>
        /// Gets current area cursor size.
        /// </summary>
        /// <value>size of cursor area</value>
        public Size CursorSize_sample
        {
            get
            {
                return this._CrossCursorLayer.AreaSizeInSamples;
            }
        }

        /// <summary>
        /// Gets current area cursor size.
        /// </summary>
        /// <value>size of cursor area</value>
        public double XCursorSize_mm
        {
            set
            {
                // Width is reassigned only when it changes, and the current height is kept.
                if (this._CrossCursorLayer.AreaSize.Width != value)
                {
                    this._CrossCursorLayer.AreaSize = new Size(value, this._CrossCursorLayer.AreaSize.Height);
                }
            }
        }

        /// <summary>
        /// Gets current area cursor size.
        /// </summary>
        /// <value>size of cursor area</value>
        public double YCursorSize_mm
        {
            set
            {
                // Same rule as the width setter, keeping the current width.
                if (this._CrossCursorLayer.AreaSize.Height != value)
                {
                    this._CrossCursorLayer.AreaSize = new Size(this._CrossCursorLayer.AreaSize.Width, value);
                }
            }
        }

        /// <summary>
        /// Sets position of found point as samples.
        /// </summary>
        /// <value>position</value>
        public Point? CursorFoundPosition_sample
        {
            set
            {
                // Takes sample indices. The millimetre form is read back through
                // CursorFoundPosition_mm.
                this._CrossCursorLayer.FoundPositionInSamples = value;
            }
        }

        /// <summary>
        /// Gets position of found point [distance].
        /// </summary>
        /// <value>position</value>
        public Point? CursorFoundPosition_mm
        {
            get
            {
                return this._CrossCursorLayer.FoundPosition;
            }
        }

        /// <summary>
        /// Raised with the vertical zoom factor and vertical scroll only; the horizontal values
        /// from the zoom controller are dropped.
        /// </summary>
        public event Action<float, float> ZoomChangedEvent;

        /// <summary>
        /// Raised with the vertical scroll only.
        /// </summary>
        public event Action<float> ZoomMovedEvent;

        /// <summary>
        /// Carries no arguments. Read the position properties for the new value.
        /// </summary>
        public event Action CrossCursorPositionChangedEvent;

        /// <summary>
        /// Sets volume size.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Should be invoked before first call of SetVolumeData
        /// </para>
        /// </remarks>
        /// <param name="volumeSize">Size of volume</param>
        public void SetVolumeSize(VolumeSize volumeSize)
        {
            // The image layer receives the size before the viewport is recomputed from it.
            this._ImageLayer.SetVolumeSize(volumeSize);
            this.SetDataViewport(volumeSize);
        }

        /// <summary>
        /// Sets new data for volume.
        /// </summary>
        /// <param name="data">data</param>
        public void SetVolumeData(ushort[] data)
        {
            this._ImageLayer.SetVolumeData(data);
        }

        /// <summary>
        /// Sets isosurface color.
        /// </summary>
        /// <param name="r">red</param>
        /// <param name="g">green</param>
        /// <param name="b">blue</param>
        public void SetIsoSurfaceColor(byte r, byte g, byte b)
        {
            this._ImageLayer.SetIsoSurfaceColor(r, g, b);
        }

        /// <summary>
        /// Gets or sets external color table.
        /// </summary>
        /// <value>color table</value>
        public ColorTable ColorTable
        {
            set
            {
                this._ImageLayer.ColorTable = value;
            }
        }

        /// <summary>
        /// Sets slice visibility for X axis.
        /// </summary>
        /// <param name="posInd">index along axis</param>
        public void SetSliceXIndex(int posInd)
        {
            this._ImageLayer.SetSliceXIndex(posInd);
        }

        /// <summary>
        /// Sets slice visibility for Y axis.
        /// </summary>
        /// <param name="posInd">index along axis</param>
        public void SetSliceYIndex(int posInd)
        {
            this._ImageLayer.SetSliceYIndex(posInd);
        }

        /// <summary>
        /// Sets slice visibility for Z axis.
        /// </summary>
        /// <param name="posInd">index along axis</param>
        public void SetSliceZIndex(int posInd)
        {
            this._ImageLayer.SetSliceZIndex(posInd);
        }

        /// <summary>
        /// Sets gate visibility for X axis.
        /// </summary>
        /// <param name="beginInd">index of begin along axis</param>
        /// <param name="endInd">index of end along axis</param>
        public void SetGateXIndex(int beginInd, int endInd)
        {
            this._ImageLayer.SetGateXIndex(beginInd, endInd);
        }

        /// <summary>
        /// Sets gate visibility for Y axis.
        /// </summary>
        /// <param name="beginInd">x index of begin along axis</param>
        /// <param name="endInd">x index of end along axis</param>
        public void SetGateYIndex(int beginInd, int endInd)
        {
            this._ImageLayer.SetGateYIndex(beginInd, endInd);
        }

        /// <summary>
        /// Sets gate visibility for Z axis.
        /// </summary>
        /// <param name="beginInd">x index of begin along axis</param>
        /// <param name="endInd">x index of end along axis</param>
        public void SetGateZIndex(int beginInd, int endInd)
        {
            this._ImageLayer.SetGateZIndex(beginInd, endInd);
        }

        /// <summary>
        /// Sets truncation mode.
        /// </summary>
        /// <param name="b">true if truncation enabled, false otherwise</param>
        public void Truncate(bool b)
        {
            this._ImageLayer.Truncate(b);
        }

        /// <summary>
        /// Sets MIP view.
        /// </summary>
        public void SetMipView()
        {
            this._ImageLayer.SetMipView();
        }

        /// <summary>
        /// Sets texture view.
        /// </summary>
        public void SetTextureView()
        {
            this._ImageLayer.SetTextureView();
        }

        /// <summary>
        /// Sets isosurface view.
        /// </summary>
        public void SetIsoView()
        {
            this._ImageLayer.SetIsoView();
        }

        /// <summary>
        /// Sets sliced view.
        /// </summary>
        public void SetSlicedView()
        {
            this._ImageLayer.SetSlicedView();
        }

        /// <summary>
        /// Sets gain (M1 method)-
        /// </summary>
        /// <param name="gain">alpha gain</param>
        public void SetGain(float gain)
        {
            this._ImageLayer.SoftwareGain = gain;
        }

        /// <summary>
        /// Sets alpha threshold (M1 method)
        /// </summary>
        /// <param name="threshold">alpha threshold</param>
        public void SetThreshold(float threshold)
        {
            this._ImageLayer.Threshold = threshold;
        }

        /// <summary>
        /// Sets overall alpha multiplyer.
        /// </summary>
        /// <param name="opacity">overall opacity [0, 1]</param>
        public void SetOpacity(float opacity)
        {
            this._ImageLayer.Opacity = opacity;
        }

        /// <summary>
        /// Sets isosurface level.
        /// </summary>
        /// <param name="isoLevel">level of isosurface [0, 1]</param>
        public void SetIsoLevel(float isoLevel)
        {
            this._ImageLayer.IsoLevel = isoLevel;
        }

        /// <summary>
        /// Fires zoom event.
        /// </summary>
        /// <param name="zoomFactorX">x zoom</param>
        /// <param name="zoomFactorY">y zoom</param>
        /// <param name="scrollX">x scroll</param>
        /// <param name="scrollY">y scroll</param>
        private void ZoomController_ZoomChangedEvent(float zoomFactorX, float zoomFactorY, float scrollX, float scrollY)
        {
            // Nothing is raised before a descriptor exists or while fit-to-screen is on.
            if (this._descriptor != null)
            {
                if (!this._descriptor.FitToScreen)
                {
                    if (this.ZoomChangedEvent != null)
                    {
                        this.ZoomChangedEvent(zoomFactorY, scrollY);
                    }
                }
            }
        }

        /// <summary>
        /// Fires scroll event.
        /// </summary>
        /// <param name="scrollX">x scroll</param>
        /// <param name="scrollY">y scroll</param>
        private void ZoomController_ZoomMovedEvent(float scrollX, float scrollY)
        {
            // Same guards as the zoom change handler.
            if (this._descriptor != null)
            {
                if (!this._descriptor.FitToScreen)
                {
                    if (this.ZoomMovedEvent != null)
                    {
                        this.ZoomMovedEvent(scrollY);
                    }
                }
            }
        }

        private void CrossCursorLayer_CursorChanged(Cursor obj)
        {
            // The mouse cursor shape chosen by the cursor layer is shown through the view model.
            this._viewModel.CurrentCursor = obj;
        }

        private void CrossCursorLayer_CursorMovedEvent()
        {
            if (this.CrossCursorPositionChangedEvent != null)
            {
                this.CrossCursorPositionChangedEvent();
            }
        }

        private void CrossCursorLayer_ZoomRequestEvent()
        {
            // Ignored until CreateDescriptorAndZoom has made the zoom controller.
            if (this._zoomController != null)
            {
                // Zoom is reset first so the area is applied to an unzoomed view.
                this._zoomController.ResetZoom();

                // The area is centred on the cursor position in millimetres. Position (30, 40)
                // with area size 10 by 6 gives a rectangle starting at (25, 37), 10 wide and 6
                // high.
                var selectedArea = new Rect(
                        this._CrossCursorLayer.Position.X - this._CrossCursorLayer.AreaSize.Width / 2,
                        this._CrossCursorLayer.Position.Y - this._CrossCursorLayer.AreaSize.Height / 2,
                        this._CrossCursorLayer.AreaSize.Width,
                        this._CrossCursorLayer.AreaSize.Height);

                this._zoomController.ZoomToArea(selectedArea);
            }
        }

        public void BeginDataLoading()
        {
            // Does nothing if the image layer has not been created yet.
            this._ImageLayer?.BeginDataLoading();
        }

        public void EndDataLoading()
        {
            this._ImageLayer?.EndDataLoading();
        }
    }
}
