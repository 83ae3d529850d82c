namespace VolumeViewControlLibrary
{
  using System;
  using System.Windows;
  using System.Windows.Media;
  using System.Collections.Generic;
  using WPFShared;
  using GraphicTypes;
  using ColorTables;

  /// <summary>
  /// The VolumeViewController class.
  /// </summary>
  public class VolumeViewController
  {
    /// <summary>
    /// The VolumeViewModel.
    /// </summary>
    protected VolumeViewViewModel _viewModel;
    /// <summary>
    /// The VolumeController.
    /// </summary>
    protected Volume3DViewController _volumeController;
    /// <summary>
    /// The BScanController.
    /// </summary>
    protected VolumeBscanWrappedViewController _bscanController;
    /// <summary>
    /// The CScanController.
    /// </summary>
    protected VolumeCscanWrappedViewController _cscanController;
    /// <summary>
    /// The DScanController.
    /// </summary>
    protected VolumeDscanWrappedViewController _dscanController;
    /// <summary>
    /// The active controllers list.
    /// </summary>
    protected List<IVolumeViewController> _activeControllers;
    /// <summary>
    /// The controller's width.
    /// </summary>
    protected double _controlWidth;
    /// <summary>
    /// The controller's height.
    /// </summary>
    protected double _controlHeight;
    /// <summary>
    /// The inits count.
    /// </summary>
    protected int _count;
    /// <summary>
    /// The volume width in mm.
    /// </summary>
    protected float _sizeX;
    /// <summary>
    /// The volume height in mm.
    /// </summary>
    protected float _sizeY;
    /// <summary>
    /// The volume length in mm.
    /// </summary>
    protected float _sizeZ;
    /// <summary>
    /// The gain.
    /// </summary>
    protected float _gain;
    /// <summary>
    /// The threshold.
    /// </summary>
    protected float _threshold;
    /// <summary>
    /// The opacity.
    /// </summary>
    protected float _opacity;
    /// <summary>
    /// The isolevel.
    /// </summary>
    protected float _isolevel;
    /// <summary>
    /// The rendering type.
    /// </summary>
    protected RenderngTypeEnum _renderingType;
    /// <summary>
    /// The slice X index.
    /// </summary>
    protected int _sliceX;
    /// <summary>
    /// The slice Y index.
    /// </summary>
    protected int _sliceY;
    /// <summary>
    /// The slice Z index.
    /// </summary>
    protected int _sliceZ;
    /// <summary>
    /// The gate X begin index.
    /// </summary>
    protected int _gateXbegin;
    /// <summary>
    /// The gate X end index.
    /// </summary>
    protected int _gateXend;
    /// <summary>
    /// The gate Y begin index.
    /// </summary>
    protected int _gateYbegin;
    /// <summary>
    /// The gate Y end index.
    /// </summary>
    protected int _gateYend;
    /// <summary>
    /// The gate Z begin index.
    /// </summary>
    protected int _gateZbegin;
    /// <summary>
    /// The gate Z end index.
    /// </summary>
    protected int _gateZend;
    /// <summary>
    /// Truncate flag.
    /// </summary>
    protected bool _bTruncate;
    /// <summary>
    /// The sizing type.
    /// </summary>
    protected SizingEnum _sizing;
    /// <summary>
    /// The cursor type.
    /// </summary>
    protected CursorTypeEnum _cursorType;
    /// <summary>
    /// The showing view type.
    /// </summary>
    protected ViewEnum _view;
    /// <summary>
    /// The volume view visibility flag.
    /// </summary>
    protected bool _showVolume;

    /// <summary>
    /// Event handler.
    /// </summary>
    public event Action OnRendererStarted;
    /// <summary>
    /// The BscanController height changing event handler.
    /// </summary>
    public event Action<double> BscanHeightMarginChangedEvent;
    /// <summary>
    /// The CscanController height changing event handler.
    /// </summary>
    public event Action<double> CscanHeightMarginChangedEvent;
    /// <summary>
    /// The DscanController height changing event handler.
    /// </summary>
    public event Action<double> DscanHeightMarginChangedEvent;
    /// <summary>
    /// The BscanController zooming event handler.
    /// </summary>
    public event Action<float, float> BscanZoomChangedEvent;
    /// <summary>
    /// The CscanController zooming event handler.
    /// </summary>
    public event Action<float, float> CscanZoomChangedEvent;
    /// <summary>
    /// The DscanController zooming event handler.
    /// </summary>
    public event Action<float, float> DscanZoomChangedEvent;
    /// <summary>
    /// The BscanController zoom moved event handler.
    /// </summary>
    public event Action<float> BscanZoomMovedEvent;
    /// <summary>
    /// The CscanController zoom moved event handler.
    /// </summary>
    public event Action<float> CscanZoomMovedEvent;
    /// <summary>
    /// The DscanController zoom moved event handler.
    /// </summary>
    public event Action<float> DscanZoomMovedEvent;
    /// <summary>
    /// The BscanController cross cursor position handler.
    /// </summary>
    public event Action BscanCrossCursorPositionChangedEvent;
    /// <summary>
    /// The CscanController cross cursor position handler.
    /// </summary>
    public event Action CscanCrossCursorPositionChangedEvent;
    /// <summary>
    /// The DscanController cross cursor position handler.
    /// </summary>
    public event Action DscanCrossCursorPositionChangedEvent;

    /// <summary>
    /// The cursor type.
    /// </summary>
    protected enum CursorTypeEnum
    {
      /// <summary>
      /// The Cross type.
      /// </summary>
      CROSS_FULL,
      /// <summary>
      /// The Cross lopped type.
      /// </summary>
      CROSS_LOPPED,
      /// <summary>
      /// The Area type.
      /// </summary>
      AREA
    }

    /// <summary>
    /// Rendering type.
    /// </summary>
    protected enum RenderngTypeEnum
    {
      /// <summary>
      /// The MIP view.
      /// </summary>
      MIP,
      /// <summary>
      /// The texture view.
      /// </summary>
      TEXTURE,
      /// <summary>
      /// The iso surface view.
      /// </summary>
      ISO,
      /// <summary>
      /// The slice view.
      /// </summary>
      SLICE
    }

    /// <summary>
    /// Sizing type.
    /// </summary>
    protected enum SizingEnum
    {
      /// <summary>
      /// The scrolling.
      /// </summary>
      SCROLLING,
      /// <summary>
      /// The keep proportion.
      /// </summary>
      KEEP_PROPORTION,
      /// <summary>
      /// The fit to the screen.
      /// </summary>
      FIT_TO_SCREEN
    }

    /// <summary>
    /// View type.
    /// </summary>
    protected enum ViewEnum
    {
      /// <summary>
      /// View B.
      /// </summary>
      B,
      /// <summary>
      /// View C.
      /// </summary>
      C,
      /// <summary>
      /// View D.
      /// </summary>
      D,
      /// <summary>
      /// View V.
      /// </summary>
      V,
      /// <summary>
      /// View B-C-D-V.
      /// </summary>
      BCDV
    }

    /// <summary>
    /// Gets the <see cref="WPFShared.ViewModelBase"/>
    /// </summary>
    public ViewModelBase ViewModel { get { return _viewModel; } }

    /// <summary>
    /// The lock object.
    /// </summary>
    private Object _countLocker = new object();

    /// <summary>
    /// The VolumeViewController constructor.
    /// </summary>
    public VolumeViewController()
    {
    }

    /// <summary>
    /// Disposes the controller.
    /// </summary>
    public void Dispose()
    {
      // Every controller is null-checked, so Dispose also works when Initialize never ran.
      _volumeController?.Dispose();
      if (_bscanController != null)
      {
        _bscanController.HeightMarginChangedEvent -= BscanController_HeightMarginChangedEvent;
        _bscanController.ZoomChangedEvent -= BscanController_ZoomChangedEvent;
        _bscanController.ZoomMovedEvent -= BscanController_ZoomMovedEvent;
        _bscanController.CrossCursorPositionChangedEvent -= BscanController_CrossCursorPositionChangedEvent;
        _bscanController.Dispose();
      }
      if (_cscanController != null)
      {
        _cscanController.HeightMarginChangedEvent -= CscanController_HeightMarginChangedEvent;
        _cscanController.ZoomChangedEvent -= CscanController_ZoomChangedEvent;
        _cscanController.ZoomMovedEvent -= CscanController_ZoomMovedEvent;
        _cscanController.CrossCursorPositionChangedEvent -= CscanController_CrossCursorPositionChangedEvent;
        _cscanController.Dispose();
      }
      if (_dscanController != null)
      {
        _dscanController.HeightMarginChangedEvent -= DscanController_HeightMarginChangedEvent;
        _dscanController.ZoomChangedEvent -= DscanController_ZoomChangedEvent;
        _dscanController.ZoomMovedEvent -= DscanController_ZoomMovedEvent;
        _dscanController.CrossCursorPositionChangedEvent -= DscanController_CrossCursorPositionChangedEvent;
        _dscanController.Dispose();
      }
    }

    /// <summary>
    /// Initializes the controller.
    /// </summary>
    /// <param name="controllerName">The controller name.</param>
    public void Initialize(string controllerName = "")
    {
      // Initialize must run before any setter. The view model, the active list and the
      // sub-controllers are all created here, and most setters use them without a null check.
      _viewModel = new VolumeViewViewModel();

      // Command instances
      _viewModel.SetSizeOnLoadedCommand = new RelayCommand<Size>(SizeChangedCommandHandler);
      // Both commands end in the same width and height handler. One passes a plain Size on load,
      // the other passes SizeChangedEventArgs.
      _viewModel.SizeChangedCommand = new RelayCommand<SizeChangedEventArgs>(SizeChangedCommandHandler);

      // Starting size of the help view until the first size change arrives.
      _viewModel.WidthHelp = 300.0;
      _viewModel.HeightHelp = 300.0;

      _activeControllers = new List<IVolumeViewController>();

      // Each sub-controller name is the given name plus a suffix. For example, "Main" gives
      // "Main.Volume", "Main.BScan", "Main.CScan" and "Main.DScan".
      InitVolumeController(controllerName);
      InitBscanController(controllerName);
      InitCscanController(controllerName);
      InitDscanController(controllerName);
    }

    /// <summary>
    /// Updates the controller's size.
    /// </summary>
    /// <param name="args">The changed size.</param>
    protected void SizeChangedCommandHandler(SizeChangedEventArgs args)
    {
      SizeChangedCommandHandler(args.NewSize);
    }

    /// <summary>
    /// Updates the controller's size.
    /// </summary>
    /// <param name="size">The changed size.</param>
    protected void SizeChangedCommandHandler(Size size)
    {
      SizeChangedCommandHandler(size.Width, size.Height);
    }

    /// <summary>
    /// Updates the controller's size.
    /// </summary>
    /// <param name="width">The changed size width.</param>
    /// <param name="height">The changed size height.</param>
    protected void SizeChangedCommandHandler(double width, double height)
    {
      _controlWidth = width;
      _controlHeight = height;

      // The help view is 300 units square but never taller than half the control. For a control
      // 400 high it becomes 200 x 200.
      double height_4 = _controlHeight / 2.0;
      double win = 300.0;
      if (win > height_4)
      {
        win = height_4;
      }
      _viewModel.WidthHelp = win;
      _viewModel.HeightHelp = win;

      UpdateBCDSizes();
    }

    /// <summary>
    /// Updates the BCD sizes.
    /// </summary>
    protected void UpdateBCDSizes()
    {
      double width_2 = _controlWidth / 2.0;
      double height_2 = _controlHeight / 2.0;
      // Fit to screen stretches every view to half the control and ignores proportions. The same
      // fallback is used while any extent is zero, as it is before SetVolumeSize, so the code
      // below never divides by a zero extent. Scrolling and keep proportion both take the
      // proportional path below.
      if (_sizing == SizingEnum.FIT_TO_SCREEN || _sizeX == 0 || _sizeY == 0 || _sizeZ == 0)
      {
        _viewModel.WidthBscan = width_2;
        _viewModel.HeightBscan = height_2;
        _viewModel.WidthCscan = width_2;
        _viewModel.HeightCscan = height_2;
        _viewModel.WidthDscan = width_2;
        _viewModel.HeightDscan = height_2;

        return;
      }

      // All three scan views share one scale factor in pixels per millimetre, so a millimetre has
      // the same length on the B, C and D views. Each k is the largest scale at which one view
      // fits into half the control, and the smallest of them fits all three. Example: a control of
      // 800 x 600 gives half sizes of 400 x 300. With sizes X 100, Y 50 and Z 200 mm, kxz = min(4,
      // 1.5) = 1.5, kxy = min(4, 6) = 4 and kyz = min(8, 1.5) = 1.5, so min_k = 1.5.
      double kxz = Math.Min(width_2 / _sizeX, height_2 / _sizeZ);
      double kxy = Math.Min(width_2 / _sizeX, height_2 / _sizeY);
      double kyz = Math.Min(width_2 / _sizeY, height_2 / _sizeZ);
      double min_k = Math.Min(kxz, Math.Min(kxy, kyz));

      // B shows X by Z, C shows X by Y and D shows Y by Z. With the example above, B is 150 x 300,
      // C is 150 x 75 and D is 75 x 300. The cross cursor and cursor size setters below follow the
      // same axis mapping.
      _viewModel.WidthBscan = _sizeX * min_k;
      _viewModel.HeightBscan = _sizeZ * min_k;
      _viewModel.WidthCscan = _sizeX * min_k;
      _viewModel.HeightCscan = _sizeY * min_k;
      _viewModel.WidthDscan = _sizeY * min_k;
      _viewModel.HeightDscan = _sizeZ * min_k;
    }

    /// <summary>
    /// Initializes the VolumeController.
    /// </summary>
    /// <param name="controllerName">The controller name.</param>
    protected void InitVolumeController(string controllerName = "")
    {
      _volumeController = new Volume3DViewController();
      // Subscribing before Initialize means a start reported from inside Initialize is not missed.
      _volumeController.OnRendererStarted += VolumeController_OnRendererStarted;
      _volumeController.Initialize(controllerName + ".Volume");
    }

    /// <summary>
    /// Statest for volume controller's renderer inited.
    /// </summary>
    private void VolumeController_OnRendererStarted()
    {
      // Unsubscribing keeps a repeated start notification from counting this controller twice.
      _volumeController.OnRendererStarted -= VolumeController_OnRendererStarted;
      IncrementControllersCountAndCheckFullInit();
    }

    /// <summary>
    /// Initializes the BscanController.
    /// </summary>
    /// <param name="mainControllerName">The parent controller name.</param>
    protected void InitBscanController(string mainControllerName)
    {
      _bscanController = new VolumeBscanWrappedViewController()
      {
        ControllerName = mainControllerName + ".BScan"
      };
      // Subscribed before Initialize so that a start raised during Initialize is still counted.
      _bscanController.OnRendererStarted += BscanController_OnRendererStarted;
      _bscanController.Initialize();
    }

    /// <summary>
    /// Statest for Bscan controller's renderer inited.
    /// </summary>
    private void BscanController_OnRendererStarted()
    {
      _bscanController.OnRendererStarted -= BscanController_OnRendererStarted;
      // Forwarding handlers are attached only once the renderer has started, so no B scan events
      // are forwarded before then. Dispose removes them, and removing a handler that was never
      // attached does nothing, so Dispose also works if this never ran.
      _bscanController.HeightMarginChangedEvent += BscanController_HeightMarginChangedEvent;
      _bscanController.ZoomChangedEvent += BscanController_ZoomChangedEvent;
      _bscanController.ZoomMovedEvent += BscanController_ZoomMovedEvent;
      _bscanController.CrossCursorPositionChangedEvent += BscanController_CrossCursorPositionChangedEvent;

      IncrementControllersCountAndCheckFullInit();
    }

    /// <summary>
    /// Handles past to VolumeController the BscanController height margin changing.
    /// </summary>
    /// <param name="obj">The BscanController height margin</param>
    private void BscanController_HeightMarginChangedEvent(double obj)
    {
      // Null-conditional invoke, so forwarding with no subscribers does nothing.
      BscanHeightMarginChangedEvent?.Invoke(obj);
    }

    /// <summary>
    /// Handles past to VolumeController the BscanController zooming data.
    /// </summary>
    private void BscanController_ZoomChangedEvent(float arg1, float arg2)
    {
      BscanZoomChangedEvent?.Invoke(arg1, arg2);
    }

    /// <summary>
    /// Handles past to VolumeController the BscanController zoom moves data.
    /// </summary>
    /// <param name="obj">The position.</param>
    private void BscanController_ZoomMovedEvent(float obj)
    {
      BscanZoomMovedEvent?.Invoke(obj);
    }

    /// <summary>
    /// Handles past to VolumeController the BscanController cross cursor position.
    /// </summary>
    private void BscanController_CrossCursorPositionChangedEvent()
    {
      BscanCrossCursorPositionChangedEvent?.Invoke();
    }

    /// <summary>
    /// Initializes the CscanController.
    /// </summary>
    /// <param name="mainControllerName">The parent controller name.</param>
    protected void InitCscanController(string mainControllerName)
    {
      _cscanController = new VolumeCscanWrappedViewController()
      {
        ControllerName = mainControllerName + ".CScan"
      };
      // Subscribed before Initialize so that a start raised during Initialize is still counted.
      _cscanController.OnRendererStarted += CscanController_OnRendererStarted;
      _cscanController.Initialize();
    }

    /// <summary>
    /// Statest for Cscan controller's renderer inited.
    /// </summary>
    private void CscanController_OnRendererStarted()
    {
      _cscanController.OnRendererStarted -= CscanController_OnRendererStarted;
      // As for the B scan, forwarding begins only after the C scan renderer has started.
      _cscanController.HeightMarginChangedEvent += CscanController_HeightMarginChangedEvent;
      _cscanController.ZoomChangedEvent += CscanController_ZoomChangedEvent;
      _cscanController.ZoomMovedEvent += CscanController_ZoomMovedEvent;
      _cscanController.CrossCursorPositionChangedEvent += CscanController_CrossCursorPositionChangedEvent;

      IncrementControllersCountAndCheckFullInit();
    }

    /// <summary>
    /// Handles past to VolumeController the CscanController height margin changing.
    /// </summary>
    /// <param name="obj">The CscanController height margin</param>
    private void CscanController_HeightMarginChangedEvent(double obj)
    {
      CscanHeightMarginChangedEvent?.Invoke(obj);
    }

    /// <summary>
    /// Handles past to VolumeController the CscanController zooming data.
    /// </summary>
    private void CscanController_ZoomChangedEvent(float arg1, float arg2)
    {
      CscanZoomChangedEvent?.Invoke(arg1, arg2);
    }

    /// <summary>
    /// Handles past to VolumeController the CscanController zoom moves data.
    /// </summary>
    /// <param name="obj">The position.</param>
    private void CscanController_ZoomMovedEvent(float obj)
    {
      CscanZoomMovedEvent?.Invoke(obj);
    }

    /// <summary>
    /// Handles past to VolumeController the CscanController cross cursor position.
    /// </summary>
    private void CscanController_CrossCursorPositionChangedEvent()
    {
      CscanCrossCursorPositionChangedEvent?.Invoke();
    }

    /// <summary>
    /// Initializes the DscanController.
    /// </summary>
    /// <param name="mainControllerName">The parent controller name.</param>
    protected void InitDscanController(string mainControllerName)
    {
      _dscanController = new VolumeDscanWrappedViewController()
      {
        ControllerName = mainControllerName + ".DScan"
      };
      // Subscribed before Initialize so that a start raised during Initialize is still counted.
      _dscanController.OnRendererStarted += DscanController_OnRendererStarted;
      _dscanController.Initialize();
    }

    /// <summary>
    /// Statest for Dscan controller's renderer inited.
    /// </summary>
    private void DscanController_OnRendererStarted()
    {
      _dscanController.OnRendererStarted -= DscanController_OnRendererStarted;
      // As for the B scan, forwarding begins only after the D scan renderer has started.
      _dscanController.HeightMarginChangedEvent += DscanController_HeightMarginChangedEvent;
      _dscanController.ZoomChangedEvent += DscanController_ZoomChangedEvent;
      _dscanController.ZoomMovedEvent += DscanController_ZoomMovedEvent;
      _dscanController.CrossCursorPositionChangedEvent += DscanController_CrossCursorPositionChangedEvent;

      IncrementControllersCountAndCheckFullInit();
    }

    /// <summary>
    /// Increments and checks inited controllers.
    /// </summary>
    private void IncrementControllersCountAndCheckFullInit()
    {
      // Renderer start callbacks may arrive on different threads, so the counter is only touched
      // under this lock. Subscribers of OnRendererStarted run while the lock is still held.
      lock (_countLocker)
      {
        _count++;
        CheckFullInit();
      }
    }

    /// <summary>
    /// Handles past to VolumeController the DscanController height margin changing.
    /// </summary>
    /// <param name="obj">The DscanController height margin</param>
    private void DscanController_HeightMarginChangedEvent(double obj)
    {
      DscanHeightMarginChangedEvent?.Invoke(obj);
    }

    /// <summary>
    /// Handles past to VolumeController the DscanController zooming data.
    /// </summary>
    private void DscanController_ZoomChangedEvent(float arg1, float arg2)
    {
      DscanZoomChangedEvent?.Invoke(arg1, arg2);
    }

    /// <summary>
    /// Handles past to VolumeController the DscanController zoom moves data.
    /// </summary>
    /// <param name="obj">The position.</param>
    private void DscanController_ZoomMovedEvent(float obj)
    {
      DscanZoomMovedEvent?.Invoke(obj);
    }

    /// <summary>
    /// Handles past to VolumeController the DscanController cross cursor position.
    /// </summary>
    private void DscanController_CrossCursorPositionChangedEvent()
    {
      DscanCrossCursorPositionChangedEvent?.Invoke();
    }

    /// <summary>
    /// Calls the OnRendererStarted event if all inits are done.
    /// </summary>
    protected void CheckFullInit()
    {
      // Four renderers report in: the volume view and the B, C and D scans. Each start handler
      // unsubscribes itself on its first call, so each renderer counts once. The event fires when
      // the last of the four starts, whatever order they arrive in.
      if (_count >= 4)
      {
        OnRendererStarted?.Invoke();
      }
    }

    /// <summary>
    /// Sets the background color.
    /// </summary>
    /// <param name="color">The background color.</param>
    public void SetBackgroundColor(Color color)
    {
      // Background, ruler and cursor colours go only to the three scan views. The volume view is
      // not given them.
      _bscanController.BackgroundColor = color;
      _cscanController.BackgroundColor = color;
      _dscanController.BackgroundColor = color;
    }

    /// <summary>
    /// Sets the rulers' color.
    /// </summary>
    /// <param name="color">The rulers' color.</param>
    public void SetRuleColor(Color color)
    {
      _bscanController.RuleColor = color;
      _cscanController.RuleColor = color;
      _dscanController.RuleColor = color;
    }

    /// <summary>
    /// Sets the cursor color.
    /// </summary>
    /// <param name="color">The cursor color.</param>
    public void SetCursorColor(Color color)
    {
      _bscanController.CursorColor = color;
      _cscanController.CursorColor = color;
      _dscanController.CursorColor = color;
    }

    /// <summary>
    /// Shows the ruler.
    /// </summary>
    /// <param name="left">The left side ruler visibility.</param>
    /// <param name="right">The right side ruler visibility.</param>
    /// <param name="top">The top side ruler visibility.</param>
    /// <param name="bottom">The bottom side ruler visibility.</param>
    public void SetRuleVisible(bool left, bool right, bool top, bool bottom)
    {
      // Each ruler side is set on all three scan views at once, so they never show different ruler
      // layouts.
      _bscanController.LeftRuleVisible = left;
      _cscanController.LeftRuleVisible = left;
      _dscanController.LeftRuleVisible = left;

      _bscanController.RightRuleVisible = right;
      _cscanController.RightRuleVisible = right;
      _dscanController.RightRuleVisible = right;

      _bscanController.TopRuleVisible = top;
      _cscanController.TopRuleVisible = top;
      _dscanController.TopRuleVisible = top;

      _bscanController.BottomRuleVisible = bottom;
      _cscanController.BottomRuleVisible = bottom;
      _dscanController.BottomRuleVisible = bottom;
    }

    /// <summary>
    /// Sets the color table.
    /// </summary>
    /// <param name="ct">The colort table.</param>
    public void SetColorTable(ColorTable ct)
    {
      // The colour table is shared by all four views. The volume view gets it through a method,
      // the scans through a property.
      _volumeController.SetColorTable(ct);

      _bscanController.ColorTable = ct;
      _cscanController.ColorTable = ct;
      _dscanController.ColorTable = ct;
    }

    /// <summary>
    /// Sets iso surface color.
    /// </summary>
    /// <param name="r">Red component.</param>
    /// <param name="g">Green component.</param>
    /// <param name="b">Blue component.</param>
    public void SetIsoSurfaceColor(byte r, byte g, byte b)
    {
      // The iso surface colour goes to all four views, not only to the volume view.
      _volumeController.SetIsoSurfaceColor(r, g, b);
      _bscanController.SetIsoSurfaceColor(r, g, b);
      _cscanController.SetIsoSurfaceColor(r, g, b);
      _dscanController.SetIsoSurfaceColor(r, g, b);
    }

    /// <summary>
    /// Sets bounding box color.
    /// </summary>
    /// <param name="r">Red component.</param>
    /// <param name="g">Green component.</param>
    /// <param name="b">Blue component.</param>
    public void SetBoundingBoxColor(byte r, byte g, byte b)
    {
      // The bounding box and the navigator belong to the volume view only.
      _volumeController.SetBoundingBoxColor(r, g, b);
    }

    /// <summary>
    /// Sets bounding box color visibility.
    /// </summary>
    /// <param name="b">The visibility flag.</param>
    public void ShowBoundingBox(bool b)
    {
      _volumeController.ShowBoundingBox(b);
    }

    /// <summary>
    /// Sets navigator visibility.
    /// </summary>
    /// <param name="b">The visibility flag.</param>
    public void ShowNavigator(bool b)
    {
      _volumeController.ShowNavigator(b);
    }

    /// <summary>
    /// Begins data loading.
    /// </summary>
    public void BeginDataLoading()
    {
      // Null-conditional calls, so the loading brackets are ignored before Initialize.
      _volumeController?.BeginDataLoading();
      _bscanController?.BeginDataLoading();
      _cscanController?.BeginDataLoading();
      _dscanController?.BeginDataLoading();
    }

    /// <summary>
    /// Finishes data loading.
    /// </summary>
    public void EndDataLoading()
    {
      _volumeController?.EndDataLoading();
      _bscanController?.EndDataLoading();
      _cscanController?.EndDataLoading();
      _dscanController?.EndDataLoading();
    }

    /// <summary>
    /// Sets the volume model size.
    /// </summary>
    /// <param name="volumeSize">The volume dimensions and sizes in mm.</param>
    public void SetVolumeSize(VolumeSize volumeSize)
    {
      _sizeX = volumeSize.SizeX;
      _sizeY = volumeSize.SizeY;
      _sizeZ = volumeSize.SizeZ;

      // The sizes are stored and the panel sizes recomputed before the controllers receive the
      // volume.
      UpdateBCDSizes();

      // The volume controller takes sample counts and millimetre sizes as separate arguments. The
      // scan controllers take the whole VolumeSize.
      _volumeController.SetVolumeSize(volumeSize.DimX, volumeSize.DimY, volumeSize.DimZ, _sizeX, _sizeY, _sizeZ);
      _bscanController.SetVolumeSize(volumeSize);
      _cscanController.SetVolumeSize(volumeSize);
      _dscanController.SetVolumeSize(volumeSize);
    }

    /// <summary>
    /// Sets the data to render.
    /// </summary>
    /// <param name="data">The data.</param>
    public void SetVolumeData(ushort[] data)
    {
      // All four controllers receive the same array reference.
      _volumeController.SetVolumeData(data);
      _bscanController.SetVolumeData(data);
      _cscanController.SetVolumeData(data);
      _dscanController.SetVolumeData(data);
    }

    /// <summary>
    /// Updates gain value.
    /// </summary>
    protected void UpdateGain()
    {
      // Until a view is chosen with SetB, SetC, SetD, SetV or SetBCDV the active list is empty, so
      // the setters only store the value.
      foreach(IVolumeViewController cnt in _activeControllers)
      {
        cnt.SetGain(_gain);
      }
    }

    /// <summary>
    /// Sets gain value.
    /// </summary>
    /// <param name="gain">The gain.</param>
    public void SetGain(float gain)
    {
      _gain = gain;
      UpdateGain();
    }

    /// <summary>
    /// Updates threshold value.
    /// </summary>
    protected void UpdateThreshold()
    {
      foreach(IVolumeViewController cnt in _activeControllers)
      {
        cnt.SetThreshold(_threshold);
      }
    }

    /// <summary>
    /// Sets threshold value.
    /// </summary>
    /// <param name="threshold">The threshold.</param>
    public void SetThreshold(float threshold)
    {
      // Unchanged values are not resent here, unlike gain and iso level. The field starts at zero,
      // so a first call with zero sends nothing. The value still reaches the controllers through
      // UpdateParameters on the next view change.
      if (_threshold != threshold)
      {
        _threshold = threshold;
        UpdateThreshold();
      }
    }

    /// <summary>
    /// Updates opacity value.
    /// </summary>
    protected void UpdateOpacity()
    {
      foreach(IVolumeViewController cnt in _activeControllers)
      {
        cnt.SetOpacity(_opacity);
      }
    }

    /// <summary>
    /// Sets opacity value.
    /// </summary>
    /// <param name="opacity">The opacity.</param>
    public void SetOpacity(float opacity)
    {
      // Same rule as for threshold: an equal value is not resent, and a first call with zero only
      // relies on the stored default.
      if (_opacity != opacity)
      {
        _opacity = opacity;
        UpdateOpacity();
      }
    }

    /// <summary>
    /// Updates iso level value.
    /// </summary>
    protected void UpdateIsoLevel()
    {
      foreach(IVolumeViewController cnt in _activeControllers)
      {
        cnt.SetIsoLevel(_isolevel);
      }
    }

    /// <summary>
    /// Sets iso level value.
    /// </summary>
    /// <param name="isolevel">The iso level.</param>
    public void SetIsoLevel(float isolevel)
    {
      _isolevel = isolevel;
      UpdateIsoLevel();
    }

    /// <summary>
    /// Updates rendering type value.
    /// </summary>
    protected void UpdateRenderingType()
    {
      foreach(IVolumeViewController cnt in _activeControllers)
      {
        // Every active controller is switched to the same mode. The enum default makes MIP the
        // mode until another one is chosen.
        switch(_renderingType)
        {
          case RenderngTypeEnum.MIP:
            {
              cnt.SetMipView();
              break;
            }
          case RenderngTypeEnum.TEXTURE:
            {
              cnt.SetTextureView();
              break;
            }
          case RenderngTypeEnum.ISO:
            {
              cnt.SetIsoView();
              break;
            }
          case RenderngTypeEnum.SLICE:
            {
              cnt.SetSlicedView();
              break;
            }
        }
      }
    }

    /// <summary>
    /// Sets MIP rendering type.
    /// </summary>
    public void SetMipView()
    {
      _renderingType = RenderngTypeEnum.MIP;
      UpdateRenderingType();
    }

    /// <summary>
    /// Sets texture rendering type.
    /// </summary>
    public void SetTextureView()
    {
      _renderingType = RenderngTypeEnum.TEXTURE;
      UpdateRenderingType();
    }

    /// <summary>
    /// Sets iso surface rendering type.
    /// </summary>
    public void SetIsoView()
    {
      _renderingType = RenderngTypeEnum.ISO;
      UpdateRenderingType();
    }

    /// <summary>
    /// Sets slice rendering type.
    /// </summary>
    public void SetSlicedView()
    {
      _renderingType = RenderngTypeEnum.SLICE;
      UpdateRenderingType();
    }

    /// <summary>
    /// Updates slice X index.
    /// </summary>
    protected void UpdateSliceXIndex()
    {
      foreach(IVolumeViewController cnt in _activeControllers)
      {
        cnt.SetSliceXIndex(_sliceX);
      }
    }

    /// <summary>
    /// Sets slice X index.
    /// </summary>
    /// <param name="index">The index.</param>
    public void SetSliceXIndex(int index)
    {
      _sliceX = index;
      UpdateSliceXIndex();
    }

    /// <summary>
    /// Updates slice Y index.
    /// </summary>
    protected void UpdateSliceYIndex()
    {
      foreach(IVolumeViewController cnt in _activeControllers)
      {
        cnt.SetSliceYIndex(_sliceY);
      }
    }

    /// <summary>
    /// Sets slice Y index.
    /// </summary>
    /// <param name="index">The index.</param>
    public void SetSliceYIndex(int index)
    {
      _sliceY = index;
      UpdateSliceYIndex();
    }

    /// <summary>
    /// Updates slice Z index.
    /// </summary>
    protected void UpdateSliceZIndex()
    {
      foreach(IVolumeViewController cnt in _activeControllers)
      {
        cnt.SetSliceZIndex(_sliceZ);
      }
    }

    /// <summary>
    /// Sets slice Z index.
    /// </summary>
    /// <param name="index">The index.</param>
    public void SetSliceZIndex(int index)
    {
      _sliceZ = index;
      UpdateSliceZIndex();
    }

    /// <summary>
    /// Updates gate X index.
    /// </summary>
    protected void UpdateGateXIndex()
    {
      foreach(IVolumeViewController cnt in _activeControllers)
      {
        cnt.SetGateXIndex(_gateXbegin, _gateXend);
      }
    }

    /// <summary>
    /// Sets gate X index.
    /// </summary>
    /// <param name="beginInd">The gate start index.</param>
    /// <param name="endInd">The gate end index.</param>
    public void SetGateXIndex(int beginInd, int endInd)
    {
      _gateXbegin= beginInd;
      _gateXend = endInd;
      UpdateGateXIndex();
    }

    /// <summary>
    /// Updates gate Y index.
    /// </summary>
    protected void UpdateGateYIndex()
    {
      foreach(IVolumeViewController cnt in _activeControllers)
      {
        cnt.SetGateYIndex(_gateYbegin, _gateYend);
      }
    }

    /// <summary>
    /// Sets gate Y index.
    /// </summary>
    /// <param name="beginInd">The gate start index.</param>
    /// <param name="endInd">The gate end index.</param>
    public void SetGateYIndex(int beginInd, int endInd)
    {
      _gateYbegin = beginInd;
      _gateYend = endInd;
      UpdateGateYIndex();
    }

    /// <summary>
    /// Updates gate Z index.
    /// </summary>
    protected void UpdateGateZIndex()
    {
      foreach(IVolumeViewController cnt in _activeControllers)
      {
        cnt.SetGateZIndex(_gateZbegin, _gateZend);
      }
    }

    /// <summary>
    /// Sets gate Z index.
    /// </summary>
    /// <param name="beginInd">The gate start index.</param>
    /// <param name="endInd">The gate end index.</param>
    public void SetGateZIndex(int beginInd, int endInd)
    {
      _gateZbegin = beginInd;
      _gateZend = endInd;
      UpdateGateZIndex();
    }

    /// <summary>
    /// Updates truncate value.
    /// </summary>
    protected void UpdateTruncation()
    {
      foreach(IVolumeViewController cnt in _activeControllers)
      {
        cnt.Truncate(_bTruncate);
      }
    }

    /// <summary>
    /// Sets truncate value.
    /// </summary>
    /// <param name="b">The new truncate value.</param>
    public void Truncate(bool b)
    {
      _bTruncate = b;
      UpdateTruncation();
    }

    /// <summary>
    /// Updates sizing type value.
    /// </summary>
    protected void UpdateSizing()
    {
      foreach(IVolumeViewController cnt in _activeControllers)
      {
        // The enum default makes scrolling the sizing mode until another one is set.
        switch(_sizing)
        {
          case SizingEnum.SCROLLING:
            {
              cnt.SetScrolling();
              break;
            }
          case SizingEnum.KEEP_PROPORTION:
            {
              cnt.SetKeepProportion();
              break;
            }
          case SizingEnum.FIT_TO_SCREEN:
            {
              cnt.SetFitToScreen();
              break;
            }
        }
      }
    }

    /// <summary>
    /// Sets scrolling sizing type.
    /// </summary>
    public void SetScrolling()
    {
      _sizing = SizingEnum.SCROLLING;
      // Panel sizes are recomputed before the controllers are told the new sizing mode.
      UpdateBCDSizes();
      UpdateSizing();
    }

    /// <summary>
    /// Sets keeping proportion sizing type.
    /// </summary>
    public void SetKeepProportion()
    {
      _sizing = SizingEnum.KEEP_PROPORTION;
      UpdateBCDSizes();
      UpdateSizing();
    }

    /// <summary>
    /// Sets fitting to screen sizing type.
    /// </summary>
    public void SetFitToScreen()
    {
      _sizing = SizingEnum.FIT_TO_SCREEN;
      UpdateBCDSizes();
      UpdateSizing();
    }

    /// <summary>
    /// Updates cursor type value.
    /// </summary>
    protected void UpdateCursorType()
    {
      foreach(IVolumeViewController cnt in _activeControllers)
      {
        // The enum default makes the full cross the cursor until another one is set.
        switch(_cursorType)
        {
          case CursorTypeEnum.CROSS_FULL:
            {
              cnt.SetFullCrossCursor();
              break;
            }
          case CursorTypeEnum.CROSS_LOPPED:
            {
              cnt.SetLoppedCrossCursor();
              break;
            }
          case CursorTypeEnum.AREA:
            {
              cnt.SetAreaCursor();
              break;
            }
        }
      }
    }

    /// <summary>
    /// Sets full cross cursor type.
    /// </summary>
    public void SetFullCrossCursor()
    {
      _cursorType = CursorTypeEnum.CROSS_FULL;
      UpdateCursorType();
    }

    /// <summary>
    /// Sets lopped cross cursor type.
    /// </summary>
    public void SetLoppedCrossCursor()
    {
      _cursorType = CursorTypeEnum.CROSS_LOPPED;
      UpdateCursorType();
    }

    /// <summary>
    /// Sets area cursor type.
    /// </summary>
    public void SetAreaCursor()
    {
      _cursorType = CursorTypeEnum.AREA;
      UpdateCursorType();
    }

    /// <summary>
    /// Updates all parameters.
    /// </summary>
    protected void UpdateParameters()
    {
      // Resends every stored value to the active controllers. The setters only reach the
      // controllers that were active at the time, so this runs after each view change.
      UpdateGain();
      UpdateThreshold();
      UpdateOpacity();
      UpdateIsoLevel();
      UpdateRenderingType();
      UpdateSliceXIndex();
      UpdateSliceYIndex();
      UpdateSliceZIndex();
      UpdateGateXIndex();
      UpdateGateYIndex();
      UpdateGateZIndex();
      UpdateTruncation();
      UpdateSizing();
      UpdateCursorType();
    }

    /// <summary>
    /// Updates view models.
    /// </summary>
    protected void UpdateViewModels()
    {
      // Every slot is cleared first so that no view model from the previous layout stays bound.
      // The help slot is filled only for a single B, C or D view with the volume shown. V and BCDV
      // never use it.
      _viewModel.SingleViewVM = null;
      _viewModel.HelpViewVM = null;
      _viewModel.VolumeViewVM = null;
      _viewModel.BscanViewVM = null;
      _viewModel.CscanViewVM = null;
      _viewModel.DscanViewVM = null;

      switch(_view)
      {
        case ViewEnum.B:
          {
            _viewModel.SingleViewVM = _bscanController.WrappedViewModel;
            if (_showVolume)
            {
              _viewModel.HelpViewVM = _volumeController.WrappedViewModel;
            }
            break;
          }
        case ViewEnum.C:
          {
            _viewModel.SingleViewVM = _cscanController.WrappedViewModel;
            if (_showVolume)
            {
              _viewModel.HelpViewVM = _volumeController.WrappedViewModel;
            }
            break;
          }
        case ViewEnum.D:
          {
            _viewModel.SingleViewVM = _dscanController.WrappedViewModel;
            if (_showVolume)
            {
              _viewModel.HelpViewVM = _volumeController.WrappedViewModel;
            }
            break;
          }
        case ViewEnum.V:
          {
            _viewModel.SingleViewVM = _volumeController.WrappedViewModel;
            break;
          }
        case ViewEnum.BCDV:
          {
            _viewModel.VolumeViewVM = _volumeController.WrappedViewModel;
            _viewModel.BscanViewVM = _bscanController.WrappedViewModel;
            _viewModel.CscanViewVM = _cscanController.WrappedViewModel;
            _viewModel.DscanViewVM = _dscanController.WrappedViewModel;
            break;
          }
      }
    }

    /// <summary>
    /// Creates active controls list.
    /// </summary>
    protected void CreateActiveControls()
    {
      // Only the controllers in this list receive the Update* pushes. It must name the same
      // controllers that UpdateViewModels puts on screen. A hidden controller keeps its old
      // settings until it becomes active again.
      _activeControllers.Clear();

      switch(_view)
      {
        case ViewEnum.B:
          {
            _activeControllers.Add(_bscanController);
            if (_showVolume)
            {
              _activeControllers.Add(_volumeController);
            }
            break;
          }
        case ViewEnum.C:
          {
            _activeControllers.Add(_cscanController);
            if (_showVolume)
            {
              _activeControllers.Add(_volumeController);
            }
            break;
          }
        case ViewEnum.D:
          {
            _activeControllers.Add(_dscanController);
            if (_showVolume)
            {
              _activeControllers.Add(_volumeController);
            }
            break;
          }
        case ViewEnum.V:
          {
            _activeControllers.Add(_volumeController);
            break;
          }
        case ViewEnum.BCDV:
          {
            _activeControllers.Add(_volumeController);
            _activeControllers.Add(_bscanController);
            _activeControllers.Add(_cscanController);
            _activeControllers.Add(_dscanController);
            break;
          }
      }
    }

    /// <summary>
    /// Sets the B mode showing.
    /// </summary>
    public void SetB()
    {
      _view = ViewEnum.B;
      // Order matters here. The active list is rebuilt for the new view before UpdateParameters
      // pushes every stored setting, so controllers that were hidden catch up with changes made
      // while they were inactive.
      UpdateViewModels();
      CreateActiveControls();
      UpdateParameters();
    }

    /// <summary>
    /// Sets the C mode showing.
    /// </summary>
    public void SetC()
    {
      _view = ViewEnum.C;
      UpdateViewModels();
      CreateActiveControls();
      UpdateParameters();
    }

    /// <summary>
    /// Sets the D mode showing.
    /// </summary>
    public void SetD()
    {
      _view = ViewEnum.D;
      UpdateViewModels();
      CreateActiveControls();
      UpdateParameters();
    }

    /// <summary>
    /// Sets the V mode showing.
    /// </summary>
    public void SetV()
    {
      _view = ViewEnum.V;
      UpdateViewModels();
      CreateActiveControls();
      UpdateParameters();
    }

    /// <summary>
    /// Sets the BCDV mode showing.
    /// </summary>
    public void SetBCDV()
    {
      _view = ViewEnum.BCDV;
      UpdateViewModels();
      CreateActiveControls();
      UpdateParameters();
    }

    /// <summary>
    /// Sets the volume showing.
    /// </summary>
    /// <param name="showVolume">The volume showing flag.</param>
    public void ShowVolume(bool showVolume)
    {
      _showVolume = showVolume;
      // Changing volume visibility adds or drops the volume controller, so the layout, the active
      // list and the settings are all redone as on a view change.
      UpdateViewModels();
      CreateActiveControls();
      UpdateParameters();
    }

    /// <summary>
    /// Gets the cross cursor position in millimeters.
    /// </summary>
    public Point BscanCrossCursorPosition_mm { get { return _bscanController.CrossCursorPosition_mm; } }
    /// <summary>
    /// Gets the cross cursor posiiton in samples.
    /// </summary>
    public Point BscanCrossCursorPosition_sample { get { return _bscanController.CrossCursorPosition_sample; } }
    /// <summary>
    /// Gets the cross cursor position in millimeters.
    /// </summary>
    public Point CscanCrossCursorPosition_mm { get { return _cscanController.CrossCursorPosition_mm; } }
    /// <summary>
    /// Gets the cross cursor posiiton in samples.
    /// </summary>
    public Point CscanCrossCursorPosition_sample { get { return _cscanController.CrossCursorPosition_sample; } }
    /// <summary>
    /// Gets the cross cursor position in millimeters.
    /// </summary>
    public Point DscanCrossCursorPosition_mm { get { return _dscanController.CrossCursorPosition_mm; } }
    /// <summary>
    /// Gets the cross cursor posiiton in samples.
    /// </summary>
    public Point DscanCrossCursorPosition_sample { get { return _dscanController.CrossCursorPosition_sample; } }

    /// <summary>
    /// Sets the X cross cursor position in millimeters.
    /// </summary>
    public double XCrossCursorPosition_mm
    {
      set
      {
        // The X axis is the horizontal axis of both the B and C views.
        _bscanController.XCrossCursorPosition_mm = value;
        _cscanController.XCrossCursorPosition_mm = value;
      }
    }

    /// <summary>
    /// Sets the Y cross cursor position in millimeters.
    /// </summary>
    public double YCrossCursorPosition_mm
    {
      set
      {
        // Y is the vertical axis on C and the horizontal axis on D.
        _cscanController.YCrossCursorPosition_mm = value;
        _dscanController.XCrossCursorPosition_mm = value;
      }
    }

    /// <summary>
    /// Sets the Z cross cursor position in millimeters.
    /// </summary>
    public double ZCrossCursorPosition_mm
    {
      set
      {
        // Z is the vertical axis on both B and D.
        _bscanController.YCrossCursorPosition_mm = value;
        _dscanController.YCrossCursorPosition_mm = value;
      }
    }

    /// <summary>
    /// Gets the cursor size in millimeters.
    /// </summary>
    public Size BscanCursorSize_mm { get { return _bscanController.CursorSize_mm; } }
    /// <summary>
    /// Gets the cursor size posiiton in samples.
    /// </summary>
    public Size BscanCursorSize_sample { get { return _bscanController.CursorSize_sample; } }
    /// <summary>
    /// Gets the cursor size position in millimeters.
    /// </summary>
    public Size CscanCursorSize_mm { get { return _cscanController.CursorSize_mm; } }
    /// <summary>
    /// Gets the cursor size posiiton in samples.
    /// </summary>
    public Size CscanCursorSize_sample { get { return _cscanController.CursorSize_sample; } }
    /// <summary>
    /// Gets the cursor size in millimeters.
    /// </summary>
    public Size DscanCursorSize_mm { get { return _dscanController.CursorSize_mm; } }
    /// <summary>
    /// Gets the cross cursor posiiton in samples.
    /// </summary>
    public Size DscanCursorSize_sample { get { return _dscanController.CursorSize_sample; } }

    /// <summary>
    /// Sets the X cursor size in millimeters.
    /// </summary>
    public double XCursorSize_mm
    {
      set
      {
        // X cursor size goes to the two views whose horizontal axis is X.
        _bscanController.XCursorSize_mm = value;
        _cscanController.XCursorSize_mm = value;
      }
    }

    /// <summary>
    /// Sets the Y cursor size in millimeters.
    /// </summary>
    public double YCursorSize_mm
    {
      set
      {
        // Y cursor size is vertical on C and horizontal on D.
        _cscanController.YCursorSize_mm = value;
        _dscanController.XCursorSize_mm = value;
      }
    }

    /// <summary>
    /// Sets the Z cursor size in millimeters.
    /// </summary>
    public double ZCursorSize_mm
    {
      set
      {
        // Z cursor size is vertical on both B and D.
        _bscanController.YCursorSize_mm = value;
        _dscanController.YCursorSize_mm = value;
      }
    }

    /// <summary>
    /// Sets the cursor found position in samples.
    /// </summary>
    public Point? BscanCursorFoundPosition_sample { set { _bscanController.CursorFoundPosition_sample = value; } }
    /// <summary>
    /// Gets the cursor found position in millimeters.
    /// </summary>
    public Point? BscanCursorFoundPosition_mm { get { return _bscanController.CursorFoundPosition_mm; } }
    /// <summary>
    /// Sets the cursor found position in samples.
    /// </summary>
    public Point? CscanCursorFoundPosition_sample { set { _cscanController.CursorFoundPosition_sample = value; } }
    /// <summary>
    /// Gets the cursor found position in millimeters.
    /// </summary>
    public Point? CscanCursorFoundPosition_mm { get { return _cscanController.CursorFoundPosition_mm; } }
    /// <summary>
    /// Sets the cursor found position in samples.
    /// </summary>
    public Point? DscanCursorFoundPosition_sample { set { _dscanController.CursorFoundPosition_sample = value; } }
    /// <summary>
    /// Gets the cursor found position in millimeters.
    /// </summary>
    public Point? DscanCursorFoundPosition_mm { get { return _dscanController.CursorFoundPosition_mm; } }
  }
}
