/*
 * Turns view-area input into events in bitmap coordinates and puts bitmaps on screen. The
 * constructor builds the view model and links the mouse view model's events to handlers. It routes
 * both size commands to one handler, which records the size and raises BitmapSizeChangedEvent. The
 * mouse handlers cut positions to integers and measure Y up from the bottom of the recorded size.
 * SetBitmap takes ownership of each bitmap and disposes the one it replaces.
 */
using System;
using System.Windows;
using WPFShared;
using VisualControlElements;
using System.Windows.Media;
using System.Drawing;
using Size = System.Windows.Size;
using Point = System.Windows.Point;

namespace SimpleInteractableView
{
    public class ViewAreaController
    {
        protected ViewAreaViewModel _model;
        /// <summary>
        /// Last size reported by either size command; it stays zero until one fires, so Y values
        /// before then are negative.
        /// </summary>
        protected Size _bmpSize;
        protected Bitmap _bitmap;

        public event Action<int, int> BitmapSizeChangedEvent;
        public event Action<int, int> BitmapMouseLeftDownEvent;
        public event Action<int, int> BitmapMouseRightDownEvent;
        public event Action<int, int> BitmapMouseMiddleDownEvent;
        public event Action<int, int> BitmapMouseDownMoveEvent;
        public event Action BitmapMouseUpEvent;
        public event Action<double> BitmapMouseWheelEvent;

        public ViewModelBase Model
        {
            get { return _model; }
        }
       
      
        public ViewAreaController()
        {
            {
                MouseEventCatcherWrapperViewModel mouseVM = new MouseEventCatcherWrapperViewModel();
                mouseVM.MouseLeftDownEvent += MouseVM_MouseLeftDownEvent;
                mouseVM.MouseRightDownEvent += MouseVM_MouseRightDownEvent;
                mouseVM.MouseMiddleDownEvent += MouseVM_MouseMiddleDownEvent;
                mouseVM.MouseUpEvent += MouseVM_MouseUpEvent;
                mouseVM.MousePressedMoveEvent += MouseVM_MousePressedMoveEvent;
                mouseVM.MouseWheelDeltaEvent += MouseVM_MouseWheelDeltaEvent;

                // Both commands go to the same handler name; the overloads pick the one matching
                // the argument type.
                _model = new ViewAreaViewModel()
                {
                    SizeChangedCommand = new RelayCommand<SizeChangedEventArgs>(SizeChangedCommandHandler),
                    SetSizeOnLoadedCommand = new RelayCommand<Size>(SizeChangedCommandHandler),

                    MouseVM = mouseVM,
                    ImageVM = new BitmapImageViewVM()
                };
            }
        }

        private void SizeChangedCommandHandler(SizeChangedEventArgs args)
        {
            SizeChangedCommandHandler(args.NewSize);
        }
        /// <summary>
        /// Casting truncates: a 300.7 by 200.2 size is reported as 300, 200.
        /// </summary>
        private void SizeChangedCommandHandler(Size size)
        {
            _bmpSize = size;
            BitmapSizeChangedEvent?.Invoke((int)size.Width, (int)size.Height);
        }
        /// <summary>
        /// Passing null disposes the current bitmap but leaves the last ImageSource on screen.
        /// </summary>
        public void SetBitmap(Bitmap bmp)
        {
            if (_bitmap != null)
                _bitmap.Dispose();
            _bitmap = null;
            GC.Collect();

            _bitmap = bmp;
            if (_bitmap == null)
                return;
            var source = BitmapToBitmapImage.ToBitmapImage(_bitmap);
            // A frozen BitmapImage can be read from threads other than the one that made it.
            source.Freeze();
            _model.ImageVM.ImageSource = source;
        }

        protected virtual void MouseVM_MouseLeftDownEvent(Point p)
        {
            int x = (int)p.X;
            // Flips Y to count from the bottom: with height 400, a click at p.Y 100 gives y 300.
            int y = (int)(_bmpSize.Height - p.Y);
            BitmapMouseLeftDownEvent?.Invoke(x, y);
        }
        protected virtual void MouseVM_MouseRightDownEvent(Point p)
        {
            int x = (int)p.X;
            int y = (int)(_bmpSize.Height - p.Y);
            BitmapMouseRightDownEvent?.Invoke(x, y);
        }
        protected virtual void MouseVM_MouseMiddleDownEvent(Point p)
        {
            int x = (int)p.X;
            int y = (int)(_bmpSize.Height - p.Y);
            BitmapMouseMiddleDownEvent?.Invoke(x, y);
        }
        /// <summary>
        /// The release position is dropped; listeners get no coordinates.
        /// </summary>
        protected virtual void MouseVM_MouseUpEvent(Point p)
        {
            BitmapMouseUpEvent?.Invoke();
        }
        protected virtual void MouseVM_MousePressedMoveEvent(Point p)
        {
            int x = (int)p.X;
            int y = (int)(_bmpSize.Height - p.Y);
            BitmapMouseDownMoveEvent?.Invoke(x, y);
        }
        /// <summary>
        /// The point is dropped, and the integer delta is widened to double.
        /// </summary>
        protected virtual void MouseVM_MouseWheelDeltaEvent(Point p, int delta)
        {
            BitmapMouseWheelEvent?.Invoke(delta);
        }
    }
}
