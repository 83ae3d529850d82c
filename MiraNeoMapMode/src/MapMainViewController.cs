/*
 * Connects a parameter set to a 3D volume view and an A-scan signal view for map mode. It turns
 * incoming per-slice sample arrays into a flat volume, scales amplitudes and computes cursor
 * amplitudes and A-scans. CreateViewModels must run first; it builds the controllers and starts
 * both renderers. Each renderer's start callback applies the stored settings once, and
 * RegisterEvents then keeps both views in step with later parameter changes. A static semaphore
 * makes resizing (SetVolumeSizes) and data ingestion (SetSourceData) take turns, because both read
 * and reset the shared _data, _dataWidth and _dataHeight.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Media;
using ColorTables;
using DataManagement;
using MainViewControlLibrary;
using MiraNeoParameters;
using MiraNeoGuiBasic;
using MiraNeoPopupControls;
using PostProcessing;
using SignalViewControlLibrary;
using VolumeViewControlLibrary;
using WPFShared;

namespace MiraNeoMapMode
{
    public class MapMainViewController
    {
        #region offline
        /// <summary>
        /// Write-only pass-through to the main view model. ResetData sets it back to false.
        /// </summary>
        public bool IsOffline
        {
            set 
            {
                _mainViewModel.IsOffline = value;
            }
        }
        #endregion //  offline

        #region Data collector and processors
        /// <summary>
        /// Static, so every instance of this controller shares one permit. Resizing and data
        /// ingestion therefore run one at a time, even across instances.
        /// </summary>
        private static SemaphoreSlim lockObject = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Base timeout in milliseconds. SetVolumeSizes waits 3 × 500 = 1500 ms and SetSourceData
        /// waits 5 × 500 = 2500 ms before giving up silently.
        /// </summary>
        private static int LOCK_WAIT_TIME = 500; // ms

        /// <summary>
        /// Both processors receive the same reduced _data and the same ParametersContainer, so
        /// amplitude readings and A-scans describe the same cursor.
        /// </summary>
        protected DataAmplitudeCalculator _dataAmplitudeCalculator = new DataAmplitudeCalculator();
        protected DataAscanGetter _dataAscanGetter = new DataAscanGetter();
        #endregion // Data collector and processors

        /// <summary>
        /// Shared parameter set. Handlers read current values from it, and cursor moves in the
        /// views are written back into it.
        /// </summary>
        protected ParameterSetExt _config;

        public MapMainViewController(ParameterSetExt config)
        {
            _config = config;
        }

        #region MainViewModel
        protected MainViewViewModel _mainViewModel;

        public ViewModelBase MainViewModel 
        {
            get { return _mainViewModel; }
        }

        /// <summary>
        /// Order matters here. The slider and combo view models must exist before RefreshSlider
        /// copies them into _mainViewModel, and _mainViewModel needs both controllers' ViewModel
        /// properties. Each controller subscribes to OnRendererStarted before Initialize, so the
        /// start callback is attached before the renderer starts.
        /// </summary>
        public void CreateViewModels()
        {
            // Holds slice and gate sliders for all three axes at once; RefreshSlider decides which
            // set is shown.
            _slider = new SliderController(_config.MapSliceX, _config.MapSliceY, _config.MapSliceZ,
                                           _config.MapGateXBegin, _config.MapGateXEnd, _config.MapGateYBegin, _config.MapGateYEnd, _config.MapGateZBegin, _config.MapGateZEnd);

            thresholdOpacityController = new ThresholdOpacitySliderController(_config.MapThreshold, _config.MapOpacity);
            digitalGainController = new DigitalGainSliderController(_config.ColorGain);

            volumeViewSelectionVM = new VolumeViewComboSelectionViewModel(_config.MapVolumeView);
            renderingTypeComboVM = new RenderingTypeComboSelectionViewModel(_config.MapRenderingType);
            projectionScalingComboVM = new ProjectionScalingComboSelectionViewModel(_config.MapProjectionScaling);


            _volumeViewController = new VolumeViewController();
            _volumeViewController.OnRendererStarted += VolumeViewController_OnRendererStarted;
            _volumeViewController.Initialize("MAP");

            _ascanViewController = new VolumeSignalsViewController();
            _ascanViewController.OnRendererStarted += AscanViewController_OnRendererStarted;
            _ascanViewController.Initialize("MAP");

            _mainViewModel = new MainViewViewModel
                {
                    ViewControlFullVM = _volumeViewController.ViewModel,
                    AscanControlVM    = _ascanViewController.ViewModel
                };

            RefreshSlider();
        }

        /// <summary>
        /// Picks which slider set the main view exposes. SLICE shows the single slice index per
        /// axis, and every other rendering type (MIP, TEXTURE, ISO) shows begin/end gate sliders.
        /// It is called again whenever the rendering type changes, so it must not depend on
        /// anything built later.
        /// </summary>
        protected void RefreshSlider()
        {
            if (_config.MapRenderingType.Type == RenderingTypeEnum.SLICE)
            {
                _mainViewModel.SliderXVM = _slider.ViewModelSliceX;
                _mainViewModel.SliderYVM = _slider.ViewModelSliceY;
                _mainViewModel.SliderZVM = _slider.ViewModelSliceZ;
            }
            else
            {
                _mainViewModel.SliderXVM = _slider.ViewModelGateX;
                _mainViewModel.SliderYVM = _slider.ViewModelGateY;
                _mainViewModel.SliderZVM = _slider.ViewModelGateZ;
            }

            _mainViewModel.ThresholdOpacityVM = thresholdOpacityController.ViewModelThresholdOpacity;
            _mainViewModel.DigitalGainVM      = digitalGainController.ViewModelDigitalGain;

            _mainViewModel.VolumeViewTypeVM = volumeViewSelectionVM;
            _mainViewModel.ProjectionScalingVM = projectionScalingComboVM;
            _mainViewModel.RenderTypeVM = renderingTypeComboVM;
        }
        #endregion // MainViewModel

        #region sliders
        protected SliderController          _slider;
        protected ThresholdOpacitySliderController thresholdOpacityController;
        protected DigitalGainSliderController digitalGainController;
        protected VolumeViewComboSelectionViewModel volumeViewSelectionVM;
        protected ProjectionScalingComboSelectionViewModel projectionScalingComboVM;
        protected RenderingTypeComboSelectionViewModel renderingTypeComboVM;
        #endregion // sliders

        #region Volume View
        protected VolumeViewController _volumeViewController;
        protected bool _isVolumeViewInitialized;
        /// <summary>
        /// Runs once: the handler removes itself on the first call. Colors go through
        /// InvokeActionInMainThread and are skipped if nobody subscribed; every other setting runs
        /// on the thread that raised the event. _isVolumeViewInitialized is set just before
        /// SetVolumeSizes, because that method returns early until the flag is true. The B/C/D
        /// events are hooked last, so the initial setup does not cause A-scan margin or zoom
        /// updates.
        /// </summary>
        private void VolumeViewController_OnRendererStarted()
        {
            _volumeViewController.OnRendererStarted -= VolumeViewController_OnRendererStarted;

            if (InvokeActionInMainThread != null) 
                InvokeActionInMainThread(() =>
                {
                    _volumeViewController.SetBackgroundColor(Colors.Black);
                    _volumeViewController.SetRuleColor(Colors.White);
                    _volumeViewController.SetCursorColor(Colors.White);
                });

            // Reuses the axis-position handler so the initial ruler layout follows the same three
            // cases as later changes.
            AxisPosition_ParameterChangedEvent();
            _volumeViewController.SetColorTable(ColorTable.RALNONOColorTable);
            _volumeViewController.SetIsoSurfaceColor(255, 215, 0);
            _volumeViewController.SetBoundingBoxColor(255, 255, 255);

            SetGain();
            SetThreshold();
            SetOpacity();
            SetIsoLevel();
            _isVolumeViewInitialized = true;
            SetVolumeSizes();
            UpdateViewModeVolume();

            // Pushes the stored slice and gate indices for all three axes whatever the rendering
            // mode, so switching modes later needs no re-send.
            _volumeViewController.SetSliceXIndex(_config.MapSliceX.Index);
            _volumeViewController.SetSliceYIndex(_config.MapSliceY.Index);
            _volumeViewController.SetSliceZIndex(_config.MapSliceZ.Index);

            _volumeViewController.SetGateYIndex(_config.MapGateYBegin.Index, _config.MapGateYEnd.Index);
            _volumeViewController.SetGateXIndex(_config.MapGateXBegin.Index, _config.MapGateXEnd.Index);
            _volumeViewController.SetGateZIndex(_config.MapGateZBegin.Index, _config.MapGateZEnd.Index);

            _volumeViewController.Truncate(_config.MapTruncateProjection.State);

            // Starts the volume view in single B-scan layout. The A-scan start handler also calls
            // SetB, so both views begin in the same layout.
            _volumeViewController.SetB();

            _volumeViewController.BscanHeightMarginChangedEvent += VolumeViewController_BscanHeightMarginChangedEvent;
            _volumeViewController.BscanZoomChangedEvent += VolumeViewController_BscanZoomChangedEvent;
            _volumeViewController.BscanZoomMovedEvent += VolumeViewController_BscanZoomMovedEvent;
            _volumeViewController.BscanCrossCursorPositionChangedEvent += VolumeViewController_BscanCrossCursorPositionChangedEvent;

            _volumeViewController.CscanHeightMarginChangedEvent += VolumeViewController_CscanHeightMarginChangedEvent;
            _volumeViewController.CscanZoomChangedEvent += VolumeViewController_CscanZoomChangedEvent;
            _volumeViewController.CscanZoomMovedEvent += VolumeViewController_CscanZoomMovedEvent;
            _volumeViewController.CscanCrossCursorPositionChangedEvent += VolumeViewController_CscanCrossCursorPositionChangedEvent;

            _volumeViewController.DscanHeightMarginChangedEvent += VolumeViewController_DscanHeightMarginChangedEvent;
            _volumeViewController.DscanZoomChangedEvent += VolumeViewController_DscanZoomChangedEvent;
            _volumeViewController.DscanZoomMovedEvent += VolumeViewController_DscanZoomMovedEvent;
            _volumeViewController.DscanCrossCursorPositionChangedEvent += VolumeViewController_DscanCrossCursorPositionChangedEvent;
        }
        #endregion // Volume View

        #region Ascan View
        protected VolumeSignalsViewController _ascanViewController;
        protected bool _isAscanViewInitialized;
        /// <summary>
        /// One-shot start handler for the A-scan renderer, structured like the volume one. The
        /// filling width 20 matches the FILLED case in AscanView_ParameterChangedEvent.
        /// _isAscanViewInitialized is set before SetAscanSizes, which ignores calls until then, and
        /// before any cursor update reaches the Update*CursorAscanData guards.
        /// </summary>
        private void AscanViewController_OnRendererStarted()
        {
            _ascanViewController.OnRendererStarted -= AscanViewController_OnRendererStarted;

            if (InvokeActionInMainThread != null) 
                InvokeActionInMainThread(() =>
                {
                    _ascanViewController.SetBackgroundColor(Colors.Black);
                    _ascanViewController.SetSignalColor(Colors.Lime);
                    _ascanViewController.SetRuleColor(Colors.White);
                    _ascanViewController.SetTgcSlopeColor(Colors.Yellow);
                    _ascanViewController.SetCursorColor(Colors.White);
                });

            // All four rulers are hidden in the A-scan view. The volume view's rulers are governed
            // by AxisPosition instead.
            _ascanViewController.SetRuleVisible(false, false, false, false);
            _ascanViewController.SetHorizontalTickSpaceMinimum(29);
            _ascanViewController.SetSignalFilling(_config.AscanView.AscanView == AscanViewEnum.FILLED, 20);

            _ascanViewController.SetGain(_config.ColorGain.Gain);

            UpdateTGC();

            _isAscanViewInitialized = true;

            SetAscanSizes();
            _ascanViewController.SetB();
            _ascanViewController.ShowAscan(_config.AscanView.AscanView != AscanViewEnum.OFF);
        }
        #endregion // Ascan View

        #region InvokeActionInMainThread
        /// <summary>
        /// The host supplies a dispatcher for work that must run on the UI thread. If no handler is
        /// attached, the color setup in both start handlers is skipped.
        /// </summary>
        public event Action<Action> InvokeActionInMainThread;
        #endregion // InvokeActionInMainThread

        #region VolumeView event handlers
        /// <summary>
        /// The twelve handlers below mirror the volume view's B, C and D panes into the A-scan
        /// view: margin, zoom factor with scroll, scroll alone, and cursor moves. This keeps the
        /// A-scan axis aligned with the pane it belongs to.
        /// </summary>
        private void VolumeViewController_BscanHeightMarginChangedEvent(double obj)
        {
            _ascanViewController.SetMarginB(obj);
        }
        private void VolumeViewController_BscanZoomChangedEvent(float zoomFactor, float scroll)
        {
            _ascanViewController.SetZoomB(zoomFactor, scroll);
        }
        private void VolumeViewController_BscanZoomMovedEvent(float scroll)
        {
            _ascanViewController.SetZoomB(scroll);
        }
        private void VolumeViewController_BscanCrossCursorPositionChangedEvent()
        {
            OnCursorChangedB();
        }

        private void VolumeViewController_CscanHeightMarginChangedEvent(double obj)
        {
            _ascanViewController.SetMarginC(obj);
        }
        private void VolumeViewController_CscanZoomChangedEvent(float zoomFactor, float scroll)
        {
            _ascanViewController.SetZoomC(zoomFactor, scroll);
        }
        private void VolumeViewController_CscanZoomMovedEvent(float scroll)
        {
            _ascanViewController.SetZoomC(scroll);
        }
        private void VolumeViewController_CscanCrossCursorPositionChangedEvent()
        {
            OnCursorChangedC();
        }

        private void VolumeViewController_DscanHeightMarginChangedEvent(double obj)
        {
            _ascanViewController.SetMarginD(obj);
        }
        private void VolumeViewController_DscanZoomChangedEvent(float zoomFactor, float scroll)
        {
            _ascanViewController.SetZoomD(zoomFactor, scroll);
        }
        private void VolumeViewController_DscanZoomMovedEvent(float scroll)
        {
            _ascanViewController.SetZoomD(scroll);
        }
        private void VolumeViewController_DscanCrossCursorPositionChangedEvent()
        {
            OnCursorChangedD();
        }
        #endregion // VolumeView event handlers

        /// <summary>
        /// Detaches every handler added in VolumeViewController_OnRendererStarted before disposing
        /// the volume controller. Removing a handler that was never added does nothing, so this is
        /// harmless if the renderer never started. Parameter subscriptions are not touched here;
        /// they are removed by UnregisterEvents.
        /// </summary>
        public void Dispose()
        {
            if (_volumeViewController != null)
            {
                _volumeViewController.BscanHeightMarginChangedEvent -= VolumeViewController_BscanHeightMarginChangedEvent;
                _volumeViewController.BscanZoomChangedEvent -= VolumeViewController_BscanZoomChangedEvent;
                _volumeViewController.BscanZoomMovedEvent -= VolumeViewController_BscanZoomMovedEvent;
                _volumeViewController.BscanCrossCursorPositionChangedEvent -= VolumeViewController_BscanCrossCursorPositionChangedEvent;

                _volumeViewController.CscanHeightMarginChangedEvent -= VolumeViewController_CscanHeightMarginChangedEvent;
                _volumeViewController.CscanZoomChangedEvent -= VolumeViewController_CscanZoomChangedEvent;
                _volumeViewController.CscanZoomMovedEvent -= VolumeViewController_CscanZoomMovedEvent;
                _volumeViewController.CscanCrossCursorPositionChangedEvent -= VolumeViewController_CscanCrossCursorPositionChangedEvent;

                _volumeViewController.DscanHeightMarginChangedEvent -= VolumeViewController_DscanHeightMarginChangedEvent;
                _volumeViewController.DscanZoomChangedEvent -= VolumeViewController_DscanZoomChangedEvent;
                _volumeViewController.DscanZoomMovedEvent -= VolumeViewController_DscanZoomMovedEvent;
                _volumeViewController.DscanCrossCursorPositionChangedEvent -= VolumeViewController_DscanCrossCursorPositionChangedEvent;

                _volumeViewController.Dispose();
            }

            _ascanViewController?.Dispose();
        }

        #region Data loading progress bar
        /// <summary>
        /// The null-conditional calls let these run before CreateViewModels, or after a failed
        /// creation, without throwing.
        /// </summary>
        public void BeginDataLoading()
        {
            _volumeViewController?.BeginDataLoading();
        }

        public void EndDataLoading()
        {
            _volumeViewController?.EndDataLoading();
        }
        #endregion // Data loading progress bar

        #region Register/Unregister events
        /// <summary>
        /// Needs CreateViewModels first, because the handlers called at the end use
        /// _ascanViewController and _volumeViewController directly. Calling it twice without
        /// UnregisterEvents would attach each handler twice, so each change would be applied twice.
        /// </summary>
        public void RegisterEvents()
        {
            _config.ColorGain.ParameterChangedEvent += ColorGain_ParameterChangedEvent;

            _config.MapThreshold.ParameterChangedEvent += MapThreshold_ParameterChangedEvent;
            _config.MapOpacity.ParameterChangedEvent += MapOpacity_ParameterChangedEvent;
            _config.MapIsoLevel.ParameterChangedEvent += MapIsoLevel_ParameterChangedEvent;

            _config.MapRenderingType.ParameterChangedEvent += MapRenderingType_ParameterChangedEvent;
            _config.MapVolumeView.ParameterChangedEvent += MapVolumeView_ParameterChangedEvent;
            _config.MapVolumeHelpedView.ParameterChangedEvent += MapVolumeHelpedView_ParameterChangedEvent;
            _config.MapProjectionScaling.ParameterChangedEvent += MapProjectionScaling_ParameterChangedEvent;
            _config.MapBoundingBoxVisibility.ParameterChangedEvent += MapBoundingBoxVisibility_ParameterChangedEvent;
            _config.MapNavigatorVisibility.ParameterChangedEvent += MapNavigatorVisibility_ParameterChangedEvent;
            _config.MapTruncateProjection.ParameterChangedEvent += MapTruncateProjection_ParameterChangedEvent;
            _config.AscanView.ParameterChangedEvent += AscanView_ParameterChangedEvent;
            _config.AxisPosition.ParameterChangedEvent += AxisPosition_ParameterChangedEvent;
            _config.CursorType.ParameterChangedEvent += CursorType_ParameterChangedEvent;

            _config.AscanTGCVisibility.ParameterChangedEvent += AscanTGCVisibility_ParameterChangedEvent;
            _config.AnalogGain.ParameterChangedEvent += AnalogGain_ParameterChangedEvent;
            _config.HardwareTGC.ParameterChangedEvent += HardwareTGC_ParameterChangedEvent;
            _config.HardwareTGCDelay.ParameterChangedEvent += HardwareTGCDelay_ParameterChangedEvent;
            _config.MaterialVelocity.ParameterChangedEvent += MaterialVelocity_ParameterChangedEvent;
            _config.ProcessingVelocity.ParameterChangedEvent += ProcessingVelocity_ParameterChangedEvent;

            // Four unrelated parameters share one handler, because each can change the
            // calculator's map dimensions, which both views' sizes are taken from.
            _config.SectorZoom.ParameterChangedEvent += VolumeSize_ParameterChangedEvent;
            _config.SectorPan.ParameterChangedEvent += VolumeSize_ParameterChangedEvent;
            _config.ArrayMode.ParameterChangedEvent += VolumeSize_ParameterChangedEvent;
            _config.MatrixStep.ParameterChangedEvent += VolumeSize_ParameterChangedEvent;

            _config.MapSliceY.ParameterChangedEvent += MapSliceY_ParameterChangedEvent;
            _config.MapSliceX.ParameterChangedEvent += MapSliceX_ParameterChangedEvent;
            _config.MapSliceZ.ParameterChangedEvent += MapSliceZ_ParameterChangedEvent;

            _config.MapGateYBegin.ParameterChangedEvent += MapGateYBegin_ParameterChangedEvent;
            _config.MapGateYEnd.ParameterChangedEvent += MapGateYEnd_ParameterChangedEvent;
            _config.MapGateXBegin.ParameterChangedEvent += MapGateXBegin_ParameterChangedEvent;
            _config.MapGateXEnd.ParameterChangedEvent += MapGateXEnd_ParameterChangedEvent;
            _config.MapGateZBegin.ParameterChangedEvent += MapGateZBegin_ParameterChangedEvent;
            _config.MapGateZEnd.ParameterChangedEvent += MapGateZEnd_ParameterChangedEvent;

            _config.MapCrossCursorX.ParameterChangedEvent += MapCrossCursorX_ParameterChangedEvent;
            _config.MapCrossCursorY.ParameterChangedEvent += MapCrossCursorY_ParameterChangedEvent;
            _config.MapCrossCursorZ.ParameterChangedEvent += MapCrossCursorZ_ParameterChangedEvent;

            _config.MapCursorSizeX.ParameterChangedEvent += MapCursorSizeX_ParameterChangedEvent;
            _config.MapCursorSizeY.ParameterChangedEvent += MapCursorSizeY_ParameterChangedEvent;
            _config.MapCursorSizeZ.ParameterChangedEvent += MapCursorSizeZ_ParameterChangedEvent;

            // Replays a few handlers once so the current gain, A-scan mode, sizes, cursor type and
            // TGC reach the views without waiting for a change. The remaining parameters are
            // applied in the renderer start handlers.
            ColorGain_ParameterChangedEvent();
            AscanView_ParameterChangedEvent();

            VolumeSize_ParameterChangedEvent();
            CursorType_ParameterChangedEvent();

            UpdateTGC();
        }
        /// <summary>
        /// Exact mirror of RegisterEvents, removing the same handler from the same parameter in
        /// each case.
        /// </summary>
        public void UnregisterEvents()
        {
            _config.ColorGain.ParameterChangedEvent -= ColorGain_ParameterChangedEvent;

            _config.MapThreshold.ParameterChangedEvent -= MapThreshold_ParameterChangedEvent;
            _config.MapOpacity.ParameterChangedEvent -= MapOpacity_ParameterChangedEvent;
            _config.MapIsoLevel.ParameterChangedEvent -= MapIsoLevel_ParameterChangedEvent;

            _config.MapRenderingType.ParameterChangedEvent -= MapRenderingType_ParameterChangedEvent;
            _config.MapVolumeView.ParameterChangedEvent -= MapVolumeView_ParameterChangedEvent;
            _config.MapVolumeHelpedView.ParameterChangedEvent -= MapVolumeHelpedView_ParameterChangedEvent;
            _config.MapProjectionScaling.ParameterChangedEvent -= MapProjectionScaling_ParameterChangedEvent;
            _config.MapBoundingBoxVisibility.ParameterChangedEvent -= MapBoundingBoxVisibility_ParameterChangedEvent;
            _config.MapNavigatorVisibility.ParameterChangedEvent -= MapNavigatorVisibility_ParameterChangedEvent;
            _config.MapTruncateProjection.ParameterChangedEvent -= MapTruncateProjection_ParameterChangedEvent;
            _config.AscanView.ParameterChangedEvent -= AscanView_ParameterChangedEvent;
            _config.AxisPosition.ParameterChangedEvent -= AxisPosition_ParameterChangedEvent;
            _config.CursorType.ParameterChangedEvent -= CursorType_ParameterChangedEvent;

            _config.AscanTGCVisibility.ParameterChangedEvent -= AscanTGCVisibility_ParameterChangedEvent;
            _config.AnalogGain.ParameterChangedEvent -= AnalogGain_ParameterChangedEvent;
            _config.HardwareTGC.ParameterChangedEvent -= HardwareTGC_ParameterChangedEvent;
            _config.HardwareTGCDelay.ParameterChangedEvent -= HardwareTGCDelay_ParameterChangedEvent;
            _config.MaterialVelocity.ParameterChangedEvent -= MaterialVelocity_ParameterChangedEvent;
            _config.ProcessingVelocity.ParameterChangedEvent -= ProcessingVelocity_ParameterChangedEvent;

            _config.SectorZoom.ParameterChangedEvent -= VolumeSize_ParameterChangedEvent;
            _config.SectorPan.ParameterChangedEvent -= VolumeSize_ParameterChangedEvent;
            _config.ArrayMode.ParameterChangedEvent -= VolumeSize_ParameterChangedEvent;
            _config.MatrixStep.ParameterChangedEvent -= VolumeSize_ParameterChangedEvent;

            _config.MapSliceY.ParameterChangedEvent -= MapSliceY_ParameterChangedEvent;
            _config.MapSliceX.ParameterChangedEvent -= MapSliceX_ParameterChangedEvent;
            _config.MapSliceZ.ParameterChangedEvent -= MapSliceZ_ParameterChangedEvent;

            _config.MapGateYBegin.ParameterChangedEvent -= MapGateYBegin_ParameterChangedEvent;
            _config.MapGateYEnd.ParameterChangedEvent -= MapGateYEnd_ParameterChangedEvent;
            _config.MapGateXBegin.ParameterChangedEvent -= MapGateXBegin_ParameterChangedEvent;
            _config.MapGateXEnd.ParameterChangedEvent -= MapGateXEnd_ParameterChangedEvent;
            _config.MapGateZBegin.ParameterChangedEvent -= MapGateZBegin_ParameterChangedEvent;
            _config.MapGateZEnd.ParameterChangedEvent -= MapGateZEnd_ParameterChangedEvent;

            _config.MapCrossCursorX.ParameterChangedEvent -= MapCrossCursorX_ParameterChangedEvent;
            _config.MapCrossCursorY.ParameterChangedEvent -= MapCrossCursorY_ParameterChangedEvent;
            _config.MapCrossCursorZ.ParameterChangedEvent -= MapCrossCursorZ_ParameterChangedEvent;

            _config.MapCursorSizeX.ParameterChangedEvent -= MapCursorSizeX_ParameterChangedEvent;
            _config.MapCursorSizeY.ParameterChangedEvent -= MapCursorSizeY_ParameterChangedEvent;
            _config.MapCursorSizeZ.ParameterChangedEvent -= MapCursorSizeZ_ParameterChangedEvent;
        }
        #endregion // Register/Unregister events

        #region Color events
        /// <summary>
        /// Gain drives two targets. The volume gain is corrected for the data's power-of-two
        /// scaling in SetGain, while the A-scan receives the raw gain, because its data is never
        /// scaled.
        /// </summary>
        private void ColorGain_ParameterChangedEvent()
        {
            SetGain();
            _ascanViewController.SetGain(_config.ColorGain.Gain);
        }
      
        private void MapThreshold_ParameterChangedEvent()
        {
            SetThreshold();
        }
        private void MapOpacity_ParameterChangedEvent()
        {
            SetOpacity();
        }
        private void MapIsoLevel_ParameterChangedEvent()
        {
            SetIsoLevel();
        }
        #endregion // Color events

        #region View mode
        /// <summary>
        /// Opacity is editable only in TEXTURE rendering. For MIP, SLICE and ISO the parameter is
        /// locked.
        /// </summary>
        private void UpdateOpacityChangable()
        {
            _config.MapOpacity.IsChangable = _config.MapRenderingType.Type == RenderingTypeEnum.TEXTURE;
        }

        /// <summary>
        /// A rendering type outside the four cases leaves the current view mode unchanged, though
        /// opacity editability is still updated.
        /// </summary>
        protected void UpdateViewModeVolume()
        {
            UpdateOpacityChangable();

            switch (_config.MapRenderingType.Type)
            {
                case RenderingTypeEnum.MIP:
                    _volumeViewController.SetMipView();
                    break;
                case RenderingTypeEnum.TEXTURE:
                    _volumeViewController.SetTextureView();
                    break;
                case RenderingTypeEnum.SLICE:
                    _volumeViewController.SetSlicedView();
                    break;
                case RenderingTypeEnum.ISO:
                    _volumeViewController.SetIsoView();
                    break;
            }
        }

        /// <summary>
        /// Switching between SLICE and the other modes swaps the slider set. It also changes the
        /// IsSlice flag in the processing parameters, so the cursor amplitudes are recomputed.
        /// </summary>
        private void MapRenderingType_ParameterChangedEvent()
        {
            RefreshSlider();
            UpdateViewModeVolume();
            OnCursorChanged();
        }

        /// <summary>
        /// The volume and A-scan layouts change together. V and BCDV have no single-pane A-scan, so
        /// the A-scan view is set to none and IsAscanApplicable becomes false. IsSingle is false
        /// only for the four-pane BCDV layout.
        /// </summary>
        private void MapVolumeView_ParameterChangedEvent()
        {
            VolumeViewEnum viewEnum = _config.MapVolumeView.VolumeView;

            switch (viewEnum)
            {
                case VolumeViewEnum.B:
                    _volumeViewController.SetB();
                    _ascanViewController.SetB();
                    break;
                case VolumeViewEnum.C:
                    _volumeViewController.SetC();
                    _ascanViewController.SetC();
                    break;
                case VolumeViewEnum.D:
                    _volumeViewController.SetD();
                    _ascanViewController.SetD();
                    break;
                case VolumeViewEnum.V:
                    _volumeViewController.SetV();
                    _ascanViewController.SetNone();
                    break;
                case VolumeViewEnum.BCDV:
                    _volumeViewController.SetBCDV();
                    _ascanViewController.SetNone();
                    break;
            }

            _mainViewModel.IsSingle = viewEnum != VolumeViewEnum.BCDV;
            _mainViewModel.IsAscanApplicable = viewEnum == VolumeViewEnum.B || viewEnum == VolumeViewEnum.C || viewEnum == VolumeViewEnum.D;

            OnCursorChanged();
        }
        private void MapVolumeHelpedView_ParameterChangedEvent()
        {
            _volumeViewController.ShowVolume(_config.MapVolumeHelpedView.State);
        }

        /// <summary>
        /// After a scaling change, all three A-scan zoom states go back to factor 1 and scroll 0,
        /// so the A-scan views do not keep a zoom that belonged to the old projection scaling.
        /// </summary>
        private void MapProjectionScaling_ParameterChangedEvent()
        {
            switch (_config.MapProjectionScaling.Scaling)
            {
                case ProjectionScalingEnum.SCROLLING:
                    _volumeViewController.SetScrolling();
                    break;
                case ProjectionScalingEnum.PROPORTIONAL:
                    _volumeViewController.SetKeepProportion();
                    break;
                case ProjectionScalingEnum.STRETCHING:
                    _volumeViewController.SetFitToScreen();
                    break;
            }
            _ascanViewController.SetZoomB(1, 0);
            _ascanViewController.SetZoomC(1, 0);
            _ascanViewController.SetZoomD(1, 0);
        }
        private void MapBoundingBoxVisibility_ParameterChangedEvent()
        {
            _volumeViewController.ShowBoundingBox(_config.MapBoundingBoxVisibility.State);
        }
        private void MapNavigatorVisibility_ParameterChangedEvent()
        {
            _volumeViewController.ShowNavigator(_config.MapNavigatorVisibility.State);
        }
        private void MapTruncateProjection_ParameterChangedEvent()
        {
            _volumeViewController.Truncate(_config.MapTruncateProjection.State);
        }
        /// <summary>
        /// EMPTY and FILLED both show the A-scan and differ only in the filling flag and width (0
        /// versus 20). OFF only hides the view and leaves the filling setting as it was.
        /// </summary>
        private void AscanView_ParameterChangedEvent()
        {
            switch (_config.AscanView.AscanView)
            {
                case AscanViewEnum.OFF:
                    _ascanViewController.ShowAscan(false);
                    break;
                case AscanViewEnum.EMPTY:
                    _ascanViewController.ShowAscan(true);
                    _ascanViewController.SetSignalFilling(false, 0);
                    break;
                case AscanViewEnum.FILLED:
                    _ascanViewController.ShowAscan(true);
                    _ascanViewController.SetSignalFilling(true, 20);
                    break;
            }
        }
        /// <summary>
        /// The first two ruler flags are always true, false. Only the last two change: TOP turns on
        /// the third, BOTTOM the fourth, and HIDDEN neither.
        /// </summary>
        private void AxisPosition_ParameterChangedEvent()
        {
            switch (_config.AxisPosition.Position)
            {
                case AxisPositionEnum.TOP:
                    _volumeViewController.SetRuleVisible(true, false, true, false);
                    break;
                case AxisPositionEnum.BOTTOM:
                    _volumeViewController.SetRuleVisible(true, false, false, true);
                    break;
                case AxisPositionEnum.HIDDEN:
                    _volumeViewController.SetRuleVisible(true, false, false, false);
                    break;
            }
        }
        private void CursorType_ParameterChangedEvent()
        {
            switch (_config.CursorType.CursorType)
            {
                case CursorTypeEnum.CROSS_FULL:
                    _volumeViewController.SetFullCrossCursor();
                    break;
                case CursorTypeEnum.CROSS_LOPPED:
                    _volumeViewController.SetLoppedCrossCursor();
                    break;
                case CursorTypeEnum.AREA:
                    _volumeViewController.SetAreaCursor();
                    break;
            }
        }
        #endregion // View mode

        #region TGC
        /// <summary>
        /// Pushes every TGC-related value at once. Used at registration and when the A-scan
        /// renderer starts, because the individual handlers each send only part of it.
        /// </summary>
        protected void UpdateTGC()
        {
            AscanTGCVisibility_ParameterChangedEvent();
            AnalogGain_ParameterChangedEvent();
            SetTGCDelay();
            SetTGCValue();
        }
        private void AscanTGCVisibility_ParameterChangedEvent()
        {
            _ascanViewController.SetTgcSlopeVisible(_config.AscanTGCVisibility.State);
        }
        private void AnalogGain_ParameterChangedEvent()
        {
            // Rescales the analog gain so that 36 maps to 100: for example, gain 18 gives 50.
            // SetTGCValue applies the same factor to the slope.
            _ascanViewController.SetTgcStartValue(100 * _config.AnalogGain.Gain / 36);
        }
        private void HardwareTGC_ParameterChangedEvent()
        {
            SetTGCValue();
        }
        private void HardwareTGCDelay_ParameterChangedEvent()
        {
            SetTGCDelay();
        }
        /// <summary>
        /// Both velocities feed the delay and the slope, so a change to either one recomputes both.
        /// </summary>
        private void MaterialVelocity_ParameterChangedEvent()
        {
            SetTGCDelay();
            SetTGCValue();
        }
        private void ProcessingVelocity_ParameterChangedEvent()
        {
            SetTGCDelay();
            SetTGCValue();
        }
        protected void SetTGCDelay()
        {
            // A processing velocity, when set, overrides the material velocity. The same choice is
            // made in SetTGCValue.
            var velocity = _config.ProcessingVelocity.HasValue ? _config.ProcessingVelocity.Velocity : _config.MaterialVelocity.Velocity;
            // Dividing by 2000 turns the delay into a one-way distance in mm, as the trailing
            // comment states. For example, delay 10 at velocity 5900 gives 10 × 5900 / 2000 =
            // 29.5.
            var delay = _config.HardwareTGCDelay.Delay * velocity/2000f; //mm
            _ascanViewController.SetTgcStartDelay(delay);
        }
        protected void SetTGCValue()
        {
            var velocity = _config.ProcessingVelocity.HasValue ? _config.ProcessingVelocity.Velocity : _config.MaterialVelocity.Velocity;
            // The inverse of the delay conversion turns a per-mm slope into a per-time slope: TGC
            // 1 at velocity 5900 gives 2000 / 5900 ≈ 0.339, then 100 × 0.339 / 36 ≈ 0.94. The
            // arithmetic is float, so a zero velocity produces Infinity or NaN instead of an
            // exception.
            var tgc = _config.HardwareTGC.TGC * 2000f / velocity; //micros
            _ascanViewController.SetTgcSpeed(100f * tgc / 36);
        }
        #endregion // TGC

        #region Volume
        /// <summary>
        /// Reports a size change and, as a side effect, caches the new reduced width and height.
        /// CompressData and CreateVolumeData rely on those cached values, so they only follow the
        /// calculator after this runs. Width and height are compared separately from the
        /// VolumeSize, so either mismatch counts as a change.
        /// </summary>
        private bool IsChanged(VolumeSize vs)
        {
            if (_dataWidth == _config.Calculator.MapDimX_pt_GL &&
                _dataHeight == _config.Calculator.MapDimZ_pt_GL &&
                vs.Equals(currentSize))
                return false;

            _dataWidth = _config.Calculator.MapDimX_pt_GL;
            _dataHeight = _config.Calculator.MapDimZ_pt_GL;

            currentSize = vs;
            return true;
        }

        private VolumeSize currentSize;
        /// <summary>
        /// Does nothing until the volume renderer has started. If the lock cannot be taken within
        /// 1500 ms, the resize is dropped and only traced; the next size-parameter change or the
        /// renderer start will try again.
        /// </summary>
        public void SetVolumeSizes()
        {
            if (!_isVolumeViewInitialized)
                return;

            System.Diagnostics.Trace.TraceInformation($"Entering SetVolumeSizes. lockObject={lockObject.CurrentCount}");
            if (!lockObject.Wait(3 * LOCK_WAIT_TIME))
            {
                System.Diagnostics.Trace.TraceInformation("Failed to enter SetVolumeSizes");
                return;
            }
            try
            {
                // X and Z use the reduced GL point counts and Y the raw slice count, matching the
                // layout CreateVolumeData builds (x fastest, then slice, then depth row).
                var vs = new VolumeSize
                   {
                       DimX = _config.Calculator.MapDimX_pt_GL,
                       DimY = _config.Calculator.MapDimY_pt,
                       DimZ = _config.Calculator.MapDimZ_pt_GL,

                       OriginX = _config.Calculator.MapOriginXLeft_mm,
                       OriginY = _config.Calculator.MapOriginYBack_mm,
                       OriginZ = 0,

                       SizeX = _config.Calculator.MapSizeX_mm,
                       SizeY = _config.Calculator.MapSizeY_mm_GL,
                       SizeZ = _config.Calculator.MapSizeZ_mm,
                   };

                // On a real change the old volume is cleared before the new size is set. _data is
                // also dropped, so cursor readouts report no amplitude until SetSourceData
                // supplies data in the new dimensions.
                if (IsChanged(vs))
                {
                    _volumeViewController.SetVolumeData(null);
                    _volumeViewController.SetVolumeSize(currentSize);

                    _data = null;
                }
            }
            finally
            {
                lockObject.Release();
                System.Diagnostics.Trace.TraceInformation($"Exiting SetVolumeSizes. lockObject={lockObject.CurrentCount}");
            }
        }
        /// <summary>
        /// Unlike the volume, the A-scan size uses the unreduced point counts and the non-GL Y
        /// size. It is applied and the A-scan data reset on every call, with no change check and no
        /// lock.
        /// </summary>
        public void SetAscanSizes()
        {
            if (!_isAscanViewInitialized)
                return;

            var dataSize = new AscanSize
                   {
                       DimX = _config.Calculator.MapDimX_pt,
                       DimY = _config.Calculator.MapDimY_pt,
                       DimZ = _config.Calculator.MapDimZ_pt,

                       OriginX = _config.Calculator.MapOriginXLeft_mm,
                       OriginY = _config.Calculator.MapOriginYBack_mm,
                       OriginZ = 0,

                       SizeX = _config.Calculator.MapSizeX_mm,
                       SizeY = _config.Calculator.MapSizeY_mm,
                       SizeZ = _config.Calculator.MapSizeZ_mm,
                   };

            _ascanViewController.SetAscanSize(dataSize);
            _ascanViewController.ResetData();
        }
        public void SetVolumeCenter()
        {
        }
        /// <summary>
        /// Both views are resized together, because one parameter change can alter the dimensions
        /// of both.
        /// </summary>
        private void VolumeSize_ParameterChangedEvent()
        {
            SetVolumeSizes();
            SetAscanSizes();
        }
        #endregion // Volume

        #region General cursor setting event
        private void MapSliceY_ParameterChangedEvent()
        {
            _volumeViewController.SetSliceYIndex(_config.MapSliceY.Index);
            OnCursorChanged();
        }
        /// <summary>
        /// The begin and end handlers for each axis constrain each other. Begin becomes the end
        /// parameter's minimum and end becomes the begin parameter's maximum. The pair is then sent
        /// to the view, and the cursor values are recomputed with the new gate.
        /// </summary>
        private void MapGateYBegin_ParameterChangedEvent()
        {
            _config.MapGateYEnd.ChangeMinimum(_config.MapGateYBegin.Index);
            _volumeViewController.SetGateYIndex(_config.MapGateYBegin.Index, _config.MapGateYEnd.Index);
            OnCursorChanged();
        }
        private void MapGateYEnd_ParameterChangedEvent()
        {
            _config.MapGateYBegin.ChangeMaximum(_config.MapGateYEnd.Index);
            _volumeViewController.SetGateYIndex(_config.MapGateYBegin.Index, _config.MapGateYEnd.Index);
            OnCursorChanged();
        }
        private void MapSliceX_ParameterChangedEvent()
        {
            _volumeViewController.SetSliceXIndex(_config.MapSliceX.Index);
            OnCursorChanged();
        }
        private void MapGateXBegin_ParameterChangedEvent()
        {
            _config.MapGateXEnd.ChangeMinimum(_config.MapGateXBegin.Index);
            _volumeViewController.SetGateXIndex(_config.MapGateXBegin.Index, _config.MapGateXEnd.Index);
            OnCursorChanged();
        }
        private void MapGateXEnd_ParameterChangedEvent()
        {
            _config.MapGateXBegin.ChangeMaximum(_config.MapGateXEnd.Index);
            _volumeViewController.SetGateXIndex(_config.MapGateXBegin.Index, _config.MapGateXEnd.Index);
            OnCursorChanged();
        }
        private void MapSliceZ_ParameterChangedEvent()
        {
            _volumeViewController.SetSliceZIndex(_config.MapSliceZ.Index);
            OnCursorChanged();
        }
        private void MapGateZBegin_ParameterChangedEvent()
        {
            _config.MapGateZEnd.ChangeMinimum(_config.MapGateZBegin.Index);
            _volumeViewController.SetGateZIndex(_config.MapGateZBegin.Index, _config.MapGateZEnd.Index);
            OnCursorChanged();
        }
        private void MapGateZEnd_ParameterChangedEvent()
        {
            _config.MapGateZBegin.ChangeMaximum(_config.MapGateZEnd.Index);
            _volumeViewController.SetGateZIndex(_config.MapGateZBegin.Index, _config.MapGateZEnd.Index);
            OnCursorChanged();
        }
        /// <summary>
        /// The six cursor handlers below copy a millimetre position or size from the parameter set
        /// into the volume view. They do not recompute amplitudes; that happens through the view's
        /// own cursor-changed events.
        /// </summary>
        private void MapCrossCursorX_ParameterChangedEvent()
        {
            _volumeViewController.XCrossCursorPosition_mm = _config.MapCrossCursorX.Position;
        }
        private void MapCrossCursorY_ParameterChangedEvent()
        {
            _volumeViewController.YCrossCursorPosition_mm = _config.MapCrossCursorY.Position;
        }
        private void MapCrossCursorZ_ParameterChangedEvent()
        {
            _volumeViewController.ZCrossCursorPosition_mm = _config.MapCrossCursorZ.Position;
        }
        private void MapCursorSizeX_ParameterChangedEvent()
        {
            _volumeViewController.XCursorSize_mm = _config.MapCursorSizeX.Size;
        }
        private void MapCursorSizeY_ParameterChangedEvent()
        {
            _volumeViewController.YCursorSize_mm = _config.MapCursorSizeY.Size;
        }
        private void MapCursorSizeZ_ParameterChangedEvent()
        {
            _volumeViewController.ZCursorSize_mm = _config.MapCursorSizeZ.Size;
        }
        #endregion // General cursor setting event

        #region Data to render
        /// <summary>
        /// One array per slice along Y. Each holds _dataWidth × _dataHeight samples with a row
        /// stride of _dataWidth, so sample (x, z) is at z × _dataWidth + x.
        /// </summary>
        protected ushort[][] _data;

        /// <summary>
        /// Power of two by which CalculateVolumeGain last multiplied the volume samples. SetGain
        /// subtracts 6 dB per power to cancel it.
        /// </summary>
        protected int _dataScalePower;
        /// <summary>
        /// 2 raised to _dataScalePower: for example, power 5 gives 32. When the power is 0, the
        /// factor is 1.
        /// </summary>
        protected int _dataScale { get { return (int) Math.Pow(2, _dataScalePower); } }

        /// <summary>
        /// Clears both processors, the reduced data, the scale power, the displayed volume and the
        /// cached size and volume, so the next sizing and data pass start from nothing. It also
        /// sets the offline flag back to false.
        /// </summary>
        public void ResetData()
        {
            _dataAmplitudeCalculator.ResetData();
            _dataAscanGetter.ResetData();

            _data = null;
            _dataScalePower = 0;
            _volumeViewController.SetVolumeData(null);

            IsOffline = false;
            currentSize = null;
            computedVolumeData = null;
        }

        protected int _dataWidth;
        protected int _dataHeight;

        /// <summary>
        /// Entry point for new acquisition frames. Under the shared lock (up to 2500 ms, otherwise
        /// the frame is dropped) it reduces the columns, hands the reduced data to both processors,
        /// builds and scales the volume and displays it. Gain must be re-sent after
        /// CalculateVolumeGain, because the scale power may have changed. The early return still
        /// passes through the finally block, so the lock is always released.
        /// </summary>
        public void SetSourceData(ushort[][] screenData)
        {
            System.Diagnostics.Trace.TraceInformation($"Entering SetSourceData. lockObject={lockObject.CurrentCount}");
            if (!lockObject.Wait(5 * LOCK_WAIT_TIME))
            {
                System.Diagnostics.Trace.TraceInformation("Failed to enter SetSourceData");
                return;
            }
            try
            {
                CompressData(screenData);
                _dataAmplitudeCalculator.SetData(_data, _dataWidth, _dataHeight);
                _dataAscanGetter.SetData(_data, _dataWidth, _dataHeight);

                var volumeData = CreateVolumeData();

                if (volumeData == null)
                    return;

                CalculateVolumeGain(volumeData);
                _volumeViewController.SetVolumeData(volumeData);
                OnCursorChanged();
                SetGain();
                SetThreshold();
                SetIsoLevel();
            }
            finally
            {
                lockObject.Release();
                System.Diagnostics.Trace.TraceInformation($"Exiting SetSourceData. lockObject={lockObject.CurrentCount}");
            }

        }

        private bool isDataChanged;

        /// <summary>
        /// Reduces each slice from the screen width to the GL width cached by IsChanged. When the
        /// widths match, the incoming arrays are used by reference and nothing is copied. Both
        /// sides are assumed to have _dataHeight rows.
        /// </summary>
        protected void CompressData(ushort[][] screenData)
        {
            var screenDataWidth = _config.Calculator.MapDimX_pt;

            if (_dataWidth == screenDataWidth)
            {
                _data = screenData;
                isDataChanged = true;
                return;
            }

            // Maps screen columns onto fewer data columns. For example, screen width 400 and data
            // width 100 give scale 0.25, so screen columns 0–3 land on data column 0 and 4–7 on
            // column 1.
            var scale = (float)_dataWidth/screenDataWidth;

            _data = new ushort[screenData.Length][];
            isDataChanged = true;
            // Slices are processed in parallel. Each iteration allocates and writes only its own
            // _data[i], so no two threads touch the same array.
            System.Threading.Tasks.Parallel.For(0, screenData.Length, i =>
                    {
                        _data[i] = new ushort[_dataWidth*_dataHeight];
                    
                        for (var x = 0; x < screenDataWidth; x++)
                        {
                            var dataX = (int) Math.Floor(scale*x);
                            for (var y = 0; y < _dataHeight; y++)
                            {
                                var screenIndex = y * screenDataWidth + x;
                                var index       = y * _dataWidth       + dataX;

                                // Indices past the end of either array are skipped, not thrown, so
                                // a slice shorter than expected is left partly zero.
                                if(screenIndex >= screenData[i].Length || index >= _data[i].Length)
                                    continue;

                                // Several screen columns fold into one data column, and the
                                // largest value wins. A peak that occupies a single screen column
                                // therefore survives the reduction.
                                _data[i][index] = Math.Max(_data[i][index], screenData[i][screenIndex]);
                            }
                        }
                    } 
                );
        }

        private ushort[] computedVolumeData;
        /// <summary>
        /// Rearranges slice-major data into one flat volume indexed z × (slices × width) + y ×
        /// width + x. Returns null when there is no data, and returns the cached volume when the
        /// data is not marked as changed.
        /// </summary>
        protected ushort[] CreateVolumeData()
        {
            if (_data == null)
                return null;

            if (!isDataChanged)
                return computedVolumeData;

            var sliceCount      = _data.Length;
            var volumeData      = new ushort[sliceCount * _dataWidth * _dataHeight];
            
            // Parallel over depth rows. Each z writes only its own block of sliceCount ×
            // _dataWidth entries, so the iterations never overlap.
            System.Threading.Tasks.Parallel.For(0, _dataHeight, z =>
                {
                    for (var y = 0; y < sliceCount; y++)
                        for (var x = 0; x < _dataWidth; x++)
                        {
                            // With width 100 and 50 slices, slice y=2, row z=3, column x=7 is read
                            // from _data[2][307] and written to 3 × 5000 + 2 × 100 + 7 = 15207.
                            var volumeDataIndex = z * sliceCount * _dataWidth + y * _dataWidth + x;
                            var dataIndex       = z * _dataWidth + x;
                            if(dataIndex >= _data[y].Length || volumeDataIndex >= volumeData.Length)
                                continue;
                            volumeData[volumeDataIndex] = _data[y][dataIndex];
                        }
                    }
                 );
            computedVolumeData = volumeData;
            return volumeData;
        }

        /// <summary>
        /// Stretches the volume in place by the largest power of two that keeps the peak below
        /// short.MaxValue (32767). For example, peak 1000: the loop stops at scale 64 (64000), then
        /// backs off to scale 32 (power 5), so the peak becomes 32000. A zero peak, or one already
        /// at 32767 or above, leaves power 0 and the data untouched.
        /// </summary>
        protected void CalculateVolumeGain(ushort[] volumeData)
        {
            const int MAX = short.MaxValue;
            var maxV = volumeData.AsParallel().Max();

            var power = 0;
            var scale = 1;
            if (maxV > 0)
            {
                while (scale * maxV < MAX)
                {
                    power++;
                    scale = 2 * scale;
                }
            }
            // The back-off applies only when power exceeds 1. With a peak between 16384 and 32766,
            // power stays 1, and doubling it gives up to 65532, which still fits in a ushort.
            if (power > 1)
            {
                power--;
                scale /= 2;
            }

            // Reset first, so a volume that needs no scaling also clears the previous frame's
            // power.
            _dataScalePower = 0;
            if (power > 0)
            {
                _dataScalePower = power;

                // Multiplies every sample by the chosen factor. The processors still hold the
                // unscaled _data, so amplitude readouts are not affected by this scaling.
                System.Threading.Tasks.Parallel.For(0, volumeData.Length, index =>
                    {
                        volumeData[index] = (ushort)(volumeData[index] * scale);
                    }
                );
            }
        }

        /// <summary>
        /// Each doubling of the samples is about +6 dB, so 6 dB per power is taken off the user's
        /// gain. Power 5 with gain 10 sends 10 − 30 = −20.
        /// </summary>
        protected void SetGain()
        {
            _volumeViewController.SetGain(-6 * _dataScalePower + _config.ColorGain.Gain);
        }
        protected void SetThreshold()
        {
            // Threshold and iso level are capped at 100 before being sent. Values below 100 pass
            // through unchanged.
            _volumeViewController.SetThreshold(Math.Min(100, _config.MapThreshold.Threshold));
        }
        protected void SetIsoLevel()
        {
            _volumeViewController.SetIsoLevel(Math.Min(100, _config.MapIsoLevel.Level));
        }
        protected void SetOpacity()
        {
            _volumeViewController.SetOpacity(_config.MapOpacity.Opacity);
        }
        #endregion // Data to render

        #region Cursors and ViewMode events
        /// <summary>
        /// Pushes fresh processing parameters, then refreshes the readout for the current layout. V
        /// has no case, so in that layout only the parameters are updated.
        /// </summary>
        private void OnCursorChanged()
        {
            SetDataProcessingParameters();
            switch (_config.MapVolumeView.VolumeView)
            {
                case VolumeViewEnum.B:
                    UpdateBscanCursor();
                    break;
                case VolumeViewEnum.C:
                    UpdateCscanCursor();
                    break;
                case VolumeViewEnum.D:
                    UpdateDscanCursor();
                    break;
                case VolumeViewEnum.BCDV:
                    UpdateBCDCursor();
                    break;
            }
        }
        /// <summary>
        /// Called when the B-scan pane's cursor moves. The B pane spans X horizontally and Z
        /// vertically, so its point and size are written into the X and Z cursor parameters. The
        /// readout is refreshed only when the B pane is visible (B or BCDV).
        /// </summary>
        private void OnCursorChangedB()
        {
            _config.MapCrossCursorX.SetNewValue((float)BscanCrossCursorPosition_mm.X);
            _config.MapCrossCursorZ.SetNewValue((float)BscanCrossCursorPosition_mm.Y);

            _config.MapCursorSizeX.SetNewValue((float)BscanCursorSize_mm.Width);
            _config.MapCursorSizeZ.SetNewValue((float)BscanCursorSize_mm.Height);

            SetDataProcessingParameters();
            switch (_config.MapVolumeView.VolumeView)
            {
                case VolumeViewEnum.B:
                    UpdateBscanCursor();
                    break;
                case VolumeViewEnum.BCDV:
                    UpdateBCDCursor();
                    break;
            }
        }
        /// <summary>
        /// The C pane spans X and Y, so its cursor feeds the X and Y parameters. It refreshes only
        /// in the C or BCDV layout.
        /// </summary>
        private void OnCursorChangedC()
        {
            _config.MapCrossCursorX.SetNewValue((float)CscanCrossCursorPosition_mm.X);
            _config.MapCrossCursorY.SetNewValue((float)CscanCrossCursorPosition_mm.Y);

            _config.MapCursorSizeX.SetNewValue((float)CscanCursorSize_mm.Width);
            _config.MapCursorSizeY.SetNewValue((float)CscanCursorSize_mm.Height);

            SetDataProcessingParameters();
            switch (_config.MapVolumeView.VolumeView)
            {
                case VolumeViewEnum.C:
                    UpdateCscanCursor();
                    break;
                case VolumeViewEnum.BCDV:
                    UpdateBCDCursor();
                    break;
            }
        }
        /// <summary>
        /// The D pane spans Y and Z: its horizontal value goes to Y and its vertical value to Z. It
        /// refreshes only in the D or BCDV layout.
        /// </summary>
        private void OnCursorChangedD()
        {
            _config.MapCrossCursorY.SetNewValue((float)DscanCrossCursorPosition_mm.X);
            _config.MapCrossCursorZ.SetNewValue((float)DscanCrossCursorPosition_mm.Y);

            _config.MapCursorSizeY.SetNewValue((float)DscanCursorSize_mm.Width);
            _config.MapCursorSizeZ.SetNewValue((float)DscanCursorSize_mm.Height);

            SetDataProcessingParameters();
            switch (_config.MapVolumeView.VolumeView)
            {
                case VolumeViewEnum.D:
                    UpdateDscanCursor();
                    break;
                case VolumeViewEnum.BCDV:
                    UpdateBCDCursor();
                    break;
            }
        }
        #endregion // Cursors and ViewMode events

        #region Bscan cursor data collection
        /// <summary>
        /// The A-scan is refreshed before the amplitude information. The found position written to
        /// the parameter set afterwards comes from the view, which UpdateBscanCursorInformation may
        /// have just updated in AREA mode. A missing found position clears the X and Z readouts to
        /// null.
        /// </summary>
        protected void UpdateBscanCursor()
        {
            UpdateBscanCursorAscanData();
            UpdateBscanCursorInformation();

            _config.MapFoundPositionX.SetNewValue(BscanCursorFoundPosition_mm == null ? (float?)null : (float)BscanCursorFoundPosition_mm.Value.X);
            _config.MapFoundPositionZ.SetNewValue(BscanCursorFoundPosition_mm == null ? (float?)null : (float)BscanCursorFoundPosition_mm.Value.Y);
        }
        protected void UpdateCscanCursor()
        {
            UpdateCscanCursorAscanData();
            UpdateCscanCursorInformation();

            _config.MapFoundPositionX.SetNewValue(CscanCursorFoundPosition_mm == null ? (float?)null : (float)CscanCursorFoundPosition_mm.Value.X);
            _config.MapFoundPositionY.SetNewValue(CscanCursorFoundPosition_mm == null ? (float?)null : (float)CscanCursorFoundPosition_mm.Value.Y);
        }
        protected void UpdateDscanCursor()
        {
            UpdateDscanCursorAscanData();
            UpdateDscanCursorInformation();

            _config.MapFoundPositionY.SetNewValue(DscanCursorFoundPosition_mm == null ? (float?)null : (float)DscanCursorFoundPosition_mm.Value.X);
            _config.MapFoundPositionZ.SetNewValue(DscanCursorFoundPosition_mm == null ? (float?)null : (float)DscanCursorFoundPosition_mm.Value.Y);
        }
        /// <summary>
        /// In the four-pane layout no A-scan is shown, so only amplitudes are refreshed. X and Z
        /// come from the B pane's found point, and Y from the D pane's horizontal value.
        /// </summary>
        protected void UpdateBCDCursor()
        {
            UpdateBCDCursorInformation();

            _config.MapFoundPositionX.SetNewValue(BscanCursorFoundPosition_mm == null ? (float?)null : (float)BscanCursorFoundPosition_mm.Value.X);
            _config.MapFoundPositionY.SetNewValue(DscanCursorFoundPosition_mm == null ? (float?)null : (float)DscanCursorFoundPosition_mm.Value.X);
            _config.MapFoundPositionZ.SetNewValue(BscanCursorFoundPosition_mm == null ? (float?)null : (float)BscanCursorFoundPosition_mm.Value.Y);
        }

        protected System.Windows.Point BscanCrossCursorPosition_mm
        {
            get { return _volumeViewController.BscanCrossCursorPosition_mm; }
        }
        protected System.Windows.Size BscanCursorSize_mm
        {
            get { return _volumeViewController.BscanCursorSize_mm; }
        }
        protected System.Windows.Point? BscanCursorFoundPosition_mm
        {
            get { return _volumeViewController.BscanCursorFoundPosition_mm; }
        }
        /// <summary>
        /// The A-scan cursor depth is the vertical coordinate. In AREA mode it uses the found peak
        /// when there is one, and otherwise the cross-cursor position. Nothing happens until the
        /// A-scan renderer has started.
        /// </summary>
        protected void UpdateBscanCursorAscanData()
        {
            if (_ascanViewController != null && _isAscanViewInitialized)
            {
                _ascanViewController.BCursorPosition = _config.CursorType.CursorType == CursorTypeEnum.AREA && BscanCursorFoundPosition_mm != null
                                                        ? BscanCursorFoundPosition_mm.Value.Y
                                                        : BscanCrossCursorPosition_mm.Y;

                _ascanViewController.SetAscanB(_dataAscanGetter.GetBscanAscan());
            }
        }
        /// <summary>
        /// With no data (before the first frame, or after a resize dropped it) the amplitude
        /// readout is cleared to null. In AREA mode, the sample position found by the calculator is
        /// copied back into the view so the view can show it.
        /// </summary>
        protected void UpdateBscanCursorInformation()
        {
            if (_data == null)
            {
                _config.CursorAmplitude.SetNewValue(null);
                return;
            }
            _config.CursorAmplitude.SetNewValue(_dataAmplitudeCalculator.GetBscanAmplitude());
            if (_config.CursorType.CursorType == CursorTypeEnum.AREA)
            {
                _volumeViewController.BscanCursorFoundPosition_sample = _dataAmplitudeCalculator.Parameters.BscanFoundPosition_sample;
            }
        }

        protected System.Windows.Point CscanCrossCursorPosition_mm
        {
            get { return _volumeViewController.CscanCrossCursorPosition_mm; }
        }
        protected System.Windows.Size CscanCursorSize_mm
        {
            // Returns a new Size built from the view's width and height; the B and D getters
            // return the view's value directly.
            get { return new System.Windows.Size(_volumeViewController.CscanCursorSize_mm.Width, _volumeViewController.CscanCursorSize_mm.Height); }
        }
        protected System.Windows.Point? CscanCursorFoundPosition_mm
        {
            get { return _volumeViewController.CscanCursorFoundPosition_mm; }
        }
        protected void UpdateCscanCursorAscanData()
        {
            if (_ascanViewController != null && _isAscanViewInitialized)
            {
                _ascanViewController.CCursorPosition = _config.CursorType.CursorType == CursorTypeEnum.AREA && CscanCursorFoundPosition_mm != null
                                                        ? CscanCursorFoundPosition_mm.Value.Y
                                                        : CscanCrossCursorPosition_mm.Y;

                _ascanViewController.SetAscanC(_dataAscanGetter.GetCscanAscan());
            }
        }
        protected void UpdateCscanCursorInformation()
        {
            if (_data == null)
            {
                _config.CursorAmplitude.SetNewValue(null);
                return;
            }
            _config.CursorAmplitude.SetNewValue(_dataAmplitudeCalculator.GetCscanAmlitude());
            if (_config.CursorType.CursorType == CursorTypeEnum.AREA)
            {
                _volumeViewController.CscanCursorFoundPosition_sample = _dataAmplitudeCalculator.Parameters.CscanFoundPosition_sample;
            }
        }

        protected System.Windows.Point DscanCrossCursorPosition_mm
        {
            get { return _volumeViewController.DscanCrossCursorPosition_mm; }
        }
        protected System.Windows.Size DscanCursorSize_mm
        {
            get { return _volumeViewController.DscanCursorSize_mm; }
        }
        protected System.Windows.Point? DscanCursorFoundPosition_mm
        {
            get { return _volumeViewController.DscanCursorFoundPosition_mm; }
        }
        protected void UpdateDscanCursorAscanData()
        {
            if (_ascanViewController != null && _isAscanViewInitialized)
            {
                _ascanViewController.DCursorPosition = _config.CursorType.CursorType == CursorTypeEnum.AREA && DscanCursorFoundPosition_mm != null
                                                        ? DscanCursorFoundPosition_mm.Value.Y
                                                        : DscanCrossCursorPosition_mm.Y;

                _ascanViewController.SetAscanD(_dataAscanGetter.GetDscanAscan());
            }
        }
        protected void UpdateDscanCursorInformation()
        {
            if (_data == null)
            {
                _config.CursorAmplitude.SetNewValue(null);
                return;
            }
            _config.CursorAmplitude.SetNewValue(_dataAmplitudeCalculator.GetDscanAmplitude());
            if (_config.CursorType.CursorType == CursorTypeEnum.AREA)
            {
                _volumeViewController.DscanCursorFoundPosition_sample = _dataAmplitudeCalculator.Parameters.DscanFoundPosition_sample;
            }
        }
        /// <summary>
        /// One amplitude query covers all three panes. In AREA mode the found sample position of
        /// each pane is copied back to its view.
        /// </summary>
        protected void UpdateBCDCursorInformation()
        {
            if (_data == null)
            {
                _config.CursorAmplitude.SetNewValue(null);
                return;
            }
            _config.CursorAmplitude.SetNewValue(_dataAmplitudeCalculator.GetBCDAmplitude());
            if (_config.CursorType.CursorType == CursorTypeEnum.AREA)
            {
                _volumeViewController.BscanCursorFoundPosition_sample = _dataAmplitudeCalculator.Parameters.BscanFoundPosition_sample;
                _volumeViewController.CscanCursorFoundPosition_sample = _dataAmplitudeCalculator.Parameters.CscanFoundPosition_sample;
                _volumeViewController.DscanCursorFoundPosition_sample = _dataAmplitudeCalculator.Parameters.DscanFoundPosition_sample;
            }
        }
        
        /// <summary>
        /// Builds one snapshot of cursor positions and sizes in samples, the rendering and
        /// cursor-mode flags, and all slice and gate indices. The same instance goes to both
        /// processors. Every cursor-change path calls this before reading amplitudes or A-scans, so
        /// the readouts use the current cursor and gates.
        /// </summary>
        protected void SetDataProcessingParameters()
        {
            DataPostProcessingBase.ParametersContainer parameters
                    = new DataPostProcessingBase.ParametersContainer
                    {
                        BscanPosition_sample = _volumeViewController.BscanCrossCursorPosition_sample,
                        CscanPosition_sample = _volumeViewController.CscanCrossCursorPosition_sample,
                        DscanPosition_sample = _volumeViewController.DscanCrossCursorPosition_sample,

                        BscanSize_sample = _volumeViewController.BscanCursorSize_sample,
                        CscanSize_sample = _volumeViewController.CscanCursorSize_sample,
                        DscanSize_sample = _volumeViewController.DscanCursorSize_sample,

                        IsSlice       = _config.MapRenderingType.Type == RenderingTypeEnum.SLICE,
                        IsTruncate    = _config.MapTruncateProjection.State,
                        IsArea        = _config.CursorType.CursorType == CursorTypeEnum.AREA,

                        XSlice        = _config.MapSliceX.Index,
                        XGateBegin    = _config.MapGateXBegin.Index,
                        XGateEnd      = _config.MapGateXEnd.Index,

                        YSlice        = _config.MapSliceY.Index,
                        YGateBegin    = _config.MapGateYBegin.Index,
                        YGateEnd      = _config.MapGateYEnd.Index,

                        ZSlice        = _config.MapSliceZ.Index,
                        ZGateBegin    = _config.MapGateZBegin.Index,
                        ZGateEnd      = _config.MapGateZEnd.Index,
                    };

            _dataAmplitudeCalculator.Parameters = parameters;
            _dataAscanGetter.Parameters = parameters;
        }
        #endregion // Bscan cursor data collection
    }
}
