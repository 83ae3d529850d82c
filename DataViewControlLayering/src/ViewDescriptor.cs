using GraphicTypes;
using System;
using System.Windows;

namespace DataViewControlLayering
{
	/// <summary>
	/// Central state for a view: viewports, bitmap size and data size. Internal events keep the two
	/// convertors in step before external listeners are told.
	/// </summary>
	public class ViewDescriptor : IViewDescriptor, IViewDescriptorMainControl
	{

		/// <summary>
		/// Constructor
		/// </summary>
		public ViewDescriptor()
		{
			// Helpers must exist before the internal events that write into them are wired.
			InitHelpers();
			InitInternalEvents();
		}

		/// <summary>
		/// Initialize helpers
		/// </summary>
		protected virtual void InitHelpers()
		{
			_Convertor = new ViewCoordinateConvertor();
			_SampleConvertor = new WorldSampleConvertor();
		}

		/// <summary>
		/// Initialize internal events
		/// </summary>
		protected virtual void InitInternalEvents()
		{
			_CurrentViewportChangedInternalEvent += Convertor_ViewportChanged;
			_BitmapSizeChangedInternalEvent += Convertor_BitmapSizeChanged;
			_InitViewportChangedInternalEvent += SampleConvertor_InitViewportChangedInternalEvent;
			_DataSizeChangedInternalEvent += SampleConvertor_DataSizeChangedInternal;
		}

		/// <summary>
		/// Raises bitmap size changed internal and external events
		/// </summary>
		protected void RiseBitmapSizeChangedEvents()
		{
			// Internal handlers run first, so external listeners already see an updated
			// PixelConvertor.
			_BitmapSizeChangedInternalEvent?.Invoke();
			BitmapSizeChanged?.Invoke();
		}

		/// <summary>
		/// Raises viewport changed internal and external events
		/// </summary>
		protected void RiseViewportChangedEvents()
		{
			_CurrentViewportChangedInternalEvent?.Invoke();
			ViewportChanged?.Invoke();
		}

		#region Viewport
		/// <summary>
		/// Event raised when bitmap size changed.
		/// </summary>
		public event Action BitmapSizeChanged;
		/// <summary>
		/// Event raised when initial viewport changed.
		/// </summary>
		public event Action InitViewportSet;
		/// <summary>
		/// Event raised when current viewport changed.
		/// </summary>
		public event Action ViewportChanged;
		/// <summary>
		/// Internal implementation of viewport changed event.
		/// </summary>
		protected event Action _InitViewportChangedInternalEvent;
		/// <summary>
		/// Internal implementation of current viewport changed event.
		/// </summary>
		protected event Action _CurrentViewportChangedInternalEvent;
		/// <summary>
		/// Internal implementation of bitmap size event.
		/// </summary>
		protected event Action _BitmapSizeChangedInternalEvent;

		private Viewport _InitViewport;
		private Viewport _CurrentViewport;
		private System.Windows.Size _BitmapSize;
		private ViewCoordinateConvertor _Convertor;

		/// <summary>
		/// Initial viewport. Can be mannually initialized.
		/// </summary>
		public Viewport InitViewport
		{
			get
			{
				return _InitViewport;
			}
			set
			{
				// Resetting the initial viewport also resets the current one.
				_CurrentViewport = _InitViewport = value;

				// Invoked without a null check, which relies on InitInternalEvents having
				// subscribed. An override that skips it throws here.
				_InitViewportChangedInternalEvent();
				RiseViewportChangedEvents();

				// Raised after the internal handlers, so listeners see updated convertors.
				InitViewportSet?.Invoke();
			}
		}

		/// <summary>
		/// Current viewport
		/// </summary>
		public Viewport CurrentViewport
		{
			get
			{
				return _CurrentViewport;
			}
			set
			{
				// Equal values are ignored, so repeated assignments raise no events.
				if (!_CurrentViewport.Equals(value))
				{
					_CurrentViewport = value;
					RiseViewportChangedEvents();
				}
			}
		}

		/// <summary>
		/// Currnet viewport upper-left corner
		/// </summary>
		public Point CurrentViewportTopLeft
		{
			get
			{
				return _CurrentViewport.TopLeft;
			}
			set
			{
				// The corner is written into _CurrentViewport, so conversions see it.
				if (!_CurrentViewport.TopLeft.Equals(value))
				{
					_CurrentViewport.TopLeft = value;
					RiseViewportChangedEvents();
				}
			}
		}

		/// <summary>
		/// Currnet viewport bottom-right corner
		/// </summary>
		public Point CurrentViewportBottomRight
		{
			get
			{
				return _CurrentViewport.BottomRight;
			}
			set
			{
				if (!_CurrentViewport.BottomRight.Equals(value))
				{
					_CurrentViewport.BottomRight = value;
					RiseViewportChangedEvents();
				}
			}
		}

		/// <summary>
		/// Current bitmap size (where layers are drawned).
		/// </summary>
		public Size BitmapSize
		{
			get
			{
				return _BitmapSize;
			}
		}

		/// <summary>
		/// Updates bitmap size and raises events.
		/// </summary>
		/// <param name="value">New bitmap size.</param>
		public void UpdateBitmapSize(Size value)
		{
			// Raises events even when the size is unchanged.
			_BitmapSize = value;
			RiseBitmapSizeChangedEvents();
		}

		/// <summary>
		/// World-pixel transformation.
		/// </summary>
		public IViewCoordinateConvertor PixelConvertor
		{
			get { return _Convertor; }
		}

		private void Convertor_BitmapSizeChanged()
		{
			_Convertor.BitmapSize = _BitmapSize;
		}

		private void Convertor_ViewportChanged()
		{
			_Convertor.CurrentViewport = _CurrentViewport;
		}
		#endregion

		#region Sample size (data size)
		/// <summary>
		/// Internal implementation of data size changed event.
		/// </summary>
		protected event Action _DataSizeChangedInternalEvent;

		/// <summary>
		/// Event raised when data size is changed.
		/// </summary>
		public event Action DataSizeChanged;

		/// <summary>
		/// Default until a real size is assigned, so sample ratios are never computed from an empty
		/// size.
		/// </summary>
		private Size _DataSize = new Size(10, 10);

		private void RiseDataSizeChangedEvents()
		{
			_DataSizeChangedInternalEvent?.Invoke();
			DataSizeChanged?.Invoke();
		}

		/// <summary>
		/// Data size. Can be initialized manually. If is set, raises events.
		/// </summary>
		public Size DataSize
		{
			get
			{
				return _DataSize;
			}
			set
			{
				// When transposed, the stored size has width and height swapped, and
				// RenderDataSize swaps them back. Set IsImageTransponed before DataSize, because
				// changing the flag later does not re-swap the stored value.
				if (IsImageTransponed)
				{
					_DataSize = new Size(value.Height, value.Width);
				}
				else
				{
					_DataSize = value;
				}
				
				RiseDataSizeChangedEvents();
			}
		}

		/// <summary>
		/// Data size used for rendering. May be transposed.
		/// </summary>
		public Size RenderDataSize 
		{
			get
			{
				if(IsImageTransponed) return new Size(_DataSize.Height, _DataSize.Width);
				else
				{
					return _DataSize;
				}
			}
		}

		/// <summary>
		/// If set to true, 
		/// factual data size will be treated as transposed data size.
		/// </summary>
		public bool IsImageTransponed { get; set; }

		/// <summary>
		/// Refreshes view: viewport, size and data size changed events are risen.
		/// </summary>
		public void Refresh()
		{
			// Order matters: the sample convertor gets its data size before viewport listeners
			// run, and the pixel convertor gets the viewport before size listeners run.
			RiseDataSizeChangedEvents();
			RiseViewportChangedEvents();
			RiseBitmapSizeChangedEvents();
		}
		#endregion

		#region Sample Convertor
		private WorldSampleConvertor _SampleConvertor;

		/// <summary>
		/// World-sample transformation.
		/// </summary>
		public ISampleCoordinateConvertor SampleConvertor
		{
			get { return _SampleConvertor; }
		}

		private void SampleConvertor_InitViewportChangedInternalEvent()
		{
			// The sample ratios depend on both InitViewport and DataSize, so Refresh is called
			// from both change paths.
			_SampleConvertor.InitViewport = InitViewport;
			_SampleConvertor.Refresh();
			_Convertor.InitViewport = _InitViewport;
		}

		private void SampleConvertor_DataSizeChangedInternal()
		{
			_SampleConvertor.DataSize = _DataSize;
			_SampleConvertor.Refresh();
		}
		#endregion
	}
}
