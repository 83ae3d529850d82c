/*
 * Runs a rendering engine on its own thread behind a WPF view model. The constructor builds the
 * view area model, and its size commands store the bitmap size. Initialize gets the engine from
 * the subclass and starts its thread. Once the engine reports its context created, the controller
 * subscribes to rendered frames, wires the mouse events and sends the stored size. Frames are
 * moved onto the dispatcher thread and turned into the image source, and mouse input becomes
 * renderer messages.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Input;
using RenderingEngine;
using WPFShared;
using System.Threading;
using VisualizationComponentInterfaces;
using SimpleInteractableView;
using VisualControlElements;

namespace Simple3DRenderController
{
    /// <summary>
    /// Subclasses supply the engine through AssignRenderingEngine, and Initialize must run before
    /// any message can reach an engine.
    /// </summary>
    public abstract class Simple3DController
    {
        #region Properties
        protected MouseEventCatcherWrapperViewModel _mouseVM;
        protected ViewAreaViewModel _model;

        /// <summary>
        /// These hold the last size the view reported, in whole pixels, even before the renderer is
        /// ready, so it can be sent later.
        /// </summary>
        protected int _bmpWidth;
        protected int _bmpHeight;

        protected RenderingEngine3DBase<ColorData> _renderingEngine;

        /// <summary>
        /// This is set only by the context-created handler and gates UpdateBitmapSize, so no size
        /// message goes out before the engine's context exists.
        /// </summary>
        protected bool _isRendererInitialized;

        protected abstract RenderingEngine3DBase<ColorData> AssignRenderingEngine();

        public event Action OnRendererStarted;

        #endregion
        #region Getter
        public ViewModelBase ViewModel { get => _model;  }
        #endregion
        #region Constructor

        public Simple3DController()
        {
            _mouseVM = new MouseEventCatcherWrapperViewModel();

            _model = new ViewAreaViewModel() {
                SetSizeOnLoadedCommand = 
                new RelayCommand<Size>(SizeChangedCommandHandler),

                SizeChangedCommand = 
                new RelayCommand<SizeChangedEventArgs>(SizeChangedCommandHandler),

                BackgroundColor = Brushes.Transparent,

                MouseVM = _mouseVM,

                ImageVM = new BitmapImageViewVM()
            };
        }
        #endregion

        #region Methods
        /// <summary>
        /// threadName is passed unchanged to the engine's LaunchRenderingThread.
        /// </summary>
        public void Initialize(string threadName = "")
        {
            InitializeRenderingEngine(threadName);
        }
        protected void SizeChangedCommandHandler(int width, int height)
        {

            _bmpWidth = width;
            _bmpHeight = height;

            UpdateBitmapSize();
        }
        protected void SizeChangedCommandHandler(Size size)
        {
            // The cast truncates fractional sizes, so a width of 300.7 becomes 300.
            SizeChangedCommandHandler((int)size.Width, (int)size.Height);
        }
        protected void SizeChangedCommandHandler (SizeChangedEventArgs obj)
        {
            SizeChangedCommandHandler(obj.NewSize);
        }

        #region Initializers
        protected void InitializeRenderingEngine(string threadName = "")
        {
            _renderingEngine = AssignRenderingEngine();

            // Subscribing before the launch puts the handler in place before the rendering thread
            // can raise the event.
            _renderingEngine.OnContextCreated += RenderingEngine_OnContextCreated;
            _renderingEngine.LaunchRenderingThread(threadName);
        }
        #endregion
        #region Renderer events
        private void RenderingEngine_OnContextCreated()
        {
            // The handler unsubscribes itself, so a repeated notification cannot subscribe frames
            // and mouse handlers twice.
            _renderingEngine.OnContextCreated -= RenderingEngine_OnContextCreated;

            _isRendererInitialized = true;

            _renderingEngine.NewRenderedDataEvent += RenderingEngine_NewColorDataEvent;

            RegisterMouseEvents();

            // This sends the size the view reported earlier, because UpdateBitmapSize skipped it
            // while the renderer was not ready.
            UpdateBitmapSize();

            OnRendererStarted?.Invoke();
        }

        /// <summary>
        /// The delegate runs synchronously on the application dispatcher, blocking the caller.
        /// Nothing happens when the delegate, the current application or its dispatcher is null.
        /// </summary>
        public static void InvokeGUIOperation(Delegate operationToInvoke, params object[] args)
        {
            if (operationToInvoke != null)

                Application.Current?.Dispatcher?.Invoke(operationToInvoke, args);
        }

        private void RenderingEngine_NewColorDataEvent(ColorData colordata, List<Message> arg2)
        {
            // Only the dispatcher thread sets the image source. From any other thread the method
            // re-invokes itself through InvokeGUIOperation, and that second call takes this branch
            // while the calling thread waits.
            if (Application.Current?.Dispatcher?.Thread == Thread.CurrentThread)
            {
                _model.ImageVM.ImageSource = BitmapSourceConvertor.FromArray(
                    colordata.ColorDataArray,
                    colordata.Width,
                    colordata.Height);

                // The message list that came with the frame is emptied once the image has been
                // set.
                arg2.Clear();
                arg2 = null;
                return;
            }
            InvokeGUIOperation(
                new Action<ColorData, List<Message>>(RenderingEngine_NewColorDataEvent),
                    colordata,
                    arg2);
        }
        #endregion
        #region Messaging
        /// <summary>
        /// immediate is forwarded to the engine's PushMessage, and any exception reaches the caller
        /// unchanged.
        /// </summary>
        protected void PushMessageToRenderer(Message m, bool immediate = true)
        {
            try
            {
                _renderingEngine.PushMessage(m, immediate);

            }
            catch
            {
                throw;
            }
        }
        protected void UpdateBitmapSize()
        {
            // Before the context exists, the size is only stored, and
            // RenderingEngine_OnContextCreated sends it later.
            if (_isRendererInitialized == true)
                PushMessageToRenderer(new WindowSizeMessage() { Width = _bmpWidth, Height = _bmpHeight });
        }
        #endregion
        #region Mouse handles
        protected void RegisterMouseEvents()
        {
            _mouseVM.MouseLeftDownEvent += MouseVM_MouseLeftDownEvent;
            _mouseVM.MouseRightDownEvent += MouseVM_MouseRightDownEvent;
            _mouseVM.MouseMiddleDownEvent += MouseVM_MouseMiddleDownEvent;

            _mouseVM.MouseUpEvent += MouseVM_MouseUpEvent;

            _mouseVM.MousePressedMoveEvent += MouseVM_MousePressedMoveEvent;

            _mouseVM.MouseWheelDeltaEvent += MouseVM_MouseWheelDeltaEvent;
        }

        /// <summary>
        /// The left button starts rotation at the truncated pixel position. Right starts panning
        /// and middle starts zooming in the same way, pressed moves continue the action and
        /// button-up finishes it.
        /// </summary>
        protected virtual void MouseVM_MouseLeftDownEvent(Point p)
        {
            int _x = (int)p.X;
            int _y = (int)p.Y;

            PushMessageToRenderer(new StartRotationMouseMessage() { X = _x, Y = _y });
        }

        protected virtual void MouseVM_MouseRightDownEvent(Point p)
        {
            int _x = (int)p.X;
            int _y = (int)p.Y;

            PushMessageToRenderer(new StartPanningMouseMessage() { X = _x, Y = _y });
        }

        protected virtual void MouseVM_MouseMiddleDownEvent(Point p)
        {
            int _x = (int)p.X;
            int _y = (int)p.Y;

            PushMessageToRenderer(new StartZoomingMouseMessage() { X = _x, Y = _y });
        }

        protected virtual void MouseVM_MouseUpEvent(Point p)
        {
            PushMessageToRenderer(new FinishActionMouseMessage());
        }
        protected virtual void MouseVM_MousePressedMoveEvent(Point p)
        {
            int _x = (int)p.X;
            int _y = (int)p.Y;

            PushMessageToRenderer(new ContinueActionMouseMessage() { X = _x, Y = _y });
        }

        #region Scaling strength transform functions
        /// <summary>
        /// Only the wheel delta is sent, and the pointer position is ignored.
        /// </summary>
        protected virtual void MouseVM_MouseWheelDeltaEvent(Point p, int delta)
        {
            PushMessageToRenderer(new WheelTurnMouseMessage() { Delta = delta });
        }

        #endregion
        #endregion
        #endregion

        #region Public exposed methods

        /// <summary>
        /// This suspends the engine while data loads and is paired with EndDataLoading. Both do
        /// nothing before Initialize, since the engine is still null.
        /// </summary>
        public void BeginDataLoading()
        {
            _renderingEngine?.SuspendProcess();
        }
        public void EndDataLoading()
        {
            _renderingEngine?.ResumeProcess();
        }
        public void Dispose()
        {
            if (_renderingEngine != null)
            {
                // The frame handler is removed before the engine is disposed, so frames raised
                // afterwards do not reach this controller.
                _renderingEngine.NewRenderedDataEvent -= RenderingEngine_NewColorDataEvent;
                _renderingEngine.Dispose();
            }
        }
        #endregion
    }
}
