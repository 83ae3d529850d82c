/*
 * Coordinates three SignalReconstructedViewController children, one per view B, C and D, behind
 * one view model. Initialize creates them, and OnRendererStarted fires once all three have
 * reported their renderer start. Style setters are copied to all three, TGC settings to B and D
 * only, and AscanSize axes are mapped to each. SetB, SetC, SetD, SetNone and ShowAscan choose
 * which child's view model is published and which child is active; gain and filling go only to the
 * active child and are reapplied whenever it changes.
 */
using VisualisationControlBase;
using GraphicTypes;
using System;
using DataViewControlLayering;
using DataViewControlsDrawingLayers;
using DataViewControlsRenderingLayers1d;
using WPFShared;
using DataViewControlLayering.Zoom;
using System.Windows;
using System.Windows.Media;

namespace SignalViewControlLibrary
{
	/// <summary>
	/// Sample counts, origins and extents per axis; SetAscanSize uses the Z values for B and D and
	/// the Y values for C, and ignores X.
	/// </summary>
	public class AscanSize
	{
		public int DimX;
		public int DimY;
		public int DimZ;
		public float OriginX;
		public float OriginY;
		public float OriginZ;
		public float SizeX;
		public float SizeY;
		public float SizeZ;
	}

	public class VolumeSignalsViewController
	{
		/// <summary>
		/// Created by Initialize; ViewModel returns null before that.
		/// </summary>
		protected VolumeSignalsViewViewModel _viewModel;
		public ViewModelBase ViewModel { get { return _viewModel; } }

		protected SignalReconstructedViewController _ascanBController;
		protected SignalReconstructedViewController _ascanCController;
		protected SignalReconstructedViewController _ascanDController;

		/// <summary>
		/// Child that receives gain and filling; null when the view is None or the A-scan is
		/// hidden.
		/// </summary>
		protected SignalReconstructedViewController _activeController;

		/// <summary>
		/// Number of children that have reported renderer start, changed only under _countLocker.
		/// </summary>
		protected int _count;
		private object _countLocker = new object();
		public event Action OnRendererStarted;

		protected int _gain;
		protected bool _isFilled;
		protected int _fillOpacity;

		protected enum ViewEnum { None, B, C, D };
		protected ViewEnum _view;
		/// <summary>
		/// Together with _view, decides which child is published and active; false by default, so
		/// nothing shows until ShowAscan(true).
		/// </summary>
		protected bool _showAscan;

		/// <summary>
		/// Height margins per view; UpdateMargin publishes only the one for the current view.
		/// </summary>
		protected double _marginB;
		protected double _marginC;
		protected double _marginD;

		public VolumeSignalsViewController()
		{
		}

		/// <summary>
		/// Null-conditional calls let this run even if Initialize was never called.
		/// </summary>
		public void Dispose()
		{
			_ascanBController?.Dispose();
			_ascanCController?.Dispose();
			_ascanDController?.Dispose();
		}

		/// <summary>
		/// Must run before the other public methods, which use the children without null checks.
		/// The view model and active child are reset here, but _count, _view, _showAscan and the
		/// stored settings are not.
		/// </summary>
		public void Initialize(string mainControllerName)
		{
			_viewModel = new VolumeSignalsViewViewModel();
			_activeController = null;
			InitAscanBController(mainControllerName);
			InitAscanCController(mainControllerName);
			InitAscanDController(mainControllerName);
		}

		private void InitAscanBController(string mainControllerName)
		{
			_ascanBController = new SignalReconstructedViewController();
			_ascanBController.ControllerName = mainControllerName + ".Ascan B";
			// Subscribed before Initialize so a start raised during Initialize is still counted.
			_ascanBController.OnRendererStarted += AscanBController_OnRendererStarted;
			_ascanBController.Initialize();
		}
		private void AscanBController_OnRendererStarted()
		{
			// Unsubscribing makes each child count once toward the three needed and applies these
			// settings once.
			_ascanBController.OnRendererStarted -= AscanBController_OnRendererStarted;
			_ascanBController.IsPositive = true;
			// Matches the Int16 samples passed through SetAscanB.
			_ascanBController.MaxAmplitude = Int16.MaxValue;
			IncrementControllersCountAndCheckFullInit();
		}

		private void InitAscanCController(string mainControllerName)
		{
			_ascanCController = new SignalReconstructedViewController();
			_ascanCController.ControllerName = mainControllerName + ".Ascan C";
			_ascanCController.OnRendererStarted += AscanCController_OnRendererStarted;
			_ascanCController.Initialize();
		}
		private void AscanCController_OnRendererStarted()
		{
			_ascanCController.OnRendererStarted -= AscanCController_OnRendererStarted;
			_ascanCController.IsPositive = true;
			_ascanCController.MaxAmplitude = Int16.MaxValue;
			IncrementControllersCountAndCheckFullInit();
		}

		private void InitAscanDController(string mainControllerName)
		{
			_ascanDController = new SignalReconstructedViewController();
			_ascanDController.ControllerName = mainControllerName + ".Ascan D";
			_ascanDController.OnRendererStarted += AscanDController_OnRendererStarted;
			_ascanDController.Initialize();
		}
		private void AscanDController_OnRendererStarted()
		{
			_ascanDController.OnRendererStarted -= AscanDController_OnRendererStarted;
			_ascanDController.IsPositive = true;
			_ascanDController.MaxAmplitude = Int16.MaxValue;
			IncrementControllersCountAndCheckFullInit();
		}

		private void IncrementControllersCountAndCheckFullInit()
		{
			// The lock keeps the increment and the check together, so two starts cannot act on the
			// same count.
			lock (_countLocker)
			{
				_count++;
				CheckFullInit();
			}
		}
		private void CheckFullInit()
		{
			// Fires on the third start; since each handler removes itself, these three children
			// add no further counts.
			if (_count >= 3) OnRendererStarted?.Invoke();
		}

		public void SetBackgroundColor(Color color)
		{
			_ascanBController.BackgroundColor = color;
			_ascanCController.BackgroundColor = color;
			_ascanDController.BackgroundColor = color;
		}

		public void SetSignalColor(Color color)
		{
			_ascanBController.SignalColor = color;
			_ascanCController.SignalColor = color;
			_ascanDController.SignalColor = color;
		}

		public void SetRuleColor(Color color)
		{
			_ascanBController.RuleColor = color;
			_ascanCController.RuleColor = color;
			_ascanDController.RuleColor = color;
		}

		public void SetCursorColor(Color color)
		{
			_ascanBController.CursorColor = color;
			_ascanCController.CursorColor = color;
			_ascanDController.CursorColor = color;
		}

		public void SetTgcSlopeColor(Color color)
		{
			_ascanBController.TgcSlopeColor = color;
			_ascanCController.TgcSlopeColor = color;
			_ascanDController.TgcSlopeColor = color;
		}

		public void SetRuleVisible(bool left, bool right, bool top, bool bottom)
		{
			_ascanBController.LeftRuleVisible = left;
			_ascanCController.LeftRuleVisible = left;
			_ascanDController.LeftRuleVisible = left;

			_ascanBController.RightRuleVisible = right;
			_ascanCController.RightRuleVisible = right;
			_ascanDController.RightRuleVisible = right;

			_ascanBController.TopRuleVisible = top;
			_ascanCController.TopRuleVisible = top;
			_ascanDController.TopRuleVisible = top;

			_ascanBController.BottomRuleVisible = bottom;
			_ascanCController.BottomRuleVisible = bottom;
			_ascanDController.BottomRuleVisible = bottom;
		}

		public void SetHorizontalTickSpaceMinimum(int space)
		{
			_ascanBController.HorizontalTickSpaceMinimum = space;
			_ascanCController.HorizontalTickSpaceMinimum = space;
			_ascanDController.HorizontalTickSpaceMinimum = space;
		}

		public void SetTgcSlopeVisible(bool b)
		{
			// The C child never shows the TGC slope, whatever b is, and it gets no TGC start,
			// delay or speed below.
			_ascanCController.IsTgcSlopeVisible = false;
			_ascanBController.IsTgcSlopeVisible = b;
			_ascanDController.IsTgcSlopeVisible = b;
		}

		public void SetTgcStartValue(int startValue)
		{
			_ascanBController.TgcStartValue = startValue;
			_ascanDController.TgcStartValue = startValue;
		}

		public void SetTgcStartDelay(float delay)
		{
			_ascanBController.TgcStartDelay = delay;
			_ascanDController.TgcStartDelay = delay;
		}

		public void SetTgcSpeed(float speed)
		{
			_ascanBController.TgcSpeed = speed;
			_ascanDController.TgcSpeed = speed;
		}

		public void SetAscanSize(AscanSize ascanSize)
		{
			// B and D take the Z axis, C the Y axis; e.g. DimZ 512, OriginZ 0 and SizeZ 50 give B
			// and D 512 samples, offset 0 and length 50.
			_ascanBController.SignalLength_smp = ascanSize.DimZ;
			_ascanBController.SignalOffset_unit = ascanSize.OriginZ;
			_ascanBController.SignalLength_unit = ascanSize.SizeZ;

			_ascanCController.SignalLength_smp = ascanSize.DimY;
			_ascanCController.SignalOffset_unit = ascanSize.OriginY;
			_ascanCController.SignalLength_unit = ascanSize.SizeY;

			_ascanDController.SignalLength_smp = ascanSize.DimZ;
			_ascanDController.SignalOffset_unit = ascanSize.OriginZ;
			_ascanDController.SignalLength_unit = ascanSize.SizeZ;

			// Any exception from these calls is discarded; if B's Update throws, C and D are not
			// updated.
			try
			{
				_ascanBController.Update();
				_ascanCController.Update();
				_ascanDController.Update();
			}
			catch { }
		}

		public void ResetData()
		{
			// Clears samples on all three children, whichever is active.
			_ascanBController.SignalData = null;
			_ascanCController.SignalData = null;
			_ascanDController.SignalData = null;
		}

		public void SetAscanB(Int16[] data)
		{
			_ascanBController.SignalData = data;
		}

		public void SetAscanC(Int16[] data)
		{
			_ascanCController.SignalData = data;
		}

		public void SetAscanD(Int16[] data)
		{
			_ascanDController.SignalData = data;
		}

		/// <summary>
		/// Only the active child gets the gain; the others receive it when they become active,
		/// through UpdateParameters.
		/// </summary>
		protected void UpdateGain()
		{
			if(_activeController != null) _activeController.SoftwareGain = _gain;
		}

		public void SetGain(int gain)
		{
			_gain = gain;
			UpdateGain();
		}

		protected void UpdateFilling()
		{
			_activeController?.SetSignalFilling(_isFilled, _fillOpacity);
		}

		public void SetSignalFilling(bool isFilled, int fillOpacity)
		{
			_isFilled = isFilled;
			_fillOpacity = fillOpacity;
			UpdateFilling();
		}

		protected void UpdateParameters()
		{
			UpdateGain();
			UpdateFilling();
		}

		protected void UpdateViewModel()
		{
			// Publishes the selected child's view model only when _showAscan is true; None or
			// hidden gives null, which makes WidthAscan 0.
			switch (_view)
			{
				case ViewEnum.B:
					_viewModel.AscanControlVM = _showAscan ? _ascanBController.ViewModel : null;
					break;
				case ViewEnum.C:
					_viewModel.AscanControlVM = _showAscan ? _ascanCController.ViewModel : null;
					break;
				case ViewEnum.D:
					_viewModel.AscanControlVM = _showAscan ? _ascanDController.ViewModel : null;
					break;
				default:
					_viewModel.AscanControlVM = null;
					break;
			}

			UpdateMargin();
		}

		protected void CreateActiveControl()
		{
			// Mirrors UpdateViewModel, so the active child is the one whose view model is
			// published.
			switch (_view)
			{
				case ViewEnum.B:
					_activeController = _showAscan ? _ascanBController : null;
					break;
				case ViewEnum.C:
					_activeController = _showAscan ? _ascanCController : null;
					break;
				case ViewEnum.D:
					_activeController = _showAscan ? _ascanDController : null;
					break;
				default:
					_activeController = null;
					break;
			}
		}

		/// <summary>
		/// Publishes first, then picks the active child, then pushes the stored gain and filling to
		/// it, so a child that was inactive when SetGain ran still gets the current gain.
		/// </summary>
		public void SetB()
		{
			_view = ViewEnum.B;
			UpdateViewModel();
			CreateActiveControl();
			UpdateParameters();
		}

		public void SetC()
		{
			_view = ViewEnum.C;
			UpdateViewModel();
			CreateActiveControl();
			UpdateParameters();
		}

		public void SetD()
		{
			_view = ViewEnum.D;
			UpdateViewModel();
			CreateActiveControl();
			UpdateParameters();
		}

		public void SetNone()
		{
			_view = ViewEnum.None;
			UpdateViewModel();
			CreateActiveControl();
			UpdateParameters();
		}

		/// <summary>
		/// Hiding clears the published view model and the active child but keeps _view, so showing
		/// again restores the same child.
		/// </summary>
		public void ShowAscan(bool showAscan)
		{
			_showAscan = showAscan;
			UpdateViewModel();
			CreateActiveControl();
			UpdateParameters();
		}

		public void SetMarginB(double margin)
		{
			_marginB = margin;
			UpdateMargin();
		}

		public void SetMarginC(double margin)
		{
			_marginC = margin;
			UpdateMargin();
		}

		public void SetMarginD(double margin)
		{
			_marginD = margin;
			UpdateMargin();
		}

		/// <summary>
		/// E.g. with view C and _marginC 12, HeightMargin becomes 12; with None it is 0, whatever
		/// margins are stored.
		/// </summary>
		protected void UpdateMargin()
		{
			switch (_view)
			{
				case ViewEnum.B:
					_viewModel.HeightMargin = _marginB;
					break;
				case ViewEnum.C:
					_viewModel.HeightMargin = _marginC;
					break;
				case ViewEnum.D:
					_viewModel.HeightMargin = _marginD;
					break;
				default:
					_viewModel.HeightMargin = 0;
					break;
			}
		}

		/// <summary>
		/// Zoom calls go straight to the named child, whether or not it is active.
		/// </summary>
		public void SetZoomB(float zoomFactor, float scroll)
		{
			_ascanBController.SetZoom(zoomFactor, scroll);
		}

		public void SetZoomB(float scroll)
		{
			_ascanBController.SetZoom(scroll);
		}

		public void SetZoomC(float zoomFactor, float scroll)
		{
			_ascanCController.SetZoom(zoomFactor, scroll);
		}

		public void SetZoomC(float scroll)
		{
			_ascanCController.SetZoom(scroll);
		}

		public void SetZoomD(float zoomFactor, float scroll)
		{
			_ascanDController.SetZoom(zoomFactor, scroll);
		}

		public void SetZoomD(float scroll)
		{
			_ascanDController.SetZoom(scroll);
		}

		/// <summary>
		/// Write-only; each sets the cursor of its own child directly.
		/// </summary>
		public double BCursorPosition { set { _ascanBController.CursorPosition = value; } }
		public double CCursorPosition { set { _ascanCController.CursorPosition = value; } }
		public double DCursorPosition { set { _ascanDController.CursorPosition = value; } }
	}
}
