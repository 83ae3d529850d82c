/*
 * Connects a view to a rendering engine that produces color images for display. View size, bitmap
 * size and viewport changes, new sample data and a configuration-finished callback each become a
 * Message pushed to the renderer. When the renderer raises its new-data event, the color array is
 * turned into a frozen bitmap, handed to the image sub-view-model, and OnRendered fires. Renderer
 * must be assigned before any push or Render call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media.Imaging;
using DataViewControlLayering;
using RenderingEngine;
using VisualControlElements;
using VisualizationComponentInterfaces;
using WPFShared;

namespace DataViewControlsRenderingLayers
{
	public abstract class DataRendererLayer : ControlLayerExtension
	{
		protected ImageViewVM _ImageViewModel;
		private IRenderingEngine<ColorData> _Renderer;


		public DataRendererLayer()
		{
			// Runs before any derived constructor body, so implementations must create
			// _ImageViewModel without relying on state set there.
			InitializeViewModel();
		}

		public override void InitViewModel(ViewModelBase vm)
		{
			// Throws unless the given view-model implements IImageViewControl.
			var imageViewKeeper = vm as IImageViewControl;
			if (imageViewKeeper == null)
				throw new Exception("ViewModel does not contain a subviewmodel for the data render layer");

			imageViewKeeper.ImageViewModel = _ImageViewModel;
		}

		public override IViewDescriptor ViewDescriptor { set { base.ViewDescriptor = value; _View.DataSizeChanged += UpdateDataSize; } }

		protected virtual void UpdateDataSize()
		{
			var rect = _View.RenderDataSize;
			// Width is sent as Length and Height as Range, truncated by the cast (1023.9 becomes
			// 1023).
			PushMessageToRenderer(new DataSizeMessage { Length = (int)rect.Width, Range = (int)rect.Height });
		}

		protected override void UpdateBitmapSize()
		{
			var b = _View.BitmapSize;
			PushMessageToRenderer(new WindowSizeMessage { Width = (int)b.Width, Height = (int)b.Height });
		}


		protected override void UpdateViewport()
		{
			try
			{
				var rect = this.ConvertCurrentViewportToSamples();
				PushMessageToRenderer(new ZoomSizeMessage { Left = (int)rect.Left, Width = (int)rect.Width, Top = (int)rect.Top, Height = (int)rect.Height });
			}
			catch (Exception ex)
			{
				// A failed conversion is only traced, so no zoom message is sent for this change.
				Trace.TraceWarning("UpdateViewport thrown an exception " + ex.Message);
			}
		}

		public IRenderingEngine<ColorData> Renderer
		{
			set { _Renderer = value; _Renderer.NewRenderedDataEvent += _Render_NewColorDataEvent; }
		}

		public event Action OnRendered;  

		protected virtual void _Render_NewColorDataEvent(ColorData colorData, List<Message> arg2)
		{
			// Clears the message list the renderer handed over with this frame.
			arg2.Clear();
			var source = (BitmapSource)BitmapSourceConvertor.FromArray(colorData.ColorDataArray, colorData.Width, colorData.Height);
			// Freezing lets the bitmap be used from a thread other than the one that created it.
			source.Freeze();
			_ImageViewModel.ImageSource=source;
			colorData.ColorDataArray = null;
			OnRendered?.Invoke();
		}


		protected bool _ImmediateRenderer = true;
		public bool ImmediateRenderer { get { return _ImmediateRenderer; } set { _ImmediateRenderer = value; } }

		public void Render()
		{
			_Renderer.Render();
		}

		protected void PushMessageToRenderer(Message m)
		{
			try
			{
				// _ImmediateRenderer picks the immediate or delayed push mode;
				// PushMessageToRendererDelayed always passes false.
				_Renderer.PushMessage(m, _ImmediateRenderer);

			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		protected void PushMessageToRendererDelayed(Message m)
		{
			try
			{
				_Renderer.PushMessage(m, false);

			}
			catch (Exception ex)
			{
				throw ex;
			}
		}


	

		public virtual void SetData(ushort[] data, int id=0)
		{
			PushMessageToRenderer(new NewDataMessage { Data = data,Id=id});
		}



		public override void Dispose()
		{
			base.Dispose();
			// The null checks let Dispose run before a view or renderer was ever assigned.
			if(_View!=null) _View.DataSizeChanged -= UpdateDataSize;
			if (_Renderer != null)
			{
				_Renderer.NewRenderedDataEvent -= _Render_NewColorDataEvent;
				_Renderer.Dispose();
			}
		}



		public void SetInitializingFinished(Action callback)
		{
			PushMessageToRenderer(new ConfigurationFinishedMessage { Callback = callback });
		}




		protected abstract void InitializeViewModel();
	}
}
