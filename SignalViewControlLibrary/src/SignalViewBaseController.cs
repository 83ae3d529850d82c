/*
 * Base for the signal view controllers. It builds the common layers (grid, 1D renderer, inner
 * rules, zoom area, mouse catcher), the view model and the view descriptor. FinishInit runs
 * InitDescriptor, InitZoom and RegisterLayersEvents in that order, so subclasses can rely on the
 * descriptor when creating zoom. The host must set SignalLength_smp, SignalLength_unit, IsPositive
 * and MaxAmplitude, then call Update, which checks lengths, allocates the sample buffer, sets the
 * initial viewport and data size, and calls FixZoom. SignalData is ignored until Update has
 * allocated the buffer; afterwards it converts each sample block into the unsigned buffer and
 * passes it to the renderer.
 */
using System;
using System.Windows;
using System.Windows.Media;
using DataViewControlLayering;
using DataViewControlLayering.Zoom;
using WPFShared;
using Rules;
using DataViewControlsDrawingLayers;
using DataViewControlsRenderingLayers1d;

namespace SignalViewControlLibrary
{
	public abstract class SignalViewBaseController : VisualisationControlBase.ZoomSupporting1DController
	{
		#region Some declarations
		protected bool _IsVertical;

		protected SignalGridLayer _GridLayer;

		protected Single1DDataRendererLayer _DataRenderLayer;

		protected InsideRulesLayer _RulesLayer;

		protected SignalZoomAreaLayer _AreaLayer;

		protected SignalViewViewModel _ViewModel;

		protected ViewDescriptor _Descriptor;

		protected SignalZoomController _ZoomController;

		/// <summary>
		/// Both zoom handlers overwrite this, so it always holds the last X scroll reported by
		/// either event.
		/// </summary>
		protected float _scrollX;
		#endregion Some declarations

		#region data for processing

		/// <summary>
		/// The int.MinValue start values make Update throw until both lengths are set.
		/// </summary>
		protected int _dataLength_smp = int.MinValue;
		protected double _dataLength_unit = int.MinValue;
		protected bool _IsPositive;
		protected short _MaxAmpValue;
		protected double _dataOffset_unit;

		protected ushort[] _buffer;
		#endregion data for processing

		#region Control stuff

		#region Constructors

		public SignalViewBaseController(bool IsVertical)
		{
			_IsVertical = IsVertical;
			// The default amplitude is 2^8 = 256.
			_MaxAmpValue = (short)Math.Pow(2, 8);
		}
		#endregion Constructors

		protected void InitCommonLayers()
		{
			// The renderer is stored both in the inherited _RendererLayer and in the typed field
			// used by the setters below.
			_RendererLayer = _DataRenderLayer = new Single1DDataRendererLayer();
			_DataRenderLayer.OnRendererStarted += base._DataRenderLayer_OnRendererStarted;
			_DataRenderLayer.IsVertical = _IsVertical;
			_GridLayer = new SignalGridLayer();
			_RulesLayer = new InsideRulesLayer();
			_AreaLayer = new SignalZoomAreaLayer();

			_MouseLayer = new MouseCatchingLayer();
		}

		#region Inherited abstract methods

		protected override void InitializeRenderers(string controllerName)
		{
			_DataRenderLayer.Initialize(controllerName);
		}

		protected override VisualisationControlBase.VisualisationControlBaseVM InitViewModel()
		{
			_ViewModel = new SignalViewViewModel();
			_ViewModel.SetSizeOnLoadedCommand = this.SetSizeOnLoadedCommand;
			_ViewModel.SizeChangedCommand = this.SizeChangedCommand;
			return _ViewModel;
		}

		/// <summary>
		/// InitZoom reads _Descriptor, and RegisterLayersEvents needs the zoom controller that
		/// InitZoom creates, so the order cannot change.
		/// </summary>
		protected override void FinishInit()
		{
			InitDescriptor();
			InitZoom();
			RegisterLayersEvents();
		}

		#endregion Inherited abstract methods

		#region Initialisation methods

		protected void InitDescriptor()
		{
			ViewDescriptor = _Descriptor = new ViewDescriptor();
		}

		protected abstract void InitZoom();

		#endregion Initialisation methods

		#region Events registration

		protected virtual void ZoomController_ZoomChangedEvent(float zoomFactorX, float zoomFactorY, float scrollX, float scrollY)
		{
			_scrollX = scrollX;
		}

		protected virtual void ZoomController_ZoomMovedEvent(float scrollX, float scrollY)
		{
			_scrollX = scrollX;
		}

		/// <summary>
		/// A null _ZoomController skips zoom subscription entirely. FixMouseCommand runs last, so
		/// subclasses hook their own layers before calling this base method.
		/// </summary>
		protected virtual void RegisterLayersEvents()
		{
			if (_ZoomController != null)
			{
				_ZoomController.ZoomChangedEvent += ZoomController_ZoomChangedEvent;
				_ZoomController.ZoomMovedEvent += ZoomController_ZoomMovedEvent;
				SetZoomController(_ZoomController);
			}
			_AreaLayer.ZoomAreaSelectedEvent += AreaLayer_ZoomAreaSelectedEvent;
			FixMouseCommand();
		}

		protected abstract void FixMouseCommand();
		protected abstract void FixZoom();

		protected virtual void AreaLayer_ZoomAreaSelectedEvent(Viewport vp)
		{
			_ZoomController?.ChangeZoom(vp);
		}
		#endregion Events registration

		#region Resourse disposing

		/// <summary>
		/// Unhooks only the area-selection handler added in RegisterLayersEvents.
		/// </summary>
		public override void Dispose()
		{
			_GridLayer?.Dispose();
			#region Watch!
			_MouseLayer?.Dispose();
			#endregion Watch!
			if (_AreaLayer != null)
			{
				_AreaLayer.ZoomAreaSelectedEvent -= AreaLayer_ZoomAreaSelectedEvent;
			}
			base.Dispose();
		}
		#endregion Resourse disposing

		#endregion Control stuff

		#region Public properties

		#region Colors

		public Color BackgroundColor
		{
			set
			{
				_ViewModel.BackColor = new SolidColorBrush(value);
			}
		}

		public Color GridColor
		{
			set
			{
				_GridLayer.GridColor = value;
			}
		}

		public Color SignalColor
		{
			set
			{
				_DataRenderLayer.SetChartColor(value);
			}
		}
		#endregion Colors

		#region Signal view
		public int SoftwareGain
		{
			set
			{
				_DataRenderLayer.SetSoftwareGain(value);
			}
		}

		public void SetSignalViewPort(int start, int length)
		{
			_DataRenderLayer.SetDataViewPort(start, length);
		}
		#endregion Signal view

		#region Rulers

		public virtual Color RuleColor
		{
			set
			{
				_RulesLayer.RulesColor = value;
			}
		}

		public bool LeftRuleVisible
		{
			set
			{
				_RulesLayer.LeftRuleVisible = value;
			}
		}

		public bool RightRuleVisible
		{
			set
			{
				_RulesLayer.RightRuleVisible = value;
			}
		}
		public bool TopRuleVisible
		{
			set
			{
				_RulesLayer.TopRuleVisible = value;
			}
		}
		public bool BottomRuleVisible
		{
			set
			{
				_RulesLayer.BottomRuleVisible = value;
			}
		}
		#endregion Rulers

		#region Signal data

		public bool IsPositive
		{
			set
			{
				_IsPositive = value;
			}
		}
		public short MaxAmplitude { set { _MaxAmpValue = value; } }

		public int SignalLength_smp { set { _dataLength_smp = value; } }
		public double SignalOffset_unit { set { _dataOffset_unit = value; } }
		public double SignalLength_unit { set { _dataLength_unit = value; } }
		#endregion Signal data

		#region Update

		public void Update()
		{
			// Fewer than two samples or a length below one unit throw. The buffer is reallocated
			// only when the sample count changes, so earlier data survives an Update with the same
			// count.
			if (_dataLength_smp < 2)
				throw new Exception("Signal sample count is too small or not initialized");
			if (_dataLength_unit < 1)
				throw new Exception("Signal length (mm) is too short");
			if (_buffer == null || _buffer.Length != _dataLength_smp)
				_buffer = new ushort[_dataLength_smp];

			// Vertical views put amplitude percent on X and position on Y. Horizontal views swap
			// them and put 100 % at the top. For example, a signed horizontal signal at offset 10
			// with length 50 gives TopLeft (10, 100) and BottomRight (60, −100).
			if (_IsVertical)
			{
				_Descriptor.InitViewport = new Viewport()
				{
					TopLeft = new Point(_MinValue_pc, _dataOffset_unit),
					BottomRight = new Point(_MaxValue_pc, _dataOffset_unit + _dataLength_unit)
				};
			}
			else
			{
				_Descriptor.InitViewport = new Viewport()
				{
					TopLeft = new Point(_dataOffset_unit, _MaxValue_pc),
					BottomRight = new Point(_dataOffset_unit + _dataLength_unit, _MinValue_pc)
				};
			}
			_Descriptor.IsImageTransponed = _IsVertical;
			// The data height doubles for signed signals: amplitude 256 gives 256 when positive
			// and 512 when signed.
			_Descriptor.DataSize = new Size(_dataLength_smp, _VisualDataMaxValue);
			_Descriptor.Refresh();

			FixZoom();
		}

		/// <summary>
		/// Signed signals span −100…100 percent, and positive ones span 0…100.
		/// </summary>
		protected float _MinValue_pc
		{
			get
			{
				return _IsPositive ? 0 : -100;
			}
		}
		protected float _MaxValue_pc
		{
			get
			{
				return 100;
			}
		}
		protected int _VisualDataMaxValue
		{
			get
			{
				return _MaxAmpValue * (_IsPositive ? 1 : 2);
			}
		}
		#endregion Update


		#region convert signal data and draw signal
		/// <summary>
		/// The copy is counted in bytes, so the count is samples × 2. The bits are reused as they
		/// are, so a negative short becomes a large ushort. Any length mismatch or null input
		/// zeroes the buffer instead.
		/// </summary>
		protected void SetDataPositive(short[] data)
		{
			if (data != null && data.Length==_buffer.Length && _buffer.Length==_dataLength_smp)
				Buffer.BlockCopy(data, 0, _buffer, 0, _dataLength_smp*2);
			else
				Array.Clear(_buffer, 0, _buffer.Length);
		}

		/// <summary>
		/// Signed samples are shifted up by the amplitude, so with 256 the range −256…255 maps to
		/// 0…511. Input longer than the buffer is accepted and its extra samples are ignored; null
		/// or shorter input zeroes the buffer.
		/// </summary>
		protected void SetDataNegPos(short[] data)
		{
			if (data != null && data.Length >= _buffer.Length)
				for (int i = 0; i < _buffer.Length; i++)
					_buffer[i] = (ushort)(data[i] + _MaxAmpValue);
			else
				Array.Clear(_buffer, 0, _buffer.Length);
		}

		public short[] SignalData
		{
			set
			{
				// Before Update has run, data is dropped without reaching the renderer.
				if (_buffer == null)
					return;

				if (_IsPositive)
					SetDataPositive(value);
				else
					SetDataNegPos(value);

				_DataRenderLayer.SetData(_buffer, 0);
			}
		}
		#endregion convert signal data and draw signal
		#endregion Public properties

	}
}
