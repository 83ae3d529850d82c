/*
 * Lets the user drag a rectangle with the left mouse button and turns it into a zoom request.
 * Mouse commands move the drag corners, Recompute builds a dashed white frame from them while a
 * drag is active, and UpdateViewModel publishes that frame through a FrameSetVM. Releasing the
 * button raises ZoomAreaSelectedEvent with the corners converted to world coordinates when both
 * sides reach 50, and a double click raises ZoomResetEvent.
 */
using DataViewControlLayering;
using DataViewControlsDrawingLayers;
using System;
using System.Windows;
using System.Windows.Media;
using VisualControlElements;
using VisualisationControlBase;
using WPFShared;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace SignalViewControlLibrary
{
	public class SignalZoomAreaLayer : InteractiveObjectLayer
	{
		public event Action<Viewport> ZoomAreaSelectedEvent;
		public event Action ZoomResetEvent;

		protected FrameSetVM _ViewModel; // ViewModel for the zoom area

		protected FrameDO _Area; // Area to draw
		protected bool _isDragging; // true if we are in the dragging process, false otherwise
		protected Point _pBegin; // Drag start position
		protected Point _pEnd; // Drag end position

		public SignalZoomAreaLayer()
		{
			_ViewModel = new FrameSetVM();
			InitMouseReactionHandlers();
		}

		public override void InitViewModel(ViewModelBase vm)
		{
			// The host view model must implement IZoomAreaViewModel; otherwise this throws and the
			// frame view model is never attached.
			if (vm is IZoomAreaViewModel) (vm as IZoomAreaViewModel).ZoomAreaViewModel = _ViewModel;
			else throw new Exception("ViewModel does not contain a subviewmodel for the zoom area layer");
		}

		protected void InitMouseReactionHandlers()
		{
			_MouseDownLeftCommand = new RelayCommand<Tuple<Point, Point>>(MouseLeftDownCommandHandler);
			_MouseUpLeftCommand = new RelayCommand<Tuple<Point, Point>>(MouseLeftUpCommandHandler);
			_MouseMovePressedLeftCommand = new RelayCommand<Tuple<Point, Point>>(MouseMoveLeftPressedHanler);
			_MouseDoubleClickLeftCommand = new RelayCommand<Tuple<Point, Point>>(MouseDoubleClickLeftHandler);
		}

		protected override void Recompute(bool isFull)
		{
			if (!_isDragging)
			{
				_Area = null;
			}
			else
			{
				// Placed at the min corner with absolute sizes, so a drag in any direction gives a
				// positive size.
				_Area = new FrameDO
				{
					Color = Brushes.White,
					Thickness = 1,
					LinePattern = new DoubleCollection { 5, 5 },
					Pos = _pTopLeft,
					Width = Math.Abs(_pEnd.X - _pBegin.X),
					Height = Math.Abs(_pEnd.Y - _pBegin.Y)
				};
			}
		}

		protected override void UpdateViewModel(bool isFull)
		{
			_ViewModel.Frames = _Area == null ? new ObservableCollection<FrameDO>() : new ObservableCollection<FrameDO>(new List<FrameDO> { _Area });
		}

		/// <summary>
		/// E.g. begin (100, 40) and end (30, 90) give top-left (30, 40) and bottom-right (100, 90).
		/// </summary>
		protected Point _pTopLeft { get { return new Point(Math.Min(_pBegin.X, _pEnd.X), Math.Min(_pBegin.Y, _pEnd.Y));} }
		protected Point _pBottomRight { get { return new Point(Math.Max(_pBegin.X, _pEnd.X), Math.Max(_pBegin.Y, _pEnd.Y));} }

		protected void MouseLeftDownCommandHandler(Tuple<Point, Point> pos)
		{
			Point point = pos.Item1;
			_isDragging = true;
			// Both corners start at the press point, so the frame begins with zero size.
			_pEnd = point;
			_pBegin = point;
		}

		protected void MouseLeftUpCommandHandler(Tuple<Point, Point> pos)
		{
			if (!_isDragging) return;
			_isDragging = false;
			// A side under 50 cancels the zoom; the frame is still cleared by the Update below.
			if (Math.Abs(_pEnd.X - _pBegin.X) < 50 || Math.Abs(_pEnd.Y - _pBegin.Y) < 50)
			{
				// one of the sides is too small, do not zoom
			}
			else
			{
				Point pTopLeftW = ConvertPositionPixel2World(_pTopLeft);
				Point pBottomRightW = ConvertPositionPixel2World(_pBottomRight);

				ZoomAreaSelectedEvent?.Invoke(
					new Viewport
					{
						TopLeft = pTopLeftW,
						BottomRight = pBottomRightW
					});
			}
			Update(false);
		}

		protected void MouseMoveLeftPressedHanler(Tuple<Point, Point> deltas)
		{
			if (!_isDragging) return;
			// Item1 is a movement delta subtracted from the end corner: end X 200 with delta 15
			// gives 185, then clamped to 0 through bitmap width minus 1.
			Point p = deltas.Item1;
			double deltaX = p.X;
			double deltaY = p.Y;

			Size bitmapSize = _View.BitmapSize;
			double newX = _pEnd.X - deltaX;
			if (newX < 0) newX = 0;
			if (newX >= bitmapSize.Width) newX = bitmapSize.Width - 1;
			_pEnd.X = newX;

			double newY = _pEnd.Y - deltaY;
			if (newY < 0) newY = 0;
			if (newY >= bitmapSize.Height) newY = bitmapSize.Height - 1;
			_pEnd.Y = newY;

			Update(false);
		}

		protected void MouseDoubleClickLeftHandler(Tuple<Point, Point> pos)
		{
			ZoomResetEvent?.Invoke();
		}
	}
}
