/*
 * Binds the B-scan shot mode into the shared shot-mode base classes by pointing each abstract slot
 * at a B-scan item of one config set. Those slots cover slices, gates, cursors, rendering, volume
 * view and Y geometry. BscanController builds the main, info and panel view controllers over that
 * same config object, so a value edited in the panel is the value the main and info views read. It
 * also supplies a B-scan data manager for a given data path. The panel controller builds the
 * config and settings item lists and shows or hides entries that depend on the array mode. It
 * subscribes to parameter-change events in RegisterEvents, and UnregisterEvents must later remove
 * them.
 */
namespace MiraNeoShotMode
{
  using System.Collections.Generic;

  using MiraNeoGuiBasic;
  using MiraNeoInterfaces;
  using MiraNeoParameters;
  using MiraNeoPopupControls;

  #region BscanController

  public class BscanController : ShotController
  {
    #region Overrides

    /// <summary>
    /// Marks this as the non-crack shot mode; CrackController returns true here.
    /// </summary>
    protected override bool IsCrack => false;

    /// <summary>
    /// Uses the array mode item shared in the config set, which is the same item the panel
    /// controller watches for visibility updates; the crack controller keeps its own item instead.
    /// </summary>
    protected override ArrayModeItem ArrayMode => _config.ArrayMode;
    protected override SliceIndexItem ShotSliceX => _config.BscanSliceX;
    protected override SliceIndexItem ShotSliceY => _config.BscanSliceY;
    protected override SliceIndexItem ShotSliceZ => _config.BscanSliceZ;
    protected override GateBeginIndexItem ShotGateXBegin => _config.BscanGateXBegin;
    protected override GateEndIndexItem ShotGateXEnd => _config.BscanGateXEnd;
    protected override GateBeginIndexItem ShotGateYBegin => _config.BscanGateYBegin;
    protected override GateEndIndexItem ShotGateYEnd => _config.BscanGateYEnd;
    protected override GateBeginIndexItem ShotGateZBegin => _config.BscanGateZBegin;
    protected override GateEndIndexItem ShotGateZEnd => _config.BscanGateZEnd;

    /// <summary>
    /// Y dimension and size are read from the calculator's B-scan values on each access rather than
    /// from a stored parameter, so they follow whatever the calculator currently derives.
    /// </summary>
    protected override int ShotDimY_pt => _config.Calculator.BscanDimY_pt;
    protected override float ShotSizeY_mm => _config.Calculator.BscanSizeY_mm;

    /// <summary>
    /// All three controllers receive the same _config, so they share one set of parameter items.
    /// ReportingController is passed on only to the panel controller, through an object initializer
    /// after its constructor has run.
    /// </summary>
    protected override void CreateControllers()
    {
      _mainViewController = new BscanMainViewController(_config);
      _infoViewController = new BscanInfoViewController(_config);
      _panelViewController = new BscanPanelViewController(_config) { ReportingController = ReportingController };
    }

    /// <summary>
    /// Each call creates a new BscanDataManager bound to the shared config and to the given path.
    /// </summary>
    protected override DataManagement.ShotDataManager GetDataManager(string dataPath)
    {
      return new DataManagement.BscanDataManager(_config, dataPath);
    }
    #endregion
  }
  #endregion

  #region BscanInfoViewController

  public class BscanInfoViewController : ShotInfoViewController
  {
    #region Construction and Initialization

    public BscanInfoViewController(ParameterSetExt config)
      : base(config)
    {
    }
    #endregion

    #region Overrides

    /// <summary>
    /// Fills each of the five info slots (B, C, D, 3D and the combined view) with its B-scan
    /// variant, all over the shared config.
    /// </summary>
    protected override void CreateInfoViewModels()
    {
      _infoBViewModel = new BscanInfo2DBViewModel(_config);
      _infoCViewModel = new BscanInfo2DCViewModel(_config);
      _infoDViewModel = new BscanInfo2DDViewModel(_config);
      _infoVViewModel = new BscanInfo3DViewModel(_config);
      _infoBCDViewModel = new BscanInfoComplexViewModel(_config);
    }
    /// <summary>
    /// Reads the same BscanVolumeView item that the main view and the panel use, so a volume-view
    /// choice made in the panel shows up here.
    /// </summary>
    protected override VolumeViewItem VolumeView => _config.BscanVolumeView;
    #endregion
  }
  #endregion

  #region BscanMainViewController

  public class BscanMainViewController : ShotMainViewController
  {
    public BscanMainViewController(ParameterSetExt config)
      : base(config)
    {
    }

    #region Overrides

    protected override SliceIndexItem ShotSliceX => _config.BscanSliceX;
    protected override SliceIndexItem ShotSliceY => _config.BscanSliceY;
    protected override SliceIndexItem ShotSliceZ => _config.BscanSliceZ;
    protected override GateBeginIndexItem ShotGateXBegin => _config.BscanGateXBegin;
    protected override GateEndIndexItem ShotGateXEnd => _config.BscanGateXEnd;
    protected override GateBeginIndexItem ShotGateYBegin => _config.BscanGateYBegin;
    protected override GateEndIndexItem ShotGateYEnd => _config.BscanGateYEnd;
    protected override GateBeginIndexItem ShotGateZBegin => _config.BscanGateZBegin;
    protected override GateEndIndexItem ShotGateZEnd => _config.BscanGateZEnd;
    /// <summary>
    /// Rendering settings (threshold, opacity, iso level, type, volume views, projection,
    /// visibility flags) all map to B-scan items; the panel edits these same items.
    /// </summary>
    protected override MipThresholdItem ShotThreshold => _config.BscanThreshold;
    protected override TextureOpacityItem ShotOpacity => _config.BscanOpacity;
    protected override IsoLevelItem ShotIsoLevel => _config.BscanIsoLevel;
    protected override RenderingTypeItem ShotRenderingType => _config.BscanRenderingType;
    protected override VolumeViewItem ShotVolumeView => _config.BscanVolumeView;
    protected override VolumeHelpedViewItem ShotVolumeHelpedView => _config.BscanVolumeHelpedView;
    protected override ProjectionScalingItem ShotProjectionScaling => _config.BscanProjectionScaling;
    protected override BoundingBoxVisibilityItem ShotBoundingBoxVisibility => _config.BscanBoundingBoxVisibility;
    protected override NavigatorVisibilityItem ShotNavigatorVisibility => _config.BscanNavigatorVisibility;
    protected override TruncateProjectionItem ShotTruncateProjection => _config.BscanTruncateProjection;
    protected override CrossCursorItem ShotCrossCursorX => _config.BscanCrossCursorX;
    protected override CrossCursorItem ShotCrossCursorY => _config.BscanCrossCursorY;
    protected override CrossCursorItem ShotCrossCursorZ => _config.BscanCrossCursorZ;
    protected override CursorSizeItem ShotCursorSizeX => _config.BscanCursorSizeX;
    protected override CursorSizeItem ShotCursorSizeY => _config.BscanCursorSizeY;
    protected override CursorSizeItem ShotCursorSizeZ => _config.BscanCursorSizeZ;
    /// <summary>
    /// Found-position results per axis are also held in B-scan config items, next to the cross
    /// cursors and cursor sizes above.
    /// </summary>
    protected override PositionResultItem ShotFoundPositionX => _config.BscanFoundPositionX;
    protected override PositionResultItem ShotFoundPositionY => _config.BscanFoundPositionY;
    protected override PositionResultItem ShotFoundPositionZ => _config.BscanFoundPositionZ;

    /// <summary>
    /// Y origin and GL size come from the calculator, so the main view's Y geometry tracks the
    /// calculator's B-scan values.
    /// </summary>
    protected override int ShotDimY_pt => _config.Calculator.BscanDimY_pt;
    protected override float ShotOriginY_mm => _config.Calculator.BscanOriginY_mm;
    protected override float ShotSizeY_mm_GL => _config.Calculator.BscanSizeY_mm_GL;
    protected override ArrayModeItem ArrayMode => _config.ArrayMode;
    #endregion
  }
  #endregion

  #region BscanPanelViewController

  public class BscanPanelViewController : ShotPanelViewController
  {
    #region Fields

    /// <summary>
    /// These items are kept as fields because their visibility is changed after creation, by rights
    /// in CreateConfigParameterItems and by array mode in UpdatePanelConfigList; items built inline
    /// in the lists have no such handle.
    /// </summary>
    protected ParameterItemViewModel _imageQualityItemVM;
    protected ParameterItemViewModel _imageSmoothingItemVM;
    protected ParameterItemViewModel _linearAveragingItemVM;
    protected ParameterItemViewModel _energyBoostingItemVM;
    protected ParameterItemViewModel _softwareTGCItemVM;
    protected ParameterItemViewModel _softwareTGCDelayItemVM;
    #endregion

    #region Construction and Initialization

    public BscanPanelViewController(ParameterSet config)
      : base(config)
    {
    }
    #endregion

    #region ShotPanelViewController Members

    /// <summary>
    /// Calls the base first, then creates the six B-scan config items. This must have run before
    /// CreateConfigParameterList, which places these fields into the list; otherwise those list
    /// entries would be null.
    /// </summary>
    protected override void CreateConfigParameterItems()
    {
      base.CreateConfigParameterItems();

      _imageQualityItemVM = new ParameterItemViewModel(_config.ImageQuality, new ImageQualitySelectionViewModel(_config.ImageQuality));
      _imageSmoothingItemVM = new ParameterItemViewModel(_config.ImageSmoothing, new ImageSmothingSelectionViewModel(_config.ImageSmoothing));
      _linearAveragingItemVM = new ParameterItemViewModel(_config.LinearAveraging, new ParameterValueEditViewModel(_config.LinearAveraging));
      _energyBoostingItemVM = new ParameterItemViewModel(_config.EnergyBoosting, new EnergyBoostingSelectionViewModel(_config.EnergyBoosting));
      _softwareTGCItemVM = new ParameterItemViewModel(_config.SoftwareTGC, new ParameterValueEditViewModel(_config.SoftwareTGC));
      _softwareTGCDelayItemVM = new ParameterItemViewModel(_config.SoftwareTGCDelay, new ParameterValueEditViewModel(_config.SoftwareTGCDelay));

      // Rights gating is separate from VisibleByLogic: linear averaging needs _bDeveloper and
      // energy boosting needs _bEBoosting, regardless of array mode.
      _linearAveragingItemVM.VisibleByRights = _bDeveloper;
      _energyBoostingItemVM.VisibleByRights = _bEBoosting;
    }

    /// <summary>
    /// List order is the display order. A null second argument gives an item no selection or edit
    /// view model. _dpyDelayItemVM is a field not created in this class, and the four field items
    /// sit at the end.
    /// </summary>
    protected override List<ParameterItemViewModel> CreateConfigParameterList()
    {
      return new List<ParameterItemViewModel>
        {
          new ParameterItemViewModel(_config.ArrayMode, new ArrayModeSelectionViewModel(_config.ArrayMode)),
          new ParameterItemViewModel(_config.AnalogGain, new ParameterValueEditViewModel(_config.AnalogGain)),
          new ParameterItemViewModel(_config.ColorGain, new ParameterValueEditViewModel(_config.ColorGain)),
          new ParameterItemViewModel(_config.UseComputedVelocity, null),
          new ParameterItemViewModel(_config.MaterialVelocity, new ParameterValueEditViewModel(_config.MaterialVelocity)),
          _dpyDelayItemVM,
          new ParameterItemViewModel(_config.OperatingFrequency, new ParameterValueEditViewModel(_config.OperatingFrequency)),
          new ParameterItemViewModel(_config.FilterBandwidth, new ParameterValueEditViewModel(_config.FilterBandwidth)),
          new ParameterItemViewModel(_config.SWfiltering, null),
          new ParameterItemViewModel(_config.AscanTGCVisibility, null),
          new ParameterItemViewModel(_config.HardwareTGC, new ParameterValueEditViewModel(_config.HardwareTGC)),
          new ParameterItemViewModel(_config.HardwareTGCDelay, new ParameterValueEditViewModel(_config.HardwareTGCDelay)),
          _softwareTGCItemVM,
          _softwareTGCDelayItemVM,
          new ParameterItemViewModel(_config.PeriodCount, null),
          _imageQualityItemVM,
          _imageSmoothingItemVM,
          _linearAveragingItemVM,
          _energyBoostingItemVM
        };
    }


    /// <summary>
    /// Sets visibility from the current array mode. With MATRIX, image quality is shown and
    /// smoothing, averaging and boosting are hidden; LINEAR gives the reverse. Any other mode hides
    /// all four.
    /// </summary>
    protected override void UpdatePanelConfigList()
    {
      _imageQualityItemVM.VisibleByLogic = _config.ArrayMode.Mode == ArrayModeEnum.MATRIX;
      _imageSmoothingItemVM.VisibleByLogic = _config.ArrayMode.Mode == ArrayModeEnum.LINEAR;
      _linearAveragingItemVM.VisibleByLogic = _config.ArrayMode.Mode == ArrayModeEnum.LINEAR;
      _energyBoostingItemVM.VisibleByLogic = _config.ArrayMode.Mode == ArrayModeEnum.LINEAR;
    }

    /// <summary>
    /// Fills the base class's settings-item fields, each bound to the matching B-scan item. Items
    /// created with null have no edit view model.
    /// </summary>
    protected override void CreateSettingsParameterItems()
    {
      _thresholdItemVM = new ParameterItemViewModel(_config.BscanThreshold, new ParameterValueEditViewModel(_config.BscanThreshold));
      _opacityItemVM = new ParameterItemViewModel(_config.BscanOpacity, new ParameterValueEditViewModel(_config.BscanOpacity));
      _isoLevelItemVM = new ParameterItemViewModel(_config.BscanIsoLevel, new ParameterValueEditViewModel(_config.BscanIsoLevel));

      _volumeHelpedViewItemVM = new ParameterItemViewModel(_config.BscanVolumeHelpedView, null);
      _projectionScalingItemVM = new ParameterItemViewModel(_config.BscanProjectionScaling, new ProjectionScalingSelectionViewModel(_config.BscanProjectionScaling));
      _truncateProjectionItemVM = new ParameterItemViewModel(_config.BscanTruncateProjection, null);
      _boundingBoxVisibilityItemVM = new ParameterItemViewModel(_config.BscanBoundingBoxVisibility, null);
      _navigatorVisibilityItemVM = new ParameterItemViewModel(_config.BscanNavigatorVisibility, null);

      _sliceYItemVM = new ParameterItemViewModel(_config.BscanSliceY, new ParameterValueEditViewModel(_config.BscanSliceY));
      _sliceXItemVM = new ParameterItemViewModel(_config.BscanSliceX, new ParameterValueEditViewModel(_config.BscanSliceX));
      _sliceZItemVM = new ParameterItemViewModel(_config.BscanSliceZ, new ParameterValueEditViewModel(_config.BscanSliceZ));

      _gateYBeginItemVM = new ParameterItemViewModel(_config.BscanGateYBegin, new ParameterValueEditViewModel(_config.BscanGateYBegin));
      _gateYEndItemVM = new ParameterItemViewModel(_config.BscanGateYEnd, new ParameterValueEditViewModel(_config.BscanGateYEnd));
      _gateXBeginItemVM = new ParameterItemViewModel(_config.BscanGateXBegin, new ParameterValueEditViewModel(_config.BscanGateXBegin));
      _gateXEndItemVM = new ParameterItemViewModel(_config.BscanGateXEnd, new ParameterValueEditViewModel(_config.BscanGateXEnd));
      _gateZBeginItemVM = new ParameterItemViewModel(_config.BscanGateZBegin, new ParameterValueEditViewModel(_config.BscanGateZBegin));
      _gateZEndItemVM = new ParameterItemViewModel(_config.BscanGateZEnd, new ParameterValueEditViewModel(_config.BscanGateZEnd));
    }

    /// <summary>
    /// Zoom, pan, axis position, color gain, cursor type, volume view and rendering type are
    /// created inline. The remaining entries reuse the fields from CreateSettingsParameterItems, so
    /// that method must run first.
    /// </summary>
    protected override List<ParameterItemViewModel> CreateSettingsParameterList()
    {
      return new List<ParameterItemViewModel>
        {
          new ParameterItemViewModel(_config.SectorZoom, new SectorZoomSelectionViewModel(_config.SectorZoom)),
          new ParameterItemViewModel(_config.SectorPan, new SectorPanSelectionViewModel(_config.SectorPan)),
          new ParameterItemViewModel(_config.AxisPosition,new AxisPositionSelectionViewModel(_config.AxisPosition)),
          new ParameterItemViewModel(_config.ColorGain, new ParameterValueEditViewModel(_config.ColorGain)),
          new ParameterItemViewModel(_config.CursorType,new CursorTypeSelectionViewModel(_config.CursorType)),
          new ParameterItemViewModel(_config.BscanVolumeView,new VolumeViewSelectionViewModel(_config.BscanVolumeView)),
          new ParameterItemViewModel(_config.BscanRenderingType,new RenderingTypeSelectionViewModel(_config.BscanRenderingType)),
          _thresholdItemVM,
          _opacityItemVM,
          _isoLevelItemVM,
          _volumeHelpedViewItemVM,
          _boundingBoxVisibilityItemVM,
          _navigatorVisibilityItemVM,
          _projectionScalingItemVM,
          _truncateProjectionItemVM,
          _sliceYItemVM,
          _sliceXItemVM,
          _sliceZItemVM,
          _gateYBeginItemVM,
          _gateYEndItemVM,
          _gateXBeginItemVM,
          _gateXEndItemVM,
          _gateZBeginItemVM,
          _gateZEndItemVM
        }; ;
    }

    /// <summary>
    /// The panel's rendering type and volume view use the same B-scan items as the main and info
    /// views.
    /// </summary>
    protected override RenderingTypeItem RenderingType => _config.BscanRenderingType;
    protected override VolumeViewItem VolumeView => _config.BscanVolumeView;

    #endregion

    #region ParameterItemEvents

    /// <summary>
    /// Subscribes to array mode and to both volume-view and rendering-type changes, then calls
    /// base. It then runs both handlers once, so visibility matches the current values at once
    /// instead of waiting for the first change.
    /// </summary>
    public override void RegisterEvents()
    {
      _config.ArrayMode.ParameterChangedEvent += ArrayMode_ParameterChangedEvent;


      _config.BscanVolumeView.ParameterChangedEvent += VolumeViewAndRenderingType_ParameterChangedEvent;
      _config.BscanRenderingType.ParameterChangedEvent += VolumeViewAndRenderingType_ParameterChangedEvent;

      base.RegisterEvents();

      ArrayMode_ParameterChangedEvent();
      VolumeViewAndRenderingType_ParameterChangedEvent();
    }

    /// <summary>
    /// Removes the same three handlers added in RegisterEvents. Registering twice without this
    /// would add each delegate again, and every change would then run its handler twice.
    /// </summary>
    public override void UnregisterEvents()
    {
      _config.ArrayMode.ParameterChangedEvent -= ArrayMode_ParameterChangedEvent;

      _config.BscanVolumeView.ParameterChangedEvent -= VolumeViewAndRenderingType_ParameterChangedEvent;
      _config.BscanRenderingType.ParameterChangedEvent -= VolumeViewAndRenderingType_ParameterChangedEvent;

      base.UnregisterEvents();
    }

    /// <summary>
    /// Any array-mode change simply re-evaluates the mode-dependent visibility.
    /// </summary>
    void ArrayMode_ParameterChangedEvent()
    {
      UpdatePanelConfigList();
    }


    #endregion
  }
  #endregion
}
