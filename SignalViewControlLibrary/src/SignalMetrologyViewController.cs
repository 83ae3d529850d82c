/*
 * Drives a horizontal signal view that adds analysis gates and a metrology gate on top of the
 * common layers built by the base controller. The base FinishInit runs InitDescriptor, InitZoom
 * and RegisterLayersEvents in that order, so the zoom controller created here exists before its
 * events are hooked. Zoom, gate and selection changes from the layers are relayed outward through
 * this controller's events. Which layer receives left-button mouse commands depends on whether a
 * gate is selected, and it is re-chosen on every selection change. Setters forward values straight
 * to the gate layers and the zoom controller.
 */
using DataViewControlLayering;
using DataViewControlLayering.Zoom;
using DataViewControlsDrawingLayers;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace SignalViewControlLibrary
{
	/// <summary>
	/// Passes IsVertical false, so the base builds horizontal viewports with position on X and
	/// amplitude on Y.
	/// </summary>
	public class SignalMetrologyViewController : SignalViewBaseController
	{
		#region Some declarations

		protected SignalAnalysisGatesLayer _AGatesLayer;
		protected SignalMetrologyGateLayer _MGatesLayer;
		#endregion Some declarations

		#region Events

		public event Action ResetZoomEvent;
		/// <summary>
		/// Fires when the zoom of the control changes.
		/// Float values represent zoomFactorX and scrollX.
		/// </summary>
		public event Action<float, float> ZoomChangedEvent;
		public event Action<float> ZoomMovedEvent;
		public event Action<Viewport> NewZoomEvent;
		public event Action<int, LevelGate> GateChangedEvent;
		public event Action<int> SelectedGateChangedEvent;

		#endregion Events

		#region Constructors

		public SignalMetrologyViewController()
			: base(IsVertical: false)
		{
		}

		/// <summary>
		/// InitCommonLayers must run first because the list reads the grid, renderer, rules, area
		/// and mouse fields it creates; otherwise those entries would be null.
		/// </summary>
		protected override List<ViewControlLayer> InitLayers()
		{
			this.InitCommonLayers();

			// Create other layers
			_AGatesLayer = new SignalAnalysisGatesLayer();
			_MGatesLayer = new SignalMetrologyGateLayer();

			// Put all layers into a list in correct order of their use
			var Result = new List<ViewControlLayer>()
				{
				_GridLayer,
				_DataRenderLayer,
				_RulesLayer,
				_MGatesLayer,
				_AGatesLayer,
				_AreaLayer,
				_MouseLayer
				};
			return Result;
		}

		protected override void InitZoom()
		{
			// The controller is stored in the base _ZoomController field, so the base
			// RegisterLayersEvents subscribes to it and hands it to SetZoomController.
			// SetViewDescriptor needs _Descriptor, which InitDescriptor has already created at
			// this point.
			_ZoomController = new SignalZoomController(new SignalHorizontalZoomHelper());
			_ZoomController.SetViewDescriptor(_Descriptor);
			_ZoomController.IsZoomOn = true;
		}

		protected override void ZoomController_ZoomChangedEvent(float zoomFactorX, float zoomFactorY, float scrollX, float scrollY)
		{
			// The base call records scrollX in _scrollX before outside listeners run; the Y factor
			// and Y scroll are dropped from the public event.
			base.ZoomController_ZoomChangedEvent(zoomFactorX, zoomFactorY, scrollX, scrollY);
			ZoomChangedEvent?.Invoke(zoomFactorX, scrollX);
		}

		protected override void ZoomController_ZoomMovedEvent(float scrollX, float scrollY)
		{
			base.ZoomController_ZoomMovedEvent(scrollX, scrollY);
			ZoomMovedEvent?.Invoke(scrollX);
		}

		protected override void AreaLayer_ZoomAreaSelectedEvent(Viewport vp)
		{
			base.AreaLayer_ZoomAreaSelectedEvent(vp);
			NewZoomEvent?.Invoke(vp);
		}

		#endregion Constructors

		/// <summary>
		/// Mouse move and right double-click always go to the gates layer. The left-button commands
		/// are chosen by FixMouseCommand, which the base call at the end invokes after these
		/// handlers are in place.
		/// </summary>
		protected override void RegisterLayersEvents()
		{
			_AGatesLayer.CursorChanged += AGatesLayer_CursorChanged;
			_AGatesLayer.GateChangedEvent += AGatesLayer_GateChangedEvent;
			_AGatesLayer.SelectedGateChangedEvent += AGatesLayer_SelectedGateChangedEvent;
			_AGatesLayer.DoubleClickOutsideEvent += AGatesLayer_DoubleClickOutsideEvent;
			_MouseLayer.MouseMoveCommand = _AGatesLayer.MouseMoveCommand;
			_MouseLayer.MouseDoubleClickRightCommand = _AGatesLayer.MouseDoubleClickRightCommand;

			_AreaLayer.ZoomResetEvent += AreaLayer_ZoomResetEvent;
			base.RegisterLayersEvents();
		}

		private void AGatesLayer_CursorChanged(System.Windows.Input.Cursor obj)
		{
			_ViewModel.CurrentCursor = obj;
		}

		private void AGatesLayer_GateChangedEvent(int i, LevelGate obj)
		{
			GateChangedEvent?.Invoke(i, obj);
		}

		private void AGatesLayer_SelectedGateChangedEvent(int i)
		{
			// The event is raised before the commands are re-chosen, so listeners run while the
			// old routing is still active.
			SelectedGateChangedEvent?.Invoke(i);
			FixMouseCommand();
		}

		/// <summary>
		/// A double-click outside every gate acts like the area layer's reset: the view zooms to
		/// full size and ResetZoomEvent fires.
		/// </summary>
		private void AGatesLayer_DoubleClickOutsideEvent()
		{
			_ZoomController.ZoomToFullSize();
			ResetZoomEvent?.Invoke();
		}

		private void AreaLayer_ZoomResetEvent()
		{
			_ZoomController.ZoomToFullSize();
			ResetZoomEvent?.Invoke();
		}

		/// <summary>
		/// With a gate selected, left press, drag and release go to the gates layer so the gate can
		/// be edited. Otherwise they go to the area layer, which draws zoom rectangles, and the
		/// left double-click goes to the gates layer.
		/// </summary>
		protected override void FixMouseCommand()
		{
			if (_AGatesLayer.IsAnySelected())
			{
				_MouseLayer.MouseDownLeftCommand = _AGatesLayer.MouseDownLeftCommand;
				_MouseLayer.MouseUpLeftCommand = _AGatesLayer.MouseUpLeftCommand;
				_MouseLayer.MouseMovePressedLeftButtonCommand = _AGatesLayer.MouseMovePressedLeftCommand;
			}
			else
			{
				_MouseLayer.MouseDownLeftCommand = _AreaLayer.MouseDownLeftCommand;
				_MouseLayer.MouseUpLeftCommand = _AreaLayer.MouseUpLeftCommand;
				_MouseLayer.MouseMovePressedLeftButtonCommand = _AreaLayer.MouseMovePressedLeftCommand;
				_MouseLayer.MouseDoubleClickLeftCommand = _AGatesLayer.MouseDoubleClickLeftCommand;
			}
		}

		#region IDisposable

		/// <summary>
		/// Handlers are removed before the layer is disposed so a late event cannot reach this
		/// controller. The base Dispose then releases the grid and mouse layers and unhooks the
		/// area event.
		/// </summary>
		public override void Dispose()
		{
			if (_AGatesLayer != null)
			{
				_AGatesLayer.CursorChanged -= AGatesLayer_CursorChanged;
				_AGatesLayer.GateChangedEvent -= AGatesLayer_GateChangedEvent;
				_AGatesLayer.SelectedGateChangedEvent -= AGatesLayer_SelectedGateChangedEvent;
				_AGatesLayer.DoubleClickOutsideEvent -= AGatesLayer_DoubleClickOutsideEvent;
				_AGatesLayer.Dispose();
			}
			_MGatesLayer?.Dispose();

			base.Dispose();
		}
		#endregion

		/// <summary>
		/// Update calls this after refreshing the descriptor, so every successful Update resets the
		/// view to full size.
		/// </summary>
		protected override void FixZoom()
		{
			_ZoomController.ZoomToFullSize();
		}

		#region Public properties

		public float MaxZoomFactor
		{
			set
			{
				_ZoomController.MaxZoomFactor = value;
			}
		}

		public void SetInitZoom()
		{
			_ZoomController.SetInitZoom();
		}

		/// <summary>
		/// This overload sets both factor and scroll on X. The single-value overload only moves the
		/// scroll. The Viewport overload applies a whole rectangle.
		/// </summary>
		public void SetZoom(float zoomFactor, float scroll)
		{
			_ZoomController.SetZoomX(zoomFactor, scroll);
		}

		public void SetZoom(float scroll)
		{
			_ZoomController.MoveZoomX(scroll);
		}

		public void SetZoom(Viewport vp)
		{
			_ZoomController.ChangeZoom(vp);
		}

		public List<LevelGateExt> AGates
		{
			set
			{
				_AGatesLayer.Gates = value;
			}
		}

		public int SelectedAGate
		{
			set
			{
				// The commands are re-chosen here as well, so selecting a gate from code leaves
				// the mouse routing consistent with the new selection.
				_AGatesLayer.SelectGate(value);
				FixMouseCommand();
			}
		}

		public void UpdateAGateMarker(int id, Point? marker)
		{
			_AGatesLayer.UpdateGateMarker(id, marker);
		}

		public System.Windows.Media.Color MGateColor
		{
			set
			{
				_MGatesLayer.GateColor = value;
			}
		}

		public MetrologyGate MGate
		{
			set
			{
				_MGatesLayer.Gate = value;
			}
		}

		public string GainInfo
		{
			set
			{
				_MGatesLayer.GainInfo = value;
			}
		}

		public bool? Validity
		{
			set
			{
				_MGatesLayer.Validity = value;
			}
		}

		#endregion Public properties




	}
}
