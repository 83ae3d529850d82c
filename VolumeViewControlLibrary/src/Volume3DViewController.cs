/*
 * The rendering engine comes from AssignRenderingEngine. Every setting method builds one engine
 * message and passes it to PushMessageToRenderer without keeping the value; it uses the same
 * message types as the 2D layer. The scrolling, proportion and cursor methods and Truncate have
 * empty bodies, so calls to them change nothing. WrappedViewModel exposes the controller's own
 * ViewModel to the volume screen.
 */
namespace VolumeViewControlLibrary
{
    using ColorTables;

    using OpenTKBasedRenderer3D;

    using RenderingEngine;

    using SimpleOpenTK3DDataController;

    using VisualizationComponentInterfaces;

    using WPFShared;

    /// <summary>
    /// The 3D panel of the volume screen: its rendering engine draws the volume off screen, and
    /// the settings are passed on to it as messages. The scrolling, proportion and cursor settings
    /// of the 2D views have no meaning here.
    /// </summary>
    public class Volume3DViewController : OpenTK3DDataController, IVolumeViewController
    {
        /// <summary>
        /// Returns a new 3D volume engine each time it is called.
        /// </summary>
        protected override RenderingEngine3DBase<ColorData> AssignRenderingEngine()
        {
            return new VolumeData3DRenderingEngine();
        }

        /// <summary>
        /// There is no separate wrapper model: the panel gets the very view model the controller
        /// already owns.
        /// </summary>
        public ViewModelBase WrappedViewModel => ViewModel;

        /// <summary>
        /// Takes the six values separately, where the 2D layer takes a VolumeSize; both end in the
        /// same SetVolumeSizeMessage.
        /// </summary>
        public void SetVolumeSize(int dimX, int dimY, int dimZ, float sizeX, float sizeY, float sizeZ)
        {
            PushMessageToRenderer(new SetVolumeSizeMessage { DimX = dimX, DimY = dimY, DimZ = dimZ, SizeX = sizeX, SizeY = sizeY, SizeZ = sizeZ });
        }

        public void SetVolumeData(ushort[] data)
        {
            PushMessageToRenderer(new SetVolumeDataMessage { Data = data });
        }

        /// <summary>
        /// Like every setter here, the table is sent and not kept, so it cannot be read back from
        /// the controller.
        /// </summary>
        public void SetColorTable(ColorTable table)
        {
            PushMessageToRenderer(new SetVolumeColorTableMessage { Table = table });
        }

        public void SetIsoSurfaceColor(byte r, byte g, byte b)
        {
            PushMessageToRenderer(new SetIsoSurfaceColorMessage { R = r, G = g, B = b });
        }

        /// <summary>
        /// Bounding box colour and visibility, and the navigator, are settings that only this 3D
        /// view sends.
        /// </summary>
        public void SetBoundingBoxColor(byte r, byte g, byte b)
        {
            PushMessageToRenderer(new SetVolumeBoundingBoxColorMessage { R = r, G = g, B = b });
        }

        public void ShowBoundingBox(bool show)
        {
            PushMessageToRenderer(new ShowVolumeBoundingBoxMessage { Show = show });
        }

        public void ShowNavigator(bool show)
        {
            PushMessageToRenderer(new ShowNavigatorMessage { Show = show });
        }

        /// <summary>
        /// Each call pushes one message, even when the value has not changed.
        /// </summary>
        public void SetGain(float gain) { PushMessageToRenderer(new SetVolumeGainMessage { Gain = gain }); }
        public void SetThreshold(float threshold) { PushMessageToRenderer(new SetVolumeThresholdMessage { Threshold = threshold }); }
        public void SetOpacity(float opacity) { PushMessageToRenderer(new SetVolumeOpacityMessage { Opacity = opacity }); }
        public void SetIsoLevel(float isolevel) { PushMessageToRenderer(new SetIsoLevelMessage { IsoLevel = isolevel }); }

        /// <summary>
        /// Each of the four view modes maps to one ChangeViewModeMessage value through SetViewMode.
        /// </summary>
        public void SetMipView() { SetViewMode(ChangeViewModeMessage.ViewModeEnum.MIP); }
        public void SetTextureView() { SetViewMode(ChangeViewModeMessage.ViewModeEnum.TEXTURE); }
        public void SetIsoView() { SetViewMode(ChangeViewModeMessage.ViewModeEnum.ISO); }
        public void SetSlicedView() { SetViewMode(ChangeViewModeMessage.ViewModeEnum.SLICES); }

        private void SetViewMode(ChangeViewModeMessage.ViewModeEnum mode)
        {
            PushMessageToRenderer(new ChangeViewModeMessage { ViewMode = mode });
        }

        /// <summary>
        /// Empty bodies: calling any of these leaves the 3D view unchanged.
        /// </summary>
        public void SetScrolling() { }
        public void SetKeepProportion() { }
        public void SetFitToScreen() { }
        public void SetFullCrossCursor() { }
        public void SetLoppedCrossCursor() { }
        public void SetAreaCursor() { }

        /// <summary>
        /// Slice indices go to the engine unchecked, one message per axis.
        /// </summary>
        public void SetSliceXIndex(int index) { PushMessageToRenderer(new SetSliceIndexMessage { Dimension = SetSliceGateMessage.DimensionEnum.X, Index = index }); }
        public void SetSliceYIndex(int index) { PushMessageToRenderer(new SetSliceIndexMessage { Dimension = SetSliceGateMessage.DimensionEnum.Y, Index = index }); }
        public void SetSliceZIndex(int index) { PushMessageToRenderer(new SetSliceIndexMessage { Dimension = SetSliceGateMessage.DimensionEnum.Z, Index = index }); }

        /// <summary>
        /// Begin and end go to the engine as given, with no ordering or range check.
        /// </summary>
        public void SetGateXIndex(int beginInd, int endInd) { PushMessageToRenderer(new SetGateIndexMessage { Dimension = SetSliceGateMessage.DimensionEnum.X, BeginIndex = beginInd, EndIndex = endInd }); }
        public void SetGateYIndex(int beginInd, int endInd) { PushMessageToRenderer(new SetGateIndexMessage { Dimension = SetSliceGateMessage.DimensionEnum.Y, BeginIndex = beginInd, EndIndex = endInd }); }
        public void SetGateZIndex(int beginInd, int endInd) { PushMessageToRenderer(new SetGateIndexMessage { Dimension = SetSliceGateMessage.DimensionEnum.Z, BeginIndex = beginInd, EndIndex = endInd }); }

        /// <summary>
        /// The 3D view always cuts the volume at the gates of all three axes.
        /// </summary>
        public void Truncate(bool b) { }
    }
}
