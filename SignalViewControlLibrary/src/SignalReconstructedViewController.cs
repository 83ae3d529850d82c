/*
 * Drives a vertical signal view (IsVertical true) that adds a TGC slope layer and a cursor showing
 * only a horizontal line. The zoom controller is kept in its own field with zoom switched off, and
 * the base _ZoomController stays null. As a result, the base RegisterLayersEvents subscribes to no
 * zoom events and the area layer's selection is ignored. The zoom changes only when the host calls
 * SetZoom, which moves the Y axis. FixZoom and FixMouseCommand do nothing, so Update leaves the
 * zoom as it is.
 */
using DataViewControlLayering;
using DataViewControlLayering.Zoom;
using DataViewControlsDrawingLayers;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace SignalViewControlLibrary
{
	public class SignalReconstructedViewController : SignalViewBaseController
	{
		#region Some declarations
		protected SignalTgcSlopeVerticalLayer _TgcSlopeLayer;
		protected CrossCursorLayer _CursorLayer;

		/// <summary>
		/// This is not assigned to _ZoomController. Through the null-conditional call in
		/// AreaLayer_ZoomAreaSelectedEvent, a selected zoom area therefore has no effect.
		/// </summary>
		protected ZoomController _silentZoomController;
		#endregion Some declarations

		#region Constructors

		public SignalReconstructedViewController()
			: base(IsVertical: true)
		{
		}

		protected override List<ViewControlLayer> InitLayers()
		{
			this.InitCommonLayers();

			// Create other layers
			_TgcSlopeLayer = new SignalTgcSlopeVerticalLayer();
			// The area layer created by InitCommonLayers is left out of this list. The cursor
			// draws only its horizontal line, placed by CursorPosition.
			_CursorLayer = new CrossCursorLayer()
			{ IsVerticalLineVisible = false, IsHorizontalLineVisible = true, IsLabelsVisible = false };

			// Put all layers into a list in correct order of their use
			var Result = new List<ViewControlLayer>()
				{
				_GridLayer,
				_DataRenderLayer,
				_RulesLayer,
				_TgcSlopeLayer,
				_CursorLayer,
				_MouseLayer
				 };
			return Result;
		}

		protected override void InitZoom()
		{
			_silentZoomController = new ZoomController(new ZoomActiveYPassiveXHelper());
			_silentZoomController.SetViewDescriptor(_Descriptor);
			_silentZoomController.IsZoomOn = false;
		}

		#endregion Constructors

		protected override void FixZoom()
		{
		}

		protected override void FixMouseCommand()
		{
		}

		#region public properties

		/// <summary>
		/// Both overloads act on Y, which is the position axis in a vertical view.
		/// </summary>
		public void SetZoom(float zoomFactor, float scroll)
		{
			_silentZoomController.SetZoomY(zoomFactor, scroll);
		}

		public void SetZoom(float scroll)
		{
			_silentZoomController.MoveZoomY(scroll);
		}

		public Color CursorColor
		{
			set
			{
				_CursorLayer.CursorColor = value;
			}
		}

		public int CursorThickness
		{
			set
			{
				_CursorLayer.LineThickness = (double)value;
			}
		}

		public double CursorPosition
		{
			set
			{
				// X is fixed at 0 because only the Y of the horizontal line is drawn.
				_CursorLayer.Position = new Point(0, value);
			}
		}

		public int HorizontalTickSpaceMinimum
		{
			set
			{
				_GridLayer.HorizotalSpaceMinimum = value;
			}
		}

		public void SetSignalFilling(bool isFilled, int fillOpacity)
		{
			_DataRenderLayer.SetChartFillig(isFilled, fillOpacity);
		}

		public Color TgcSlopeColor
		{
			set
			{
				_TgcSlopeLayer.TgcColor = value;
			}
		}

		public bool IsTgcSlopeVisible
		{
			set
			{
				_TgcSlopeLayer.IsVisible = value;
			}
		}

		public int TgcStartValue
		{
			set
			{
				_TgcSlopeLayer.StartValue = value;
			}
		}

		public float TgcStartDelay
		{
			set
			{
				_TgcSlopeLayer.StartDelay = value;
			}
		}

		public float TgcSpeed
		{
			set
			{
				_TgcSlopeLayer.Speed = value;
			}
		}
		#endregion public properties
	}
}
