using ColorTables;
using MainViewControlLibrary;
using MiraNeoGuiBasic;
using MiraNeoParameters;
using MiraNeoPopupControls;
using PostProcessing;
using SignalViewControlLibrary;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using VolumeViewControlLibrary;
using WPFShared;

namespace MiraNeoShotMode
{
    public abstract class ShotMainViewController
    {
        #region FIELDS

        /// <summary>
        /// Shared configuration passed to the constructor. Besides the items it exposes directly
        /// (gain, velocities, TGC, cursor type, A-scan view and the geometry calculator), it is the
        /// source for every ColorGain, BscanOpacity and CrackOpacity read here.
        /// </summary>
        protected ParameterSetExt _config;
        protected MainViewViewModel _mainViewModel;
        /// <summary>
        /// Holds the slice and gate slider models for all three axes. RefreshSlider picks which
        /// trio the main view model shows.
        /// </summary>
        protected SliderController _slider;
        protected ThresholdOpacitySliderController thresholdOpacityController;
        protected DigitalGainSliderController digitalGainController;
        protected VolumeViewComboSelectionViewModel volumeViewSelectionVM;
        protected RenderingTypeComboSelectionViewModel renderTypeVM;
        protected ProjectionScalingComboSelectionViewModel projectionScalingComboVM;

        /// <summary>
        /// Set only inside the renderer-start handler, just before the first SetVolumeSizes call.
        /// Until then SetVolumeSizes and SetDataProcessingParameters return at once.
        /// </summary>
        protected bool _isVolumeViewInitialized = false;
        protected VolumeViewController _volumeViewController;

        /// <summary>
        /// Set only inside the A-scan renderer-start handler. SetAscanSizes and the three A-scan
        /// data updates do nothing while it is false.
        /// </summary>
        protected bool _isAscanViewInitialized = false;
        protected VolumeSignalsViewController _ascanViewController;
        
        protected VolumeViewSelectionViewModel volViewSelViewModel;

        #endregion FIELDS

        #region ABSTRACT ITEMS

        /// <summary>
        /// Per-shot parameter items supplied by the derived class. CreateViewModels and
        /// RegisterEvents read them straight away, so each must return a live item before either is
        /// called.
        /// </summary>
        protected abstract SliceIndexItem ShotSliceX { get; }
        protected abstract SliceIndexItem ShotSliceY { get; }
        protected abstract SliceIndexItem ShotSliceZ { get; }
        protected abstract GateBeginIndexItem ShotGateXBegin { get; }
        protected abstract GateEndIndexItem ShotGateXEnd { get; }
        protected abstract GateBeginIndexItem ShotGateYBegin { get; }
        protected abstract GateEndIndexItem ShotGateYEnd { get; }
        protected abstract GateBeginIndexItem ShotGateZBegin { get; }
        protected abstract GateEndIndexItem ShotGateZEnd { get; }
        protected abstract MipThresholdItem ShotThreshold { get; }
        protected abstract TextureOpacityItem ShotOpacity { get; }
        protected abstract IsoLevelItem ShotIsoLevel { get; }
        protected abstract RenderingTypeItem ShotRenderingType { get; }
        protected abstract VolumeViewItem ShotVolumeView { get; }
        protected abstract VolumeHelpedViewItem ShotVolumeHelpedView { get; }
        protected abstract ProjectionScalingItem ShotProjectionScaling { get; }
        protected abstract BoundingBoxVisibilityItem ShotBoundingBoxVisibility { get; }
        protected abstract NavigatorVisibilityItem ShotNavigatorVisibility { get; }
        protected abstract TruncateProjectionItem ShotTruncateProjection { get; }
        protected abstract CrossCursorItem ShotCrossCursorX { get; }
        protected abstract CrossCursorItem ShotCrossCursorY { get; }
        protected abstract CrossCursorItem ShotCrossCursorZ { get; }
        protected abstract CursorSizeItem ShotCursorSizeX { get; }
        protected abstract CursorSizeItem ShotCursorSizeY { get; }
        protected abstract CursorSizeItem ShotCursorSizeZ { get; }
        protected abstract PositionResultItem ShotFoundPositionX { get; }
        protected abstract PositionResultItem ShotFoundPositionY { get; }
        protected abstract PositionResultItem ShotFoundPositionZ { get; }
        /// <summary>
        /// These three give the Y axis of the volume and A-scan geometry; X and Z come from the
        /// configuration's calculator instead.
        /// </summary>
        protected abstract int ShotDimY_pt { get; }
        protected abstract float ShotOriginY_mm { get; }
        protected abstract float ShotSizeY_mm_GL { get; }
        protected abstract ArrayModeItem ArrayMode { get; }

        #endregion ABSTRACT ITEMS

        #region EVENTS

        /// <summary>
        /// Subscribers are expected to run the passed action on the UI thread. Only the color setup
        /// in the two renderer-start handlers goes through it; with no subscriber those colors are
        /// never set.
        /// </summary>
        public event Action<Action> InvokeActionInMainThread;

        #endregion EVENTS

        #region CONSTRUCTORS

        /// <summary>
        /// Only stores the configuration. No view model or controller exists until CreateViewModels
        /// runs.
        /// </summary>
        public ShotMainViewController(ParameterSetExt config)
        {
            _config = config;
        }

        #endregion CONSTRUCTORS

        #region PUBLIC METHODS

        /// <summary>
        /// Null until CreateViewModels has run.
        /// </summary>
        public ViewModelBase MainViewModel => _mainViewModel;

        /// <summary>
        /// The null-conditional call makes this a no-op before CreateViewModels; data-loading state
        /// is forwarded to the volume view only, not to the A-scan view.
        /// </summary>
        public virtual void BeginDataLoading()
        {
            _volumeViewController?.BeginDataLoading();
        }

        public virtual void EndDataLoading()
        {
            _volumeViewController?.EndDataLoading();
        }

        /// <summary>
        /// Must run before RegisterEvents and before any handler fires, since the handlers
        /// dereference both view controllers without null checks.
        /// </summary>
        public void CreateViewModels()
        {
            _slider = new SliderController(ShotSliceX, ShotSliceY, ShotSliceZ, ShotGateXBegin, ShotGateXEnd, ShotGateYBegin, ShotGateYEnd, ShotGateZBegin, ShotGateZEnd);
            thresholdOpacityController = new ThresholdOpacitySliderController(ShotThreshold, ShotOpacity);
            digitalGainController = new DigitalGainSliderController(_config.ColorGain);

            volumeViewSelectionVM = new VolumeViewComboSelectionViewModel(ShotVolumeView);
            renderTypeVM = new RenderingTypeComboSelectionViewModel(ShotRenderingType);
            projectionScalingComboVM = new ProjectionScalingComboSelectionViewModel(ShotProjectionScaling);

            // Each renderer-start handler is attached before Initialize, so it is already in place
            // whenever that renderer reports it has started. Both controllers are initialized with
            // the same "SHOT" key.
            _volumeViewController = new VolumeViewController();
            _volumeViewController.OnRendererStarted += VolumeViewController_OnRendererStarted;
            _volumeViewController.Initialize("SHOT");

            _ascanViewController = new VolumeSignalsViewController();
            _ascanViewController.OnRendererStarted += AscanViewController_OnRendererStarted;
            _ascanViewController.Initialize("SHOT");

            // The main view model takes the view models of both controllers, so it can only be
            // built after they are initialized.
            _mainViewModel = new MainViewViewModel()
            {
                ViewControlFullVM = _volumeViewController.ViewModel,
                AscanControlVM = _ascanViewController.ViewModel
            };

            volViewSelViewModel = new VolumeViewSelectionViewModel(ShotVolumeView);

            // Fills the slider and combo slots on the freshly built main view model; needs
            // _mainViewModel and every controller above to exist.
            RefreshSlider();
        }

        /// <summary>
        /// Binary semaphore that serializes SetVolumeSizes, ResetData and CreateVolumeData around
        /// _data and the view's volume data. Each waits with a timeout and, on timeout, traces and
        /// returns without doing its work.
        /// </summary>
        protected SemaphoreSlim _dataLocker = new SemaphoreSlim(1);
        /// <summary>
        /// Wait timeout in milliseconds for SetVolumeSizes and ResetData; CreateVolumeData waits
        /// twice as long, 1500 ms at this value.
        /// </summary>
        protected int LOCK_WAIT_TIME = 750;

        /// <summary>
        /// Both calculators receive the same raw channel arrays in SetSourceData and the same
        /// parameter container in SetDataProcessingParameters.
        /// </summary>
        protected DataAmplitudeCalculator _dataAmplitudeCalculator = new DataAmplitudeCalculator();
        protected DataAscanGetter _dataAscanGetter = new DataAscanGetter();

        /// <summary>
        /// With SLICE rendering the sliders drive the single slice indices; with every other type
        /// they drive the gate pairs. This is why a rendering-type change calls it again.
        /// </summary>
        protected void RefreshSlider()
        {
            if (ShotRenderingType.Type == RenderingTypeEnum.SLICE)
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
            _mainViewModel.DigitalGainVM = digitalGainController.ViewModelDigitalGain;
            _mainViewModel.VolumeViewTypeVM = volumeViewSelectionVM;
            _mainViewModel.ProjectionScalingVM = projectionScalingComboVM;
            _mainViewModel.RenderTypeVM = renderTypeVM;
        }
        
        /// <summary>
        /// Runs once: it detaches itself first, so a later start notification does not repeat the
        /// setup. Colors go through the main-thread hook; the remaining calls run on whichever
        /// thread raised the event.
        /// </summary>
        private void VolumeViewController_OnRendererStarted()
        {
            _volumeViewController.OnRendererStarted -= VolumeViewController_OnRendererStarted;

            InvokeActionInMainThread?.Invoke(() =>
            {
                _volumeViewController.SetBackgroundColor(Colors.Black);
                _volumeViewController.SetRuleColor(Colors.White);
                _volumeViewController.SetCursorColor(Colors.White);
            });

            // Axis rules are applied here rather than in RegisterEvents' initial pass, because
            // this handler is the point where the volume renderer is ready.
            AxisPosition_ParameterChangedEvent();

            _volumeViewController.SetColorTable(ColorTable.ACSColorTable);
            _volumeViewController.SetIsoSurfaceColor(255, 215, 0);
            _volumeViewController.SetBoundingBoxColor(255, 255, 255);
            SetGain();
            SetThreshold();
            SetOpacity();
            SetIsoLevel();
            // The flag has to be set before SetVolumeSizes, which returns early while it is false.
            // UpdateViewModeVolume and the slice and gate calls below then fill the new renderer
            // with the current parameter state.
            _isVolumeViewInitialized = true;
            SetVolumeSizes();
            UpdateViewModeVolume();
            _volumeViewController.SetSliceXIndex(ShotSliceX.Index);
            _volumeViewController.SetSliceYIndex(ShotSliceY.Index);
            _volumeViewController.SetSliceZIndex(ShotSliceZ.Index);
            _volumeViewController.SetGateYIndex(ShotGateYBegin.Index, ShotGateYEnd.Index);
            _volumeViewController.SetGateXIndex(ShotGateXBegin.Index, ShotGateXEnd.Index);
            _volumeViewController.SetGateZIndex(ShotGateZBegin.Index, ShotGateZEnd.Index);
            _volumeViewController.Truncate(ShotTruncateProjection.State);
            // Starts the volume view on the B view whatever ShotVolumeView holds; the A-scan
            // handler does the same.
            _volumeViewController.SetB();

            // The twelve view events are attached only after setup, so margin, zoom and cursor
            // changes made during setup are not forwarded. Dispose detaches the same twelve.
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
        /// <summary>
        /// Runs once, detaching itself first. Colors go through the main-thread hook; the gain,
        /// TGC, sizes and visibility that follow are set directly from the current configuration.
        /// </summary>
        private void AscanViewController_OnRendererStarted()
        {
            _ascanViewController.OnRendererStarted -= AscanViewController_OnRendererStarted;

            InvokeActionInMainThread?.Invoke(() =>
            {
                _ascanViewController.SetBackgroundColor(Colors.Black);
                _ascanViewController.SetSignalColor(Colors.Lime);
                _ascanViewController.SetRuleColor(Colors.White);
                _ascanViewController.SetTgcSlopeColor(Colors.Yellow);
                _ascanViewController.SetCursorColor(Colors.White);
            });
            // All four rule flags are off for the A-scan, unlike the volume view, whose rules
            // follow AxisPosition.
            _ascanViewController.SetRuleVisible(false, false, false, false);
            _ascanViewController.SetHorizontalTickSpaceMinimum(29);
            // The filling matches AscanView_ParameterChangedEvent: level 20 only for FILLED.
            _ascanViewController.SetSignalFilling(_config.AscanView.AscanView == AscanViewEnum.FILLED, 20);
            _ascanViewController.SetGain(_config.ColorGain.Gain);
            UpdateTGC();
            // Set before SetAscanSizes, which does nothing while the flag is false; the cursor
            // A-scan updates also wait on it.
            _isAscanViewInitialized = true;
            SetAscanSizes();
            _ascanViewController.SetB();
            // Visible for EMPTY and FILLED, hidden only for OFF.
            _ascanViewController.ShowAscan(_config.AscanView.AscanView != AscanViewEnum.OFF);
        }

        /// <summary>
        /// The B, C and D handlers below mirror the volume view's per-panel margin and zoom onto
        /// the matching A-scan panel. A zoom change passes factor and scroll; a zoom move passes
        /// only the new scroll.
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
        /// <summary>
        /// A cursor moved in the B panel is turned into parameter values and a data refresh by
        /// OnCursorChangedB; the C and D handlers do the same through their own methods.
        /// </summary>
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

        /// <summary>
        /// Detaches the twelve view events attached in the renderer-start handler before disposing
        /// the volume controller. Parameter subscriptions are removed by UnregisterEvents, not
        /// here.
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

        /// <summary>
        /// Call after CreateViewModels. Four geometry parameters share
        /// VolumeSize_ParameterChangedEvent, so any of them resizes both views.
        /// </summary>
        public void RegisterEvents()
        {
            _config.ColorGain.ParameterChangedEvent += ColorGain_ParameterChangedEvent;
            ShotThreshold.ParameterChangedEvent += ShotThreshold_ParameterChangedEvent;
            ShotOpacity.ParameterChangedEvent += ShotOpacity_ParameterChangedEvent;
            ShotIsoLevel.ParameterChangedEvent += ShotIsoLevel_ParameterChangedEvent;
            ShotRenderingType.ParameterChangedEvent += ShotRenderingType_ParameterChangedEvent;
            ShotVolumeView.ParameterChangedEvent += ShotVolumeView_ParameterChangedEvent;
            ShotVolumeHelpedView.ParameterChangedEvent += ShotVolumeHelpedView_ParameterChangedEvent;
            ShotProjectionScaling.ParameterChangedEvent += ShotProjectionScaling_ParameterChangedEvent;
            ShotBoundingBoxVisibility.ParameterChangedEvent += ShotBoundingBoxVisibility_ParameterChangedEvent;
            ShotNavigatorVisibility.ParameterChangedEvent += ShotNavigatorVisibility_ParameterChangedEvent;
            ShotTruncateProjection.ParameterChangedEvent += ShotTruncateProjection_ParameterChangedEvent;

            _config.AscanView.ParameterChangedEvent += AscanView_ParameterChangedEvent;
            _config.AxisPosition.ParameterChangedEvent += AxisPosition_ParameterChangedEvent;
            _config.CursorType.ParameterChangedEvent += CursorType_ParameterChangedEvent;
            _config.AscanTGCVisibility.ParameterChangedEvent += AscanTGCVisibility_ParameterChangedEvent;
            _config.AnalogGain.ParameterChangedEvent += AnalogGain_ParameterChangedEvent;
            _config.HardwareTGC.ParameterChangedEvent += HardwareTGC_ParameterChangedEvent;
            _config.HardwareTGCDelay.ParameterChangedEvent += HardwareTGCDelay_ParameterChangedEvent;
            _config.MaterialVelocity.ParameterChangedEvent += MaterialVelocity_ParameterChangedEvent;
            _config.ProcessingVelocity.ParameterChangedEvent += ProcessingVelocity_ParameterChangedEvent;

            _config.SectorZoom.ParameterChangedEvent += VolumeSize_ParameterChangedEvent;
            _config.SectorPan.ParameterChangedEvent += VolumeSize_ParameterChangedEvent;
            ArrayMode.ParameterChangedEvent += VolumeSize_ParameterChangedEvent;
            _config.MatrixStep.ParameterChangedEvent += VolumeSize_ParameterChangedEvent;

            ShotSliceY.ParameterChangedEvent += ShotSliceY_ParameterChangedEvent;
            ShotSliceX.ParameterChangedEvent += ShotSliceX_ParameterChangedEvent;
            ShotSliceZ.ParameterChangedEvent += ShotSliceZ_ParameterChangedEvent;
            ShotGateYBegin.ParameterChangedEvent += ShotGateYBegin_ParameterChangedEvent;
            ShotGateYEnd.ParameterChangedEvent += ShotGateYEnd_ParameterChangedEvent;
            ShotGateXBegin.ParameterChangedEvent += ShotGateXBegin_ParameterChangedEvent;
            ShotGateXEnd.ParameterChangedEvent += ShotGateXEnd_ParameterChangedEvent;
            ShotGateZBegin.ParameterChangedEvent += ShotGateZBegin_ParameterChangedEvent;
            ShotGateZEnd.ParameterChangedEvent += ShotGateZEnd_ParameterChangedEvent;

            ShotCrossCursorX.ParameterChangedEvent += ShotCrossCursorX_ParameterChangedEvent;
            ShotCrossCursorY.ParameterChangedEvent += ShotCrossCursorY_ParameterChangedEvent;
            ShotCrossCursorZ.ParameterChangedEvent += ShotCrossCursorZ_ParameterChangedEvent;
            ShotCursorSizeX.ParameterChangedEvent += ShotCursorSizeX_ParameterChangedEvent;
            ShotCursorSizeY.ParameterChangedEvent += ShotCursorSizeY_ParameterChangedEvent;
            ShotCursorSizeZ.ParameterChangedEvent += ShotCursorSizeZ_ParameterChangedEvent;

            {
                // Pushes the current values through the handlers once so the views match the
                // parameters before any change arrives. The ColorGain and CursorType handlers call
                // both view controllers directly; the size handler is gated by the initialized
                // flags, so it does nothing before the renderers have started.
                ColorGain_ParameterChangedEvent();
                AscanView_ParameterChangedEvent();
                VolumeSize_ParameterChangedEvent();
                CursorType_ParameterChangedEvent();

                UpdateTGC();
            }
        }

        /// <summary>
        /// Removes every subscription RegisterEvents adds, item for item. No handler runs here and
        /// the views keep their last settings.
        /// </summary>
        public void UnregisterEvents()
        {
            _config.ColorGain.ParameterChangedEvent -= ColorGain_ParameterChangedEvent;
            ShotThreshold.ParameterChangedEvent -= ShotThreshold_ParameterChangedEvent;
            ShotOpacity.ParameterChangedEvent -= ShotOpacity_ParameterChangedEvent;
            ShotIsoLevel.ParameterChangedEvent -= ShotIsoLevel_ParameterChangedEvent;
            ShotRenderingType.ParameterChangedEvent -= ShotRenderingType_ParameterChangedEvent;
            ShotVolumeView.ParameterChangedEvent -= ShotVolumeView_ParameterChangedEvent;
            ShotVolumeHelpedView.ParameterChangedEvent -= ShotVolumeHelpedView_ParameterChangedEvent;
            ShotProjectionScaling.ParameterChangedEvent -= ShotProjectionScaling_ParameterChangedEvent;
            ShotBoundingBoxVisibility.ParameterChangedEvent -= ShotBoundingBoxVisibility_ParameterChangedEvent;
            ShotNavigatorVisibility.ParameterChangedEvent -= ShotNavigatorVisibility_ParameterChangedEvent;
            ShotTruncateProjection.ParameterChangedEvent -= ShotTruncateProjection_ParameterChangedEvent;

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
            ArrayMode.ParameterChangedEvent -= VolumeSize_ParameterChangedEvent;
            _config.MatrixStep.ParameterChangedEvent -= VolumeSize_ParameterChangedEvent;

            ShotSliceY.ParameterChangedEvent -= ShotSliceY_ParameterChangedEvent;
            ShotSliceX.ParameterChangedEvent -= ShotSliceX_ParameterChangedEvent;
            ShotSliceZ.ParameterChangedEvent -= ShotSliceZ_ParameterChangedEvent;
            ShotGateYBegin.ParameterChangedEvent -= ShotGateYBegin_ParameterChangedEvent;
            ShotGateYEnd.ParameterChangedEvent -= ShotGateYEnd_ParameterChangedEvent;
            ShotGateXBegin.ParameterChangedEvent -= ShotGateXBegin_ParameterChangedEvent;
            ShotGateXEnd.ParameterChangedEvent -= ShotGateXEnd_ParameterChangedEvent;
            ShotGateZBegin.ParameterChangedEvent -= ShotGateZBegin_ParameterChangedEvent;
            ShotGateZEnd.ParameterChangedEvent -= ShotGateZEnd_ParameterChangedEvent;

            ShotCrossCursorX.ParameterChangedEvent -= ShotCrossCursorX_ParameterChangedEvent;
            ShotCrossCursorY.ParameterChangedEvent -= ShotCrossCursorY_ParameterChangedEvent;
            ShotCrossCursorZ.ParameterChangedEvent -= ShotCrossCursorZ_ParameterChangedEvent;
            ShotCursorSizeX.ParameterChangedEvent -= ShotCursorSizeX_ParameterChangedEvent;
            ShotCursorSizeY.ParameterChangedEvent -= ShotCursorSizeY_ParameterChangedEvent;
            ShotCursorSizeZ.ParameterChangedEvent -= ShotCursorSizeZ_ParameterChangedEvent;
        }

        /// <summary>
        /// The volume view gets the gain minus the data-scaling compensation through SetGain; the
        /// A-scan view gets the raw configured gain.
        /// </summary>
        private void ColorGain_ParameterChangedEvent()
        {
            SetGain();
            _ascanViewController.SetGain(_config.ColorGain.Gain);
        }

        private void ShotThreshold_ParameterChangedEvent()
        {
            SetThreshold();
        }

        private void ShotOpacity_ParameterChangedEvent()
        {
            SetOpacity();
        }

        private void ShotIsoLevel_ParameterChangedEvent()
        {
            SetIsoLevel();
        }

        /// <summary>
        /// Opacity can be edited only with TEXTURE rendering, for both the B-scan and crack
        /// settings.
        /// </summary>
        private void UpdateOpacityChangable()
        {
            _config.BscanOpacity.IsChangable = (_config.BscanRenderingType.Type == RenderingTypeEnum.TEXTURE);
            _config.CrackOpacity.IsChangable = (_config.CrackRenderingType.Type == RenderingTypeEnum.TEXTURE);
        }

        /// <summary>
        /// Needs _volumeViewController. Values outside the four cases leave the current view mode
        /// unchanged.
        /// </summary>
        protected void UpdateViewModeVolume()
        {
            UpdateOpacityChangable();

            // IsSlice in SetDataProcessingParameters also keys on SLICE.
            switch (ShotRenderingType.Type)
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
                default:
                    break;
            }
        }

        /// <summary>
        /// The slider set is swapped first, then the renderer mode; the cursor refresh comes last
        /// because IsSlice in the processing parameters depends on the rendering type.
        /// </summary>
        private void ShotRenderingType_ParameterChangedEvent()
        {
            RefreshSlider();
            UpdateViewModeVolume();
            OnCursorChanged();
        }

        private void ShotVolumeView_ParameterChangedEvent()
        {
            var type = ShotVolumeView.VolumeView;
            switch (type)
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
                // In both V and BCDV the A-scan panel is cleared. Only the B, C and D single
                // views have an A-scan.
                case VolumeViewEnum.V:
                    _volumeViewController.SetV();
                    _ascanViewController.SetNone();
                    break;
                case VolumeViewEnum.BCDV:
                    _volumeViewController.SetBCDV();
                    _ascanViewController.SetNone();
                    break;
                default:
                    break;
            }
            // Only BCDV is the multi-panel layout, and only BCDV gets UpdateBCDCursor in
            // OnCursorChanged.
            _mainViewModel.IsSingle = (type != VolumeViewEnum.BCDV);
            _mainViewModel.IsAscanApplicable = (type == VolumeViewEnum.B || type == VolumeViewEnum.C || type == VolumeViewEnum.D);
            // Recomputes amplitude, found positions and, for B, C and D, the A-scan for the newly
            // selected layout.
            OnCursorChanged();
        }

        /// <summary>
        /// Forwards the helped-view state directly to the volume view's volume visibility.
        /// </summary>
        private void ShotVolumeHelpedView_ParameterChangedEvent()
        {
            _volumeViewController.ShowVolume(ShotVolumeHelpedView.State);
        }

        /// <summary>
        /// Changing the scaling mode resets all three A-scan panels to zoom factor 1 and scroll 0;
        /// the volume view's own zoom events then drive them from there.
        /// </summary>
        private void ShotProjectionScaling_ParameterChangedEvent()
        {
            switch (ShotProjectionScaling.Scaling)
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
                default:
                    break;
            }

            _ascanViewController.SetZoomB(1, 0);
            _ascanViewController.SetZoomC(1, 0);
            _ascanViewController.SetZoomD(1, 0);
        }

        private void ShotBoundingBoxVisibility_ParameterChangedEvent()
        {
            _volumeViewController.ShowBoundingBox(ShotBoundingBoxVisibility.State);
        }

        private void ShotNavigatorVisibility_ParameterChangedEvent()
        {
            _volumeViewController.ShowNavigator(ShotNavigatorVisibility.State);
        }

        private void ShotTruncateProjection_ParameterChangedEvent()
        {
            _volumeViewController.Truncate(ShotTruncateProjection.State);
        }

        /// <summary>
        /// EMPTY and FILLED both show the A-scan and differ only in filling; any other value leaves
        /// the A-scan as it is.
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
                default:
                    break;
            }
        }

        /// <summary>
        /// The first flag is always true and the second always false; TOP sets only the third of
        /// the remaining two, BOTTOM only the fourth, HIDDEN neither.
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
                default:
                    break;
            }
        }

        /// <summary>
        /// Besides the cursor shape, AREA switches the amplitude path to the found-position logic
        /// in the cursor update methods and sets IsArea in the processing parameters.
        /// </summary>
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
                default:
                    break;
            }
        }

        /// <summary>
        /// Recomputes all four A-scan TGC settings from configuration; used at A-scan renderer
        /// start and at the end of RegisterEvents.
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

        /// <summary>
        /// The analog gain is scaled so that 36 maps to 100 and 18 to 50.
        /// </summary>
        private void AnalogGain_ParameterChangedEvent()
        {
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
        /// Velocity enters both the delay and the slope formulas, so a change recomputes both;
        /// ProcessingVelocity below does the same.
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

        /// <summary>
        /// ProcessingVelocity wins whenever it has a value, otherwise MaterialVelocity is used.
        /// Example: delay 10 and velocity 6000 give 10 * 6000 / 2000 = 30.
        /// </summary>
        protected void SetTGCDelay()
        {
            float v = _config.ProcessingVelocity.HasValue ? _config.ProcessingVelocity.Velocity : _config.MaterialVelocity.Velocity;

            float t = _config.HardwareTGCDelay.Delay * v / 2000;
            _ascanViewController.SetTgcStartDelay(t);
        }

        /// <summary>
        /// Same velocity choice as SetTGCDelay, with the velocity now in the divisor. Example: TGC
        /// 3 and velocity 6000 give t = 3 * 2000 / 6000 = 1, sent as a speed of 100 * 1 / 36, about
        /// 2.78.
        /// </summary>
        protected void SetTGCValue()
        {
            float v = _config.ProcessingVelocity.HasValue ? _config.ProcessingVelocity.Velocity : _config.MaterialVelocity.Velocity;

            float t = _config.HardwareTGC.TGC * 2000.0F / v;

            _ascanViewController.SetTgcSpeed(100.0F * t / 36.0F);
        }

        /// <summary>
        /// Pushes the current geometry to the volume view, then drops both the view's volume data
        /// and _data, so cursor amplitude reads as null until SetSourceData supplies new data. It
        /// does nothing before the volume renderer has started.
        /// </summary>
        protected void SetVolumeSizes()
        {
            if (!_isVolumeViewInitialized)
                return;

            System.Diagnostics.Trace.TraceInformation($"Entering {nameof(SetVolumeSizes)}");

            // On timeout the resize is skipped entirely and the old size and data stay in place.
            if (!_dataLocker.Wait(LOCK_WAIT_TIME))
            {
                System.Diagnostics.Trace.TraceInformation($"Failed to enter {nameof(SetVolumeSizes)}");
                return;
            }

            try
            {
                _volumeViewController.SetVolumeSize(new VolumeSize()
                {
                    DimX = _config.Calculator.ShotDimX_pt,
                    DimY = ShotDimY_pt,
                    DimZ = _config.Calculator.ShotDimZ_pt,

                    OriginX = _config.Calculator.ShotOriginXLeft_mm,
                    OriginY = ShotOriginY_mm,
                    OriginZ = 0.0F,

                    SizeX = _config.Calculator.ShotSizeX_mm,
                    SizeY = ShotSizeY_mm_GL,
                    SizeZ = _config.Calculator.ShotSizeZ_mm
                });

                // The old data no longer matches the new dimensions, so both the view's copy and
                // _data are cleared inside the lock.
                _volumeViewController.SetVolumeData(null);
                _data = null;
            }
            finally
            {
                _dataLocker.Release();
                System.Diagnostics.Trace.TraceInformation($"Exiting  {nameof(SetVolumeSizes)}");
            }
        }

        /// <summary>
        /// Same geometry as SetVolumeSizes, applied without taking the data lock; the A-scan view's
        /// data is reset afterwards. It does nothing before the A-scan renderer has started.
        /// </summary>
        protected void SetAscanSizes()
        {
            if (!_isAscanViewInitialized)
                return;

            _ascanViewController.SetAscanSize(new AscanSize()
            {
                DimX = _config.Calculator.ShotDimX_pt,
                DimY = ShotDimY_pt,
                DimZ = _config.Calculator.ShotDimZ_pt,

                OriginX = _config.Calculator.ShotOriginXLeft_mm,
                OriginY = ShotOriginY_mm,
                OriginZ = 0.0F,

                SizeX = _config.Calculator.ShotSizeX_mm,
                SizeY = ShotSizeY_mm_GL,
                SizeZ = _config.Calculator.ShotSizeZ_mm
            });
            _ascanViewController.ResetData();
        }

        /// <summary>
        /// Each step returns early until its renderer has started, so this can run from
        /// RegisterEvents before either view is ready.
        /// </summary>
        private void VolumeSize_ParameterChangedEvent()
        {
            SetVolumeSizes();
            SetAscanSizes();
        }

        /// <summary>
        /// Each slice handler forwards the index to the volume view and then recomputes cursor
        /// data, since the slice indices are part of the processing parameters.
        /// </summary>
        private void ShotSliceY_ParameterChangedEvent()
        {
            _volumeViewController.SetSliceYIndex(ShotSliceY.Index);
            OnCursorChanged();
        }

        /// <summary>
        /// The end item's minimum is raised to the new begin, keeping end at or above begin; the
        /// end handlers lower the begin maximum the same way. The pair is then sent together.
        /// </summary>
        private void ShotGateYBegin_ParameterChangedEvent()
        {
            ShotGateYEnd.ChangeMinimum(ShotGateYBegin.Index);
            _volumeViewController.SetGateYIndex(ShotGateYBegin.Index, ShotGateYEnd.Index);
            OnCursorChanged();
        }

        private void ShotGateYEnd_ParameterChangedEvent()
        {
            ShotGateYBegin.ChangeMaximum(ShotGateYEnd.Index);
            _volumeViewController.SetGateYIndex(ShotGateYBegin.Index, ShotGateYEnd.Index);
            OnCursorChanged();
        }

        private void ShotSliceX_ParameterChangedEvent()
        {
            _volumeViewController.SetSliceXIndex(ShotSliceX.Index);
            OnCursorChanged();
        }

        private void ShotGateXBegin_ParameterChangedEvent()
        {
            ShotGateXEnd.ChangeMinimum(ShotGateXBegin.Index);
            _volumeViewController.SetGateXIndex(ShotGateXBegin.Index, ShotGateXEnd.Index);
            OnCursorChanged();
        }

        private void ShotGateXEnd_ParameterChangedEvent()
        {
            ShotGateXBegin.ChangeMaximum(ShotGateXEnd.Index);
            _volumeViewController.SetGateXIndex(ShotGateXBegin.Index, ShotGateXEnd.Index);
            OnCursorChanged();
        }

        private void ShotSliceZ_ParameterChangedEvent()
        {
            _volumeViewController.SetSliceZIndex(ShotSliceZ.Index);
            OnCursorChanged();
        }

        private void ShotGateZBegin_ParameterChangedEvent()
        {
            ShotGateZEnd.ChangeMinimum(ShotGateZBegin.Index);
            _volumeViewController.SetGateZIndex(ShotGateZBegin.Index, ShotGateZEnd.Index);
            OnCursorChanged();
        }

        private void ShotGateZEnd_ParameterChangedEvent()
        {
            ShotGateZBegin.ChangeMaximum(ShotGateZEnd.Index);
            _volumeViewController.SetGateZIndex(ShotGateZBegin.Index, ShotGateZEnd.Index);
            OnCursorChanged();
        }

        /// <summary>
        /// Parameter-to-view direction: the parameter value sets the view cursor in millimetres.
        /// The reverse direction runs through OnCursorChangedB, C and D.
        /// </summary>
        private void ShotCrossCursorX_ParameterChangedEvent()
        {
            _volumeViewController.XCrossCursorPosition_mm = ShotCrossCursorX.Position;
        }

        private void ShotCrossCursorY_ParameterChangedEvent()
        {
            _volumeViewController.YCrossCursorPosition_mm = ShotCrossCursorY.Position;
        }

        private void ShotCrossCursorZ_ParameterChangedEvent()
        {
            _volumeViewController.ZCrossCursorPosition_mm = ShotCrossCursorZ.Position;
        }

        private void ShotCursorSizeX_ParameterChangedEvent()
        {
            _volumeViewController.XCursorSize_mm = ShotCursorSizeX.Size;
        }

        private void ShotCursorSizeY_ParameterChangedEvent()
        {
            _volumeViewController.YCursorSize_mm = ShotCursorSizeY.Size;
        }

        private void ShotCursorSizeZ_ParameterChangedEvent()
        {
            _volumeViewController.ZCursorSize_mm = ShotCursorSizeZ.Size;
        }

        #region DATA PROCESSOR

        /// <summary>
        /// One array per channel, each holding width * height samples row by row. Null after
        /// ResetData or SetVolumeSizes, and on that null the cursor methods report no amplitude.
        /// </summary>
        protected ushort[][] _data;
        /// <summary>
        /// Exponent of the power-of-two factor CalculateVolumeGain applied to the last volume;
        /// SetGain subtracts 6 per step to compensate.
        /// </summary>
        protected int _dataScalePower = 0;
        /// <summary>
        /// Equals that factor: a power of 5 gives 32.
        /// </summary>
        protected int _dataScale => (int)Math.Pow(2, _dataScalePower);

        /// <summary>
        /// Clears both calculators, the data, the scale exponent and the view's volume under the
        /// lock, then resets IsOffline to false. On lock timeout nothing is cleared.
        /// </summary>
        public void ResetData()
        {
            System.Diagnostics.Trace.TraceInformation($"Entering {nameof(ResetData)}");

            if (!_dataLocker.Wait(LOCK_WAIT_TIME))
            {
                System.Diagnostics.Trace.TraceInformation($"Failed to enter {nameof(ResetData)}");
                return;
            }

            try
            {
                _dataAmplitudeCalculator.ResetData();
                _dataAscanGetter.ResetData();
                _data = null;
                _dataScalePower = 0;

                _volumeViewController.SetVolumeData(null);
                this.IsOffline = false;
            }
            finally
            {
                _dataLocker.Release();
                System.Diagnostics.Trace.TraceInformation($"Exiting {nameof(ResetData)}");
            }
        }

        /// <summary>
        /// Width and height of each channel array, taken from the calculator's X and Z point counts
        /// in SetSourceData; CreateVolumeData reads them.
        /// </summary>
        protected int _dataWidth;
        protected int _dataHeight;

        /// <summary>
        /// The calculators get the raw arrays, while the volume view gets a rearranged, scaled
        /// copy. Scaling must come before SetVolumeData because it works in place, and before
        /// SetGain because it sets the exponent SetGain compensates for. If no volume could be
        /// built, the view and gain are left untouched.
        /// </summary>
        public void SetSourceData(ushort[][] screenData)
        {
            _dataWidth = _config.Calculator.ShotDimX_pt;
            _dataHeight = _config.Calculator.ShotDimZ_pt;

            _data = screenData;
            _dataAmplitudeCalculator.SetData(_data, _dataWidth, _dataHeight);
            _dataAscanGetter.SetData(_data, _dataWidth, _dataHeight);

            ushort[] volumeData = CreateVolumeData();
            if (volumeData != null)
            {
                CalculateVolumeGain(volumeData);
                _volumeViewController.SetVolumeData(volumeData);
                OnCursorChanged();
                SetGain();
                SetThreshold();
                SetIsoLevel();
            }
        }

        /// <summary>
        /// Builds the flat volume the view takes, interleaving all channels per row. Returns null
        /// on lock timeout or when _data has been cleared.
        /// </summary>
        protected ushort[] CreateVolumeData()
        {
            System.Diagnostics.Trace.TraceInformation($"Entering {nameof(CreateVolumeData)}");

            if (!_dataLocker.Wait(2 * LOCK_WAIT_TIME))
            {
                System.Diagnostics.Trace.TraceInformation($"Failed to enter {nameof(CreateVolumeData)}");
                return null;
            }

            try
            {
                // Reads _data inside the lock. A reset or resize that ran since SetSourceData
                // set it has dropped it, and nothing is built from the discarded data.
                var screenData = _data;
                if (screenData == null)
                    return null;
                int channelCount = screenData.Length;

                // The layout is width fastest, then channel, then row. Example with width 4, three
                // channels and height 2: screenData[1][1 * 4 + 2] lands at 1 * 12 + 1 * 4 + 2 =
                // 18. Each channel array needs at least width * height entries.
                ushort[] volumeData = new ushort[channelCount * _dataWidth * _dataHeight];
                for (int h = 0; h < _dataHeight; h++)
                {
                    for (int ch = 0; ch < channelCount; ch++)
                    {
                        for (int w = 0; w < _dataWidth; w++)
                        {
                            volumeData[h * channelCount * _dataWidth + ch * _dataWidth + w] = screenData[ch][h * _dataWidth + w];
                        }
                    }
                }

                return volumeData;
            }
            finally
            {
                _dataLocker.Release();
                System.Diagnostics.Trace.TraceInformation($"Exiting  {nameof(CreateVolumeData)}");
            }
        }

        /// <summary>
        /// Scales the volume in place by the largest power of two that keeps the peak under
        /// Int16.MaxValue, dropping one doubling when there are at least two. Example: a peak of
        /// 1000 doubles to 64000 at power 6, drops back to power 5, and leaves a peak of 32000 with
        /// exponent 5. A zero peak, or one at or above 32767, leaves the data unscaled with
        /// exponent 0.
        /// </summary>
        protected void CalculateVolumeGain(ushort[] volumeData)
        {
            ushort max = 0;
            for (int i = 0; i < volumeData.Length; i++)
            {
                if (max < volumeData[i])
                    max = volumeData[i];
            }

            int power = 0;
            int factor = 1;

            if (max > 0)
            {
                // The product is computed as int, so the test cannot wrap even when factor * max
                // exceeds the ushort range.
                while (factor * max < Int16.MaxValue)
                {
                    power++;
                    factor *= 2;
                }
            }

            // A single doubling is kept: a peak of 20000 gives power 1 and factor 2, so the peak
            // becomes 40000, still within ushort.
            if (power > 1)
            {
                power--;
                factor /= 2;
            }

            _dataScalePower = 0;
            if (power > 0)
            {
                _dataScalePower = power;

                for (int i = 0; i < volumeData.Length; i++)
                {
                    volumeData[i] = (ushort)(volumeData[i] * factor);
                }
            }
        }

        /// <summary>
        /// Compensates the data scaling at 6 per doubling. Example: gain 10 with exponent 5 sends
        /// 10 - 30 = -20.
        /// </summary>
        protected void SetGain()
        {
            _volumeViewController.SetGain(-6 * _dataScalePower + _config.ColorGain.Gain);
        }
        /// <summary>
        /// Capped at 100 with no lower bound, so 120 is sent as 100; SetIsoLevel caps the iso level
        /// the same way.
        /// </summary>
        protected void SetThreshold()
        {
            _volumeViewController.SetThreshold(Math.Min(100, ShotThreshold.Threshold));
        }
        protected void SetIsoLevel()
        {
            _volumeViewController.SetIsoLevel(Math.Min(100, ShotIsoLevel.Level));
        }
        /// <summary>
        /// Opacity goes through unclamped.
        /// </summary>
        protected void SetOpacity()
        {
            _volumeViewController.SetOpacity(ShotOpacity.Opacity);
        }

        protected void OnCursorChanged()
        {
            // The parameters must be current before any amplitude or A-scan is computed. V and
            // other views update nothing beyond the parameters.
            SetDataProcessingParameters();
            switch (ShotVolumeView.VolumeView)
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
                default:
                    break;
            }
        }
        /// <summary>
        /// View-to-parameter direction for the B panel: its horizontal position and width become X,
        /// its vertical position and height become Z.
        /// </summary>
        protected void OnCursorChangedB()
        {
            ShotCrossCursorX.SetNewValue((float)BscanCrossCursorPosition_mm.X);
            ShotCrossCursorZ.SetNewValue((float)BscanCrossCursorPosition_mm.Y);
            ShotCursorSizeX.SetNewValue((float)BscanCursorSize_mm.Width);
            ShotCursorSizeZ.SetNewValue((float)BscanCursorSize_mm.Height);

            // The parameters are refreshed first so the amplitude and A-scan use the cursor just
            // moved. Only the matching single view or the BCDV layout is updated.
            SetDataProcessingParameters();
            switch (ShotVolumeView.VolumeView)
            {
                case VolumeViewEnum.B:
                    UpdateBscanCursor();
                    break;
                case VolumeViewEnum.BCDV:
                    UpdateBCDCursor();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// For the C panel the horizontal axis is X and the vertical axis is Y; the steps after it
        /// match OnCursorChangedB.
        /// </summary>
        protected void OnCursorChangedC()
        {
            ShotCrossCursorX.SetNewValue((float)CscanCrossCursorPosition_mm.X);
            ShotCrossCursorY.SetNewValue((float)CscanCrossCursorPosition_mm.Y);
            ShotCursorSizeX.SetNewValue((float)CscanCursorSize_mm.Width);
            ShotCursorSizeY.SetNewValue((float)CscanCursorSize_mm.Height);

            SetDataProcessingParameters();
            switch (ShotVolumeView.VolumeView)
            {
                case VolumeViewEnum.C:
                    UpdateCscanCursor();
                    break;
                case VolumeViewEnum.BCDV:
                    UpdateBCDCursor();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// For the D panel the horizontal axis is Y and the vertical axis is Z.
        /// </summary>
        protected void OnCursorChangedD()
        {
            ShotCrossCursorY.SetNewValue((float)DscanCrossCursorPosition_mm.X);
            ShotCrossCursorZ.SetNewValue((float)DscanCrossCursorPosition_mm.Y);
            ShotCursorSizeY.SetNewValue((float)DscanCursorSize_mm.Width);
            ShotCursorSizeZ.SetNewValue((float)DscanCursorSize_mm.Height);

            SetDataProcessingParameters();
            switch (ShotVolumeView.VolumeView)
            {
                case VolumeViewEnum.D:
                    UpdateDscanCursor();
                    break;
                case VolumeViewEnum.BCDV:
                    UpdateBCDCursor();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The information step runs first, so with an AREA cursor the view already holds the
        /// calculator's found sample position before the A-scan step and the found-position
        /// parameters read it back. A missing found position is written as null.
        /// </summary>
        protected void UpdateBscanCursor()
        {
            UpdateBscanCursorInformation();

            UpdateBscanCursorAscanData();
            ShotFoundPositionX.SetNewValue(BscanCursorFoundPosition_mm?.X == null ? (float?)null : (float)BscanCursorFoundPosition_mm.Value.X);
            ShotFoundPositionZ.SetNewValue(BscanCursorFoundPosition_mm?.Y == null ? (float?)null : (float)BscanCursorFoundPosition_mm.Value.Y);
        }
        /// <summary>
        /// C-scan counterpart of UpdateBscanCursor, writing found X and Y.
        /// </summary>
        protected void UpdateCscanCursor()
        {
            UpdateCscanCursorInformation();

            UpdateCscanCursorAscanData();
            ShotFoundPositionX.SetNewValue(CscanCursorFoundPosition_mm?.X == null ? (float?)null : (float)CscanCursorFoundPosition_mm.Value.X);
            ShotFoundPositionY.SetNewValue(CscanCursorFoundPosition_mm?.Y == null ? (float?)null : (float)CscanCursorFoundPosition_mm.Value.Y);
        }
        /// <summary>
        /// D-scan counterpart: the panel's found X goes to Y and its found Y to Z.
        /// </summary>
        protected void UpdateDscanCursor()
        {
            UpdateDscanCursorInformation();

            UpdateDscanCursorAscanData();
            ShotFoundPositionY.SetNewValue(DscanCursorFoundPosition_mm?.X == null ? (float?)null : (float)DscanCursorFoundPosition_mm.Value.X);
            ShotFoundPositionZ.SetNewValue(DscanCursorFoundPosition_mm?.Y == null ? (float?)null : (float)DscanCursorFoundPosition_mm.Value.Y);
        }
        /// <summary>
        /// No A-scan step here, since the BCDV layout sets the A-scan view to none.
        /// </summary>
        protected void UpdateBCDCursor()
        {
            UpdateBCDCursorInformation();

            // In the BCDV layout Y comes from the D-scan found X, while X and Z come from the
            // B-scan.
            ShotFoundPositionX.SetNewValue(BscanCursorFoundPosition_mm?.X == null ? (float?)null : (float)BscanCursorFoundPosition_mm.Value.X);
            ShotFoundPositionY.SetNewValue(DscanCursorFoundPosition_mm?.X == null ? (float?)null : (float)DscanCursorFoundPosition_mm.Value.X);
            ShotFoundPositionZ.SetNewValue(BscanCursorFoundPosition_mm?.Y == null ? (float?)null : (float)BscanCursorFoundPosition_mm.Value.Y);
        }

        /// <summary>
        /// These read the volume view live on every access, so successive reads in one method can
        /// see different values if the view changes in between.
        /// </summary>
        protected Point BscanCrossCursorPosition_mm => _volumeViewController.BscanCrossCursorPosition_mm;
        protected Size BscanCursorSize_mm => _volumeViewController.BscanCursorSize_mm;
        protected Point? BscanCursorFoundPosition_mm => _volumeViewController.BscanCursorFoundPosition_mm;
        /// <summary>
        /// With an AREA cursor and a found position, the A-scan cursor follows the found vertical
        /// position; otherwise it follows the cross cursor. The signal comes from the A-scan getter
        /// using the current processing parameters.
        /// </summary>
        protected void UpdateBscanCursorAscanData()
        {
            if (_ascanViewController != null)
            {
                if (_isAscanViewInitialized)
                {
                    if (_config.CursorType.CursorType == CursorTypeEnum.AREA && BscanCursorFoundPosition_mm.HasValue)
                    {
                        _ascanViewController.BCursorPosition = BscanCursorFoundPosition_mm.Value.Y;
                    }
                    else
                    {
                        _ascanViewController.BCursorPosition = BscanCrossCursorPosition_mm.Y;
                    }
                    
                    _ascanViewController.SetAscanB(_dataAscanGetter.GetBscanAscan());
                }
            }
        }
        /// <summary>
        /// With no data the amplitude parameter is set to null. Otherwise the calculator's B-scan
        /// amplitude is published and, for AREA cursors, its found sample position is pushed into
        /// the view.
        /// </summary>
        protected void UpdateBscanCursorInformation()
        {
            if (_data == null)
            {
                _config.CursorAmplitude.SetNewValue(null);
            }
            else
            {
                _config.CursorAmplitude.SetNewValue(_dataAmplitudeCalculator.GetBscanAmplitude());
                if (_config.CursorType.CursorType == CursorTypeEnum.AREA)
                    _volumeViewController.BscanCursorFoundPosition_sample = _dataAmplitudeCalculator.Parameters.BscanFoundPosition_sample;
            }
        }

        protected Point CscanCrossCursorPosition_mm => _volumeViewController.CscanCrossCursorPosition_mm;
        protected Size CscanCursorSize_mm => _volumeViewController.CscanCursorSize_mm;
        protected Point? CscanCursorFoundPosition_mm => _volumeViewController.CscanCursorFoundPosition_mm;
        /// <summary>
        /// Same rule as the B-scan version, for the C panel and the C-scan signal.
        /// </summary>
        protected void UpdateCscanCursorAscanData()
        {
            if (_ascanViewController != null)
            {
                if (_isAscanViewInitialized)
                {
                    if (_config.CursorType.CursorType == CursorTypeEnum.AREA && CscanCursorFoundPosition_mm.HasValue)
                    {
                        _ascanViewController.CCursorPosition = CscanCursorFoundPosition_mm.Value.Y;
                    }
                    else
                    {
                        _ascanViewController.CCursorPosition = CscanCrossCursorPosition_mm.Y;
                    }

                    _ascanViewController.SetAscanC(_dataAscanGetter.GetCscanAscan());
                }
            }
        }
        /// <summary>
        /// C-scan counterpart of UpdateBscanCursorInformation.
        /// </summary>
        protected void UpdateCscanCursorInformation()
        {
            if (_data == null)
            {
                _config.CursorAmplitude.SetNewValue(null);
            }
            else
            {
                _config.CursorAmplitude.SetNewValue(_dataAmplitudeCalculator.GetCscanAmlitude());
                if (_config.CursorType.CursorType == CursorTypeEnum.AREA)
                    _volumeViewController.CscanCursorFoundPosition_sample = _dataAmplitudeCalculator.Parameters.CscanFoundPosition_sample;
            }
        }

        protected Point DscanCrossCursorPosition_mm => _volumeViewController.DscanCrossCursorPosition_mm;
        protected Size DscanCursorSize_mm => _volumeViewController.DscanCursorSize_mm;
        protected Point? DscanCursorFoundPosition_mm => _volumeViewController.DscanCursorFoundPosition_mm;
        /// <summary>
        /// Same rule as the B-scan version, for the D panel and the D-scan signal.
        /// </summary>
        protected void UpdateDscanCursorAscanData()
        {
            if (_ascanViewController != null)
            {
                if (_isAscanViewInitialized)
                {
                    if (_config.CursorType.CursorType == CursorTypeEnum.AREA && DscanCursorFoundPosition_mm.HasValue)
                    {
                        _ascanViewController.DCursorPosition = DscanCursorFoundPosition_mm.Value.Y;
                    }
                    else
                    {
                        _ascanViewController.DCursorPosition = DscanCrossCursorPosition_mm.Y;
                    }

                    _ascanViewController.SetAscanD(_dataAscanGetter.GetDscanAscan());
                }
            }
        }
        /// <summary>
        /// D-scan counterpart of UpdateBscanCursorInformation.
        /// </summary>
        protected void UpdateDscanCursorInformation()
        {
            if (_data == null)
            {
                _config.CursorAmplitude.SetNewValue(null);
            }
            else
            {
                _config.CursorAmplitude.SetNewValue(_dataAmplitudeCalculator.GetDscanAmplitude());
                if (_config.CursorType.CursorType == CursorTypeEnum.AREA)
                    _volumeViewController.DscanCursorFoundPosition_sample = _dataAmplitudeCalculator.Parameters.DscanFoundPosition_sample;
            }
        }

        /// <summary>
        /// Publishes one combined amplitude for the three panels and, for AREA cursors, pushes all
        /// three found sample positions into the view.
        /// </summary>
        protected void UpdateBCDCursorInformation()
        {
            if (_data == null)
            {
                _config.CursorAmplitude.SetNewValue(null);
            }
            else
            {
                _config.CursorAmplitude.SetNewValue(_dataAmplitudeCalculator.GetBCDAmplitude());
                if (_config.CursorType.CursorType == CursorTypeEnum.AREA)
                {
                    _volumeViewController.BscanCursorFoundPosition_sample = _dataAmplitudeCalculator.Parameters.BscanFoundPosition_sample;
                    _volumeViewController.CscanCursorFoundPosition_sample = _dataAmplitudeCalculator.Parameters.CscanFoundPosition_sample;
                    _volumeViewController.DscanCursorFoundPosition_sample = _dataAmplitudeCalculator.Parameters.DscanFoundPosition_sample;
                }
            }
        }

        /// <summary>
        /// Snapshots cursor positions and sizes in samples, the rendering and cursor flags, and the
        /// slice and gate indices into one container that both calculators share. Before the volume
        /// renderer starts it returns early and the calculators keep their previous parameters.
        /// </summary>
        protected void SetDataProcessingParameters()
        {
            if (!_isVolumeViewInitialized)
                return;

            var parameters = new DataPostProcessingBase.ParametersContainer()
            {
                BscanPosition_sample = _volumeViewController.BscanCrossCursorPosition_sample,
                CscanPosition_sample = _volumeViewController.CscanCrossCursorPosition_sample,
                DscanPosition_sample = _volumeViewController.DscanCrossCursorPosition_sample,

                BscanSize_sample = _volumeViewController.BscanCursorSize_sample,
                CscanSize_sample = _volumeViewController.CscanCursorSize_sample,
                DscanSize_sample = _volumeViewController.DscanCursorSize_sample,

                IsSlice = (ShotRenderingType.Type == RenderingTypeEnum.SLICE),
                IsTruncate = ShotTruncateProjection.State,

                IsArea = (_config.CursorType.CursorType == CursorTypeEnum.AREA),

                XSlice = ShotSliceX.Index,
                XGateBegin = ShotGateXBegin.Index,
                XGateEnd = ShotGateXEnd.Index,

                YSlice = ShotSliceY.Index,
                YGateBegin = ShotGateYBegin.Index,
                YGateEnd = ShotGateYEnd.Index,

                ZSlice = ShotSliceZ.Index,
                ZGateBegin = ShotGateZBegin.Index,
                ZGateEnd = ShotGateZEnd.Index
            };
            // The same container instance is assigned to both, so amplitude and A-scan are
            // computed from identical inputs.
            _dataAmplitudeCalculator.Parameters = parameters;
            _dataAscanGetter.Parameters = parameters;
        }

        #endregion

        /// <summary>
        /// Write-only pass-through to the main view model, which must exist already; ResetData sets
        /// it to false.
        /// </summary>
        public bool IsOffline { set => _mainViewModel.IsOffline = value; }

        #endregion PUBLIC METHODS
    }
}
