/*
 * Turns mouse events from a wrapper view model into command executions, pairing each pixel value
 * with its world-coordinate equivalent. The constructor creates the wrapper and subscribes ten
 * handlers to it. InitViewModel hands that wrapper to the view model, which must implement
 * IMouseCatchingViewModel, and then passes the view model on to any wrapped layer. Position events
 * use the position conversion, while drag deltas with a button pressed use the distance
 * conversion, so no viewport offset is added to them. Dispose removes the same ten subscriptions
 * before the base class unsubscribes from view events.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Input;


using System.Runtime.CompilerServices;
using VisualControlElements;

namespace DataViewControlLayering
{
	public class MouseCatchingLayer : ControlLayerExtension
	{
		public MouseCatchingLayer() : base()
		{
			// The wrapper is created and subscribed once per layer; InitViewModel only hands this
			// same instance to the view model.
			_MouseControllerVM = new MouseEventCatcherWrapperViewModel();

			_MouseControllerVM.MouseLeftPressedDeltaEvent += EventHandlerMouseMovePressedLeftButton;
			_MouseControllerVM.MouseRightPressedDeltaEvent += EventHandlerMouseMovePressedRightButton;
			_MouseControllerVM.MouseHoverMoveEvent += EventHandlerMouseMove;
			_MouseControllerVM.MouseWheelDeltaEvent += EventHandlerWheel;
			_MouseControllerVM.MouseLeftUpEvent += EventHandlerMouseUpLeft;
			_MouseControllerVM.MouseRightUpEvent += EventHandlerMouseUpRight;
			_MouseControllerVM.MouseLeftDownEvent += EventHandlerMouseDownLeft;
			_MouseControllerVM.MouseRightDownEvent += EventHandlerMouseDownRight;
			_MouseControllerVM.MouseLeftDoubleClickEvent += EventHandlerMouseDoubleClickLeft;
			_MouseControllerVM.MouseRightDoubleClickEvent += EventHandlerMouseDoubleClickRight;
		}

		private MouseEventCatcherWrapperViewModel _MouseControllerVM { get; set; }


		public override void InitViewModel(WPFShared.ViewModelBase vm)
		{
			// A view model without IMouseCatchingViewModel is rejected with ArgumentException
			// before the wrapped component is initialized, so the chain stops at this layer.
			if (vm is IMouseCatchingViewModel catchVM)
			{
				catchVM.MouseCatchingViewModel = _MouseControllerVM;
			}
			else
			{
				throw new ArgumentException("ViewModel does not contain a subviewmodel for the indication frames layer");
			}

			base.InitViewModel(vm);
		}

		#region cbs
		/// <summary>
		/// Mouse handling caches nothing that depends on the viewport, so viewport and bitmap
		/// changes need no work here; conversions read the view when each event arrives.
		/// </summary>
		protected override void UpdateViewport()
		{
			;
		}


		protected override void UpdateBitmapSize()
		{
			;
		}
		#endregion

		/// <summary>
		/// Each command is optional, and a handler whose command is unset does nothing. Commands
		/// receive a Tuple holding the pixel value followed by its world value.
		/// </summary>
		public ICommand MouseMoveCommand { private get; set; }
		public ICommand MouseMovePressedLeftButtonCommand { private get; set; }
		public ICommand MouseMovePressedRightButtonCommand { private get; set; }
		public ICommand MouseWheelCommand { private get; set; }
		public ICommand MouseDownLeftCommand { private get; set; }
		public ICommand MouseDownRightCommand { private get; set; }
		public ICommand MouseUpLeftCommand { private get; set; }
		public ICommand MouseUpRightCommand { private get; set; }
		public ICommand MouseDoubleClickLeftCommand { private get; set; }
		public ICommand MouseDoubleClickRightCommand { private get; set; }


		private void EventHandlerMouseDownLeft(Point point)
		{
			MouseDownLeftCommand?.Execute(new Tuple<Point, Point>(point, ConvertPositionPixel2World(point)));
		}

		private void EventHandlerMouseDownRight(Point point)
		{
			MouseDownRightCommand?.Execute(new Tuple<Point, Point>(point, ConvertPositionPixel2World(point)));
		}

		private void EventHandlerMouseUpLeft(Point point)
		{
			MouseUpLeftCommand?.Execute(new Tuple<Point, Point>(point, ConvertPositionPixel2World(point)));
		}

		private void EventHandlerMouseUpRight(Point point)
		{
			MouseUpRightCommand?.Execute(new Tuple<Point, Point>(point, ConvertPositionPixel2World(point)));
		}

		private void EventHandlerMouseDoubleClickLeft(Point point)
		{
			MouseDoubleClickLeftCommand?.Execute(new Tuple<Point, Point>(point, ConvertPositionPixel2World(point)));
		}

		private void EventHandlerMouseDoubleClickRight(Point point)
		{
			MouseDoubleClickRightCommand?.Execute(new Tuple<Point, Point>(point, ConvertPositionPixel2World(point)));
		}

		/// <summary>
		/// Deltas are converted as distances: with a viewport 200 wide shown on a 400-pixel bitmap,
		/// a 10-pixel drag becomes 10*200/400 = 5 world units, with no Left offset added.
		/// </summary>
		private void EventHandlerMouseMovePressedLeftButton(Point delta)
		{
			MouseMovePressedLeftButtonCommand?.Execute(new Tuple<Point, Point>(delta, ConvertDistancePixel2World(delta)));
		}

		private void EventHandlerMouseMovePressedRightButton(Point delta)
		{
			MouseMovePressedRightButtonCommand?.Execute(new Tuple<Point, Point>(delta, ConvertDistancePixel2World(delta)));
		}

		/// <summary>
		/// Positions are mapped with the viewport offset: with Left 100 and width 200 over 400
		/// pixels, pixel x 40 becomes 40*200/400+100 = 120. With no view descriptor set, the world
		/// value is (0,0).
		/// </summary>
		private void EventHandlerMouseMove(Point pos)
		{
			MouseMoveCommand?.Execute(new Tuple<Point, Point>(pos, ConvertPositionPixel2World(pos)));
		}

		private void EventHandlerWheel(Point point, int delta)
		{
			// Unlike the other handlers, the wheel command gets the world position and the raw
			// delta as a double, with no pixel position.
			MouseWheelCommand?.Execute(new Tuple<Point, double>(ConvertPositionPixel2World(point), delta));
		}

		#region IDisposable Support
		public override void Dispose()
		{
			// Unsubscribing mirrors the constructor, so the wrapper no longer holds this layer
			// through its handlers.
			if (_MouseControllerVM != null)
			{
				_MouseControllerVM.MouseLeftPressedDeltaEvent -= EventHandlerMouseMovePressedLeftButton;
				_MouseControllerVM.MouseRightPressedDeltaEvent -= EventHandlerMouseMovePressedRightButton;
				_MouseControllerVM.MouseHoverMoveEvent -= EventHandlerMouseMove;
				_MouseControllerVM.MouseWheelDeltaEvent -= EventHandlerWheel;
				_MouseControllerVM.MouseLeftUpEvent -= EventHandlerMouseUpLeft;
				_MouseControllerVM.MouseRightUpEvent -= EventHandlerMouseUpRight;
				_MouseControllerVM.MouseLeftDownEvent -= EventHandlerMouseDownLeft;
				_MouseControllerVM.MouseRightDownEvent -= EventHandlerMouseDownRight;
				_MouseControllerVM.MouseLeftDoubleClickEvent -= EventHandlerMouseDoubleClickLeft;
				_MouseControllerVM.MouseRightDoubleClickEvent -= EventHandlerMouseDoubleClickRight;
			}

			base.Dispose();
		}
		#endregion
	}
}
