/*
 * Builds the signal view's layer stack, with grid, data, rules, TGC slope, gates, zoom area,
 * cursor and mouse, and connects the gates layer to outside callers. Gate edits, selection changes
 * and zoom changes are passed on through this controller's own events, and the zoom events carry
 * only their X values. The left-button press, drag and release commands go to the gates layer
 * while a gate is selected and to the zoom area layer otherwise. FixMouseCommand and
 * FixCursorLayer must therefore run after every selection change.
 */
namespace SignalViewControlLibrary
{
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

using DataViewControlLayering;
using DataViewControlLayering.Zoom;
using DataViewControlsDrawingLayers;

/// <summary>
/// viw controller appropriate to the SignalAnalysis -> SignalView.
/// It is based of the basic SignalViewBaseController and contains also layers:
/// -rule db layer and tgc slope layer
/// -gates layer. It is an interactive gates diapasons
/// -cursor layer
/// 
/// here is also the callbacks for external usage
/// </summary>
public class SignalAnalysisViewController: SignalViewBaseController
{
	/// <summary>
	/// Raised after a double-click outside any gate has reset the zoom to its initial state.
	/// </summary>
	public event Action ResetZoomEvent;
	public event Action<float, float> ZoomChangedEvent;
	public event Action<float> ZoomMovedEvent;
	public event Action<Viewport> NewZoomEvent;

	public event Action<int, LevelGate> GateChangedEvent;
	public event Action<int> SelectedGateChangedEvent;

	protected SignalRuleDbLayer _RuleDbLayer;
	protected SignalTgcSlopeHorizontalLayer _TgcSlopeLayer;
	protected SignalAnalysisGatesLayer _GatesLayer;
	protected CrossCursorLayer _CursorLayer;

	// constructor
	public SignalAnalysisViewController() : base(false)
	{
	}

	// layers
	protected override List<ViewControlLayer> InitLayers()
	{
		InitCommonLayers();

		_RuleDbLayer = new SignalRuleDbLayer();

		_TgcSlopeLayer = new SignalTgcSlopeHorizontalLayer();

		_GatesLayer = new SignalAnalysisGatesLayer();

		_CursorLayer = new CrossCursorLayer();
		_CursorLayer.IsVerticalLineVisible = true;
		_CursorLayer.IsHorizontalLineVisible = false;
		_CursorLayer.IsLabelsVisible = false;

		// Runs before any gates are set, when IsAnySelected returns false, so the cursor starts
		// with the thin 0.8 line.
		FixCursorLayer();

		return new List<ViewControlLayer>()
		{
			_GridLayer,
			_DataRenderLayer,
			_RulesLayer,
			_RuleDbLayer,
			_TgcSlopeLayer,
			_GatesLayer,

			_AreaLayer,
			_CursorLayer,
			_MouseLayer
		};
	}

	// zoom
	protected override void InitZoom()
	{
		// Zooming is horizontal only; the public SetZoom overloads and forwarded events deal with
		// the X axis alone.
		_ZoomController = new SignalZoomController(new SignalHorizontalZoomHelper());
		_ZoomController.SetViewDescriptor(_Descriptor);

		_ZoomController.IsZoomOn = true;
	}

	protected override void ZoomController_ZoomChangedEvent(float zoomFactorX, float zoomFactorY, float scrollX, float scrollY)
	{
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

	// events
	protected override void RegisterLayersEvents()
	{
		_GatesLayer.CursorChanged += new Action<Cursor>(GatesLayer_CursorChanged);
		_GatesLayer.GateChangedEvent += new Action<int, LevelGateExt>(GatesLayer_GateChangedEvent);
		_GatesLayer.SelectedGateChangedEvent += new Action<int>(GatesLayer_SelectedGateChangedEvent);
		_GatesLayer.DoubleClickOutsideEvent += new Action(GatesLayer_DoubleClickOutsideEvent);

		// Mouse move and both double-click commands always go to the gates layer. The left-button
		// press, drag and release commands are assigned by FixMouseCommand.
		_MouseLayer.MouseMoveCommand = _GatesLayer.MouseMoveCommand;
		_MouseLayer.MouseDoubleClickLeftCommand = _GatesLayer.MouseDoubleClickLeftCommand;
		_MouseLayer.MouseDoubleClickRightCommand = _GatesLayer.MouseDoubleClickRightCommand;

		base.RegisterLayersEvents();
	}

	private void GatesLayer_CursorChanged(Cursor obj)
	{
		_ViewModel.CurrentCursor = obj;
	}

	private void GatesLayer_GateChangedEvent(int i, LevelGate obj)
	{
		GateChangedEvent?.Invoke(i, obj);
	}

	private void GatesLayer_SelectedGateChangedEvent(int i)
	{
		// The cursor thickness and left-button routing depend on whether a gate is selected, so
		// both are refreshed after the selection changes.
		SelectedGateChangedEvent?.Invoke(i);
		FixCursorLayer();
		FixMouseCommand();
	}

	private void GatesLayer_DoubleClickOutsideEvent()
	{
		SetInitZoom();
		ResetZoomEvent?.Invoke();
	}

	protected void FixCursorLayer()
	{
		// The line is thicker while a gate is selected, matching the active gate's line thickness.
		_CursorLayer.LineThickness = _GatesLayer.IsAnySelected() ? 1.5 : 0.8;
	}

	protected override void FixMouseCommand()
	{
		// With a gate selected, a left drag edits gates; with none, it selects a zoom area.
		if (_GatesLayer.IsAnySelected())
		{
			_MouseLayer.MouseDownLeftCommand = _GatesLayer.MouseDownLeftCommand;
			_MouseLayer.MouseUpLeftCommand = _GatesLayer.MouseUpLeftCommand;
			_MouseLayer.MouseMovePressedLeftButtonCommand = _GatesLayer.MouseMovePressedLeftCommand;
		}
		else
		{
			_MouseLayer.MouseDownLeftCommand = _AreaLayer.MouseDownLeftCommand;
			_MouseLayer.MouseUpLeftCommand = _AreaLayer.MouseUpLeftCommand;
			_MouseLayer.MouseMovePressedLeftButtonCommand = _AreaLayer.MouseMovePressedLeftCommand;
		}

	}

	// dispose
	public override void Dispose()
	{
		if (_GatesLayer != null)
		{

			// New delegates for the same target and method compare equal, so these lines remove
			// the handlers added in RegisterLayersEvents.
			_GatesLayer.CursorChanged -= new Action<Cursor>(GatesLayer_CursorChanged);
			_GatesLayer.GateChangedEvent -= new Action<int, LevelGateExt>(GatesLayer_GateChangedEvent);
			_GatesLayer.SelectedGateChangedEvent -= new Action<int>(GatesLayer_SelectedGateChangedEvent);
			_GatesLayer.DoubleClickOutsideEvent -= new Action(GatesLayer_DoubleClickOutsideEvent);

			_GatesLayer.Dispose();
		}

		base.Dispose();
	}
	// external functions

	public Color TgcRuleColor { set { _RuleDbLayer.RulesColor = value; } }
	public int TgcRuleMinValue { set { _RuleDbLayer.MaxValue = value; } }
	public int TgcRuleMaxValue { set { _RuleDbLayer.MinValue = value; } }

	public Color TgcSlopeColor { set { _TgcSlopeLayer.TgcColor = value; } }
	public bool IsTgcSlopeVisible { set { _TgcSlopeLayer.IsVisible = value; } }
	public int TgcStartValue { set { _TgcSlopeLayer.StartValue = value; } }
	public int TgcStartDelay { set { _TgcSlopeLayer.StartDelay = value; } }
	public float TgcSpeed { set { _TgcSlopeLayer.Speed = value; } }


	// external interface (SignalZoom and Gates)
	protected override void FixZoom()
	{
		SetInitZoom();
	}

	public float MaxZoomFactor
	{
		set
		{
			_ZoomController.MaxZoomFactor = value;
		}
	}

	public float InitZoomFactor
	{
		set
		{
			_ZoomController.InitZoomFactorX = value;
		}
	}

	public void SetInitZoom()
	{
		_ZoomController.SetInitZoom();
	}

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

	/// <summary>
	/// The gates layer clones the list, so this setter does not share gate objects with the caller.
	/// </summary>
	public List<LevelGateExt> Gates { set { _GatesLayer.Gates = value; } }
	public int SelectedGate
	{
		set
		{
			// Selection from outside the view needs the same cursor and mouse-routing refresh as a
			// double-click selection.
			_GatesLayer.SelectGate(value);
			FixCursorLayer();
			FixMouseCommand();
		}
	}

	public void UpdateGateMarker(int id, Point? marker)
	{
		_GatesLayer.UpdateGateMarker(id, marker);
	}

	public Color CursorColor { set { _CursorLayer.CursorColor = value; } }
	/// <summary>
	/// Only X is used, since the cursor layer shows just its vertical line.
	/// </summary>
	public double CursorPosition { set { _CursorLayer.Position = new System.Windows.Point(value, 0);} }
}


}
