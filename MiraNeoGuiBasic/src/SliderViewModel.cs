/*
 * Holds a slider's drawable pieces (lines, runners and labels) in observable collections for a WPF
 * view to bind to. It also turns the view's raw mouse commands into point and delta events that
 * the slider controllers subscribe to. A left-button press records the position and captures the
 * mouse, so move events keep arriving after the pointer leaves the control. Release lets the
 * capture go. A move with the left button held raises an absolute-position event and then a delta
 * event. A move without it raises a hover event.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using WPFShared;

namespace MiraNeoGuiBasic
{
    public class LineObject
    {
        public Point From { get; set; }
        public Point To { get; set; }
        public Brush LineColor { get; set; }
        public double Thickness { get; set; }
    }

    public class RunnerObject
    {
        public Point Pos { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Brush FillColor { get; set; }
        public double RadiusX { get; set; }
        public double RadiusY { get; set; }
    }

    public class LabelObject
    {
        public Point Pos { get; set; }
        public Brush FontColor { get; set; }
        public FontWeight FontWeight { get; set; }
        public double FontSize { get; set; }
        public string Text { get; set; }
        public double Width { get; set; }
    }


    public class SliderViewModel : ViewModelBase
    {

        public ICommand CommandSetSizeOnLoaded { get; set; }
        public ICommand CommandSizeChanged { get; set; }
        public ICommand CommandMouseDown { get; protected set; }
        public ICommand CommandMouseUp { get; protected set; }
        public ICommand CommandMouseMove { get; protected set; }

        #region EventsControlToView
        public event Action<Point> MouseDownEvent;
        public event Action<Point> MouseUpEvent;
        public event Action<Point> MousePressedMoveEvent;
        public event Action<Vector> MousePressedDeltaEvent;
        public event Action<Point> MouseHoverMoveEvent;

        #endregion EventsControlToView

        #region parameters
        protected Cursor _CursorView;
        public Cursor CursorView { get { return _CursorView; } set { Set(ref _CursorView, value); } }

        /// <summary>
        /// This is the last left-button position, set on mouse down and after every pressed move.
        /// Each delta is measured from it.
        /// </summary>
        protected Point _LastMousePosition;
        #endregion parameters

        #region ObservedCollections
        /// <summary>
        /// WPF binding takes this lock when reading the three collections. Code that changes them
        /// from another thread has to hold it too.
        /// </summary>
        private readonly object _locker = new object();

        public ObservableCollection<LineObject> LineSet { get; } = new ObservableCollection<LineObject>();
        public ObservableCollection<RunnerObject> RunnerSet { get; } = new ObservableCollection<RunnerObject>();
        public ObservableCollection<LabelObject> LabelSet { get; } = new ObservableCollection<LabelObject>();
        #endregion ObservedCollections

        #region Init
        public SliderViewModel()
        {
            // Register commands
            CommandMouseDown = new RelayCommand<Tuple<object, MouseButtonEventArgs>>(DoMouseDown);
            CommandMouseUp = new RelayCommand<Tuple<object, MouseButtonEventArgs>>(DoMouseUp);
            CommandMouseMove = new RelayCommand<Tuple<object, MouseEventArgs>>(DoMouseMove);

            // Enable collection synchronization
            BindingOperations.EnableCollectionSynchronization(LineSet, _locker);
            BindingOperations.EnableCollectionSynchronization(RunnerSet, _locker);
            BindingOperations.EnableCollectionSynchronization(LabelSet, _locker);
        }
        #endregion Init

        #region Helpers
        protected void DoMouseDown(Tuple<object, MouseButtonEventArgs> args)
        {
            // Only the left button starts or ends a drag. Other buttons raise nothing.
            if (args.Item2.ChangedButton == MouseButton.Left)
            {
                UIElement ctrl = (UIElement)args.Item1;
                Point pos = args.Item2.GetPosition(ctrl);
                MouseDownEvent?.Invoke(pos);
                _LastMousePosition = pos;
                // Capturing the mouse keeps move and release events coming to this element even
                // when the pointer is outside it.
                ctrl.CaptureMouse();
            }
        }
        protected void DoMouseUp(Tuple<object, MouseButtonEventArgs> args)
        {
            if (args.Item2.ChangedButton == MouseButton.Left)
            {
                UIElement ctrl = (UIElement)args.Item1;
                Point pos = args.Item2.GetPosition(ctrl);
                MouseUpEvent?.Invoke(pos);
                ctrl.ReleaseMouseCapture();
            }
        }
        protected void DoMouseMove(Tuple<object, MouseEventArgs> args)
        {
            // The position is taken relative to the sending element, the same frame the hit areas
            // are built in.
            Point pos = args.Item2.GetPosition((IInputElement)args.Item1);

            if (args.Item2.LeftButton == MouseButtonState.Pressed)
            {
                MousePressedMoveEvent?.Invoke(pos);

                // The first pressed move measures from the mouse-down point. For example, down at
                // (10,5) and a move to (14,5) give a delta of (4,0).
                MousePressedDeltaEvent?.Invoke(pos - _LastMousePosition);
                _LastMousePosition = pos;
            }
            else
            {
                MouseHoverMoveEvent?.Invoke(pos);
            }
        }
        #endregion Helpers

    }
}
