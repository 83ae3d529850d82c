/*
 * Binds the crack shot mode into the same base classes by mapping slices, gates and Y geometry to
 * crack items and crack calculator values. It builds crack main, info and panel controllers over
 * the shared config and supplies a crack data manager. Array mode differs from the B-scan case: it
 * comes from an item each controller creates for itself, not from the config set.
 */
namespace MiraNeoShotMode
{
  using DataManagement;
  using MiraNeoGuiBasic;
  using MiraNeoParameters;
  using MiraNeoInterfaces;

  #region CrackController

  public class CrackController : ShotController
  {
    #region Overrides

    protected override bool IsCrack => true;

    /// <summary>
    /// Returns the per-instance item from _arrayMode, so changes to the config set's shared
    /// ArrayMode do not reach this controller.
    /// </summary>
    protected override ArrayModeItem ArrayMode => _arrayMode;
    protected override SliceIndexItem ShotSliceX => _config.CrackSliceX;
    protected override SliceIndexItem ShotSliceY => _config.CrackSliceY;
    protected override SliceIndexItem ShotSliceZ => _config.CrackSliceZ;
    protected override GateBeginIndexItem ShotGateXBegin => _config.CrackGateXBegin;
    protected override GateEndIndexItem ShotGateXEnd => _config.CrackGateXEnd;
    protected override GateBeginIndexItem ShotGateYBegin => _config.CrackGateYBegin;
    protected override GateEndIndexItem ShotGateYEnd => _config.CrackGateYEnd;
    protected override GateBeginIndexItem ShotGateZBegin => _config.CrackGateZBegin;
    protected override GateEndIndexItem ShotGateZEnd => _config.CrackGateZEnd;

    protected override int ShotDimY_pt => _config.Calculator.CrackDimY_pt;
    protected override float ShotSizeY_mm => _config.Calculator.CrackSizeY_mm;

    /// <summary>
    /// As in the B-scan case, all three controllers share _config, and only the panel controller
    /// receives ReportingController.
    /// </summary>
    protected override void CreateControllers()
    {
      _mainViewController = new CrackMainViewController(_config);
      _infoViewController = new CrackInfoViewController(_config);
      _panelViewController = new CrackPanelViewController(_config) { ReportingController = ReportingController };
    }

    protected override ShotDataManager GetDataManager(string dataPath)
    {
      return new CrackDataManager(_config, dataPath);
    }
    #endregion

    /// <summary>
    /// The field initializer runs before any constructor body, so ArrayMode is non-null whenever
    /// the base class reads it after construction.
    /// </summary>
    protected ArrayModeItem _arrayMode = ParameterSet.CreateCrackArrayModeItem();
  }
  #endregion

  #region CrackInfoViewController

  public class CrackInfoViewController : ShotInfoViewController
  {
    #region Construction and Initialization

    public CrackInfoViewController(ParameterSetExt config)
      : base(config)
    {
    }
    #endregion

    #region Overrides

    /// <summary>
    /// Fills each of the five info slots with its crack variant, all over the shared config.
    /// </summary>
    protected override void CreateInfoViewModels()
    {
      _infoBViewModel = new CrackInfo2DBViewModel(_config);
      _infoCViewModel = new CrackInfo2DCViewModel(_config);
      _infoDViewModel = new CrackInfo2DDViewModel(_config);
      _infoVViewModel = new CrackInfo3DViewModel(_config);
      _infoBCDViewModel = new CrackInfoComplexViewModel(_config);
    }
    protected override VolumeViewItem VolumeView => _config.CrackVolumeView;
    #endregion
  }
  #endregion
}
