using System;
using System.Linq;
using System.Windows;
using GraphicTypes;
using WPFShared;

namespace DataViewControlLayering
{
	/// <summary>
	/// Base for drawing and input layers. It receives size and viewport notifications from a view
	/// descriptor and offers shortcuts for the coordinate conversions.
	/// </summary>
	public abstract class ViewControlLayer : IDisposable
	{
		protected IViewDescriptor _View;

		public abstract void InitViewModel(ViewModelBase vm);
		protected abstract void UpdateBitmapSize();
		protected abstract void UpdateViewport();

		/// <summary>
		/// Safely invokes a GUI-related action on the UI thread if the WPF application dispatcher is available.
		/// </summary>
		/// <param name="operationToInvoke">
		/// The delegate or method to execute on the UI thread. Can be <c>null</c> — in that case the method safely returns.
		/// The delegate signature must match the provided <paramref name="args"/> array.
		/// </param>
		/// <param name="args">
		/// Optional array of arguments to pass to the delegate when it is executed.
		/// </param>
		/// <remarks>
		/// This helper ensures thread-safety when interacting with WPF controls from background threads or ViewModels.
		/// It avoids exceptions when <see cref="System.Windows.Application.Current"/> or its <see cref="System.Windows.Threading.Dispatcher"/> are <c>null</c>.
		/// 
		/// Example usage:
		/// <code>
		/// InvokeGUIOperation(new Action(() =>
		/// {
		///     MyTextBox.Text = "Hello from a background thread!";
		/// }));
		/// </code>
		/// </remarks>
		public static void InvokeGUIOperation(Delegate operationToInvoke, params object[] args)
		{
			if (operationToInvoke != null)
			{
				// Invoke is synchronous, so the caller blocks until the UI thread has run the
				// delegate. Nothing runs when there is no Application or Dispatcher.
				System.Windows.Application.Current?.Dispatcher?.Invoke(operationToInvoke, args);
			}
		}

		public virtual IViewDescriptor ViewDescriptor
		{
			// Setting this subscribes without unsubscribing the previous view, so assigning a
			// second descriptor leaves the first one still calling this layer. A null value
			// throws.
			set {
				_View = value;

				_View.BitmapSizeChanged += UpdateBitmapSize;
				_View.ViewportChanged += UpdateViewport;
			}
		}

		protected Point ConvertPositionWorld2Pixel(Point p)
		{
			return _View.PixelConvertor.ConvertPositionWorld2Pixel(p);
		}

		protected Point ConvertPositionPixel2World(Point p)
		{
			// Only this conversion tolerates a missing view and returns (0,0). The others throw
			// when _View is null.
			if (_View == null) return new Point();
			return _View.PixelConvertor.ConvertPositionPixel2World(p);
		}

		protected Point ConvertDistancePixel2World(Point delta)
		{
			return _View.PixelConvertor.ConvertDistancePixel2World(delta);
		}

		protected Point ConvertDistanceWorld2Pixel(Point delta)
		{
			return _View.PixelConvertor.ConvertDistanceWorld2Pixel(delta);
		}

		protected Point ConvertPositionWorld2Sample(Point p)
		{
			return _View.SampleConvertor.ConvertPositionWorld2Samples(p);
		}

		protected Rect ConvertCurrentViewportToSamples()
		{
			return _View.SampleConvertor.ConvertWindowParametersToSamples(_View.CurrentViewport);
		}

		protected Rect ConvertCurrentViewportToSamples_Transposed()
		{
			// Same as the method above, but with X and Y swapped in the result, for transposed
			// images.
			return _View.SampleConvertor.ConvertWindowParametersToSamples_Transposed(_View.CurrentViewport);
		}

		#region IDisposable Support
		public virtual void Dispose()
		{
			// Dispose only detaches from the view events, which is what lets the descriptor
			// release this layer.
			UnsubscribeViewEvents();
		}

		private void UnsubscribeViewEvents()
		{
			if (_View != null)
			{
				_View.BitmapSizeChanged -= UpdateBitmapSize;
				_View.ViewportChanged -= UpdateViewport;
			}
		}
		#endregion
	}
}
