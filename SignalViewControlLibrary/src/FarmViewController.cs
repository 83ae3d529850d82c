/*
 * Builds a signal image view from four layers (data renderer, cross cursor, zoom-area selector and
 * mouse catcher) and ties them to a horizontal zoom controller. It re-raises cursor and zoom
 * changes as its own events. FixMouseCommand sends left press, release and drag to the cursor
 * while it is interactable, and to the zoom-area layer otherwise. Callers set the signal count,
 * lengths and offset, then call Update to build the viewport and buffer. They then push signed
 * samples through SignalData, which shifts them by the maximum amplitude into the unsigned range
 * the grey scale expects.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ColorTables;
using DataViewControlLayering;
using DataViewControlsDrawingLayers;
using VisualizationComponentInterfaces;
using VisualisationControlBase;
using VisualControlElements;

namespace SignalViewControlLibrary
{
    public class FarmViewController : ZoomSupporting1DController
    {
        public event Action ResetZoomEvent;
        public event Action<float, float> ZoomChangedEvent;
        public event Action<float> ZoomMovedEvent;
        public event Action<Viewport> NewZoomEvent;
        public event Action<Point> CursorMovedEvent;
        public event Action<bool> SelectionChangedEvent;

        protected FarmViewViewModel _ViewModel;
        protected FarmDataRendererLayer _DataRenderLayer;
        protected FarmCrossCursorLayer _CursorLayer;
        protected SignalZoomAreaLayer _AreaLayer;
        protected ViewDescriptor _Descriptor;
        protected SignalZoomController _ZoomController;
        protected int _dataCount = 1;
        /// <summary>
        /// Starts at Int32.MinValue so Update throws until SignalLength_smp is set;
        /// _dataLength_unit below works the same way.
        /// </summary>
        protected int _dataLength_smp = Int32.MinValue;
        protected double _dataLength_unit = Int32.MinValue;
        protected float _scrollX;
        protected short _MaxAmpValue; // absolute value of both +/- extremes of the signal
        protected double _dataOffset_unit;

        protected ushort[] _buffer;

        public FarmViewController()
        {
            // Default amplitude 256 maps signed samples -256..256 onto 0..512, the interpolator's
            // default grey scale top.
            _MaxAmpValue = (short)Math.Pow(2, 8);
        }

        protected override VisualisationControlBaseVM InitViewModel()
        {
                _ViewModel = new FarmViewViewModel();
                _ViewModel.SetSizeOnLoadedCommand = SetSizeOnLoadedCommand;
                _ViewModel.SizeChangedCommand = SizeChangedCommand;
            return _ViewModel;

        }

        protected override List<ViewControlLayer> InitLayers()
        {
            // The mouse layer gets no handlers here; RegisterLayersEvents and FixMouseCommand
            // point its commands at the cursor and area layers.
            _RendererLayer = _DataRenderLayer = new FarmDataRendererLayer();
            _DataRenderLayer.OnRendererStarted += _DataRenderLayer_OnRendererStarted;

            _CursorLayer = new FarmCrossCursorLayer();
            _CursorLayer.IsVerticalLineVisible = true;
            _CursorLayer.IsHorizontalLineVisible = true;
            _CursorLayer.IsLabelsVisible = false;

            _AreaLayer = new SignalZoomAreaLayer();
            _MouseLayer = new MouseCatchingLayer();

            List<ViewControlLayer> layers = new List<ViewControlLayer>
            {
                _DataRenderLayer,
                _CursorLayer,
                _AreaLayer,
                _MouseLayer,
            };
            return layers;
        }

        protected override void InitializeRenderers(string controllerName = "")
        {
            _DataRenderLayer.Initialize(controllerName);
        }

        protected override void FinishInit()
        {
            // Order matters: the zoom controller takes the descriptor, and event registration
            // hooks up the zoom controller, so each step needs the one before it.
            InitDescriptor();
            InitZoom();
            RegisterLayersEvents();
        }

        protected void InitDescriptor()
        {
            ViewDescriptor = _Descriptor = new ViewDescriptor();
        }

        protected void InitZoom()
        {
            _ZoomController = new SignalZoomController(new SignalHorizontalZoomHelper());
            _ZoomController.SetViewDescriptor(_Descriptor);
            _ZoomController.IsZoomOn = true;
        }

        protected void ZoomController_ZoomChangedEvent(float zoomFactorX, float zoomFactorY, float scrollX, float scrollY)
        {
            _scrollX = scrollX;
            // Only the horizontal factor and scroll are forwarded.
            ZoomChangedEvent?.Invoke(zoomFactorX, scrollX);
        }

        protected void ZoomController_ZoomMovedEvent(float scrollX, float scrollY)
        {
            _scrollX = scrollX;
            ZoomMovedEvent?.Invoke(scrollX);
        }

        protected void RegisterLayersEvents()
        {
            _CursorLayer.CursorChanged += CursorLayer_CursorChanged;
            _CursorLayer.OnCursorMovedW += CursorLayer_CursorMovedEvent;
            _CursorLayer.SelectionChangedEvent += CursorLayer_SelectionChangedEvent;
            _CursorLayer.DoubleClickOutsideEvent += CursorLayer_DoubleClickOutsideEvent;

            // Move and double-click commands always go to the cursor layer; the left-button
            // commands depend on interactability and are set by FixMouseCommand.
            _MouseLayer.MouseMoveCommand = _CursorLayer.MouseMoveCommand;
            _MouseLayer.MouseDoubleClickLeftCommand = _CursorLayer.MouseDoubleClickLeftCommand;
            _MouseLayer.MouseDoubleClickRightCommand = _CursorLayer.MouseDoubleClickRightCommand;

            if (_ZoomController != null)
            {
                _ZoomController.ZoomChangedEvent += ZoomController_ZoomChangedEvent;
                _ZoomController.ZoomMovedEvent += ZoomController_ZoomMovedEvent;
                SetZoomController(_ZoomController);
            }
            _AreaLayer.ZoomAreaSelectedEvent += AreaLayer_ZoomAreaSelectedEvent;

            FixMouseCommand();
        }

        private void CursorLayer_CursorChanged(Cursor obj)
        {
            _ViewModel.CurrentCursor = obj;
        }

        private void CursorLayer_CursorMovedEvent(Point obj)
        {
            CursorMovedEvent?.Invoke(obj);
        }

        private void CursorLayer_SelectionChangedEvent(bool obj)
        {
            SelectionChangedEvent?.Invoke(obj);
            // A double click can toggle interactability, so the left-button routing is redone
            // after each selection change.
            FixMouseCommand();
        }

        private void CursorLayer_DoubleClickOutsideEvent()
        {
            // A double click outside a passive cursor resets the zoom to its initial state before
            // listeners are told.
            SetInitZoom();
            ResetZoomEvent?.Invoke();
        }

        protected void FixMouseCommand()
        {
            if (_CursorLayer.IsInteractable)
            {
                _MouseLayer.MouseDownLeftCommand = _CursorLayer.MouseDownLeftCommand;
                _MouseLayer.MouseUpLeftCommand = _CursorLayer.MouseUpLeftCommand;
                _MouseLayer.MouseMovePressedLeftButtonCommand = _CursorLayer.MouseMovePressedLeftCommand;
            }
            else
            {
                _MouseLayer.MouseDownLeftCommand = _AreaLayer.MouseDownLeftCommand;
                _MouseLayer.MouseUpLeftCommand = _AreaLayer.MouseUpLeftCommand;
                _MouseLayer.MouseMovePressedLeftButtonCommand = _AreaLayer.MouseMovePressedLeftCommand;
            }
        }

        protected void AreaLayer_ZoomAreaSelectedEvent(Viewport vp)
        {
            // The selected area becomes the new zoom and is also reported to listeners.
            _ZoomController?.ChangeZoom(vp);
            NewZoomEvent?.Invoke(vp);
        }

        public override void Dispose()
        {
            _MouseLayer?.Dispose();
            if (_AreaLayer != null)
            {
                // Unhooks the area-layer handler before base disposal so the layer no longer
                // refers back to this controller.
                _AreaLayer.ZoomAreaSelectedEvent -= AreaLayer_ZoomAreaSelectedEvent;
            }
            base.Dispose();
        }

        public float MaxZoomFactor
        {
            set
            {
                // The zoom setters and methods need _ZoomController, which exists only after
                // FinishInit.
                _ZoomController.MaxZoomFactor = value;
            }
        }
        public float InitZoomFactor
        {
            set
            {
                _ZoomController.InitZoomFactorX = value;
            }
        }

        public void SetInitZoom()
        {
            _ZoomController.SetInitZoom();
        }

        public void SetZoom(float zoomFactor, float scroll)
        {
            _ZoomController.SetZoomX(zoomFactor, scroll);
        }

        public void SetZoom(float scroll)
        {
            _ZoomController.MoveZoomX(scroll);
        }

        public void SetZoom(Viewport vp)
        {
            _ZoomController.ChangeZoom(vp);
        }

        public short MaxAmplitude
        {
            set
            {
                _MaxAmpValue = value;
                ColorTable ct = ColorTable.GrayScale;
                // The grey scale top is twice the amplitude, spanning the shifted range 0..2*max.
                // Data already sent is not shifted again; only later SignalData sets use the new
                // value.
                ct.maxValue = (ushort)(2 * _MaxAmpValue);
                _DataRenderLayer.SetColorTable(ct);
            }
        }

        public int SignalCount
        {
            set { _dataCount = value; }
        }

        public int SignalLength_smp
        {
            set { _dataLength_smp = value; }
        }

        public double SignalOffset_unit
        {
            set { _dataOffset_unit = value; }
        }

        public double SignalLength_unit
        {
            set { _dataLength_unit = value; }
        }
        public void Update()
        {
            // Both lengths must be set first, since their Int32.MinValue defaults fail these
            // checks.
            if (_dataLength_smp < 2)
                throw new Exception("Signal sample count is too small or not initialized");
            if (_dataLength_unit < 1.0)
                throw new Exception("Signal length (mm) is too short");

            // Reallocated only when the signal count or length in samples changed.
            if (_buffer == null || _buffer.Length != _dataCount*_dataLength_smp)
            {
                _buffer =new ushort[_dataCount * _dataLength_smp];
            }

            // The viewport spans the signal in units horizontally and one unit per signal
            // vertically: offset 10, length 200 and 16 signals give (10,0)-(210,16).
            _Descriptor.InitViewport = new Viewport
            {
                TopLeft = new Point(_dataOffset_unit, 0),
                BottomRight = new Point(_dataOffset_unit + _dataLength_unit, _dataCount)
            };
                _Descriptor.IsImageTransponed = false;
                _Descriptor.DataSize = new Size(_dataLength_smp, _dataCount);

            // Refresh publishes the new descriptor before the zoom is reset to the initial
            // viewport.
            _Descriptor.Refresh();
            _ZoomController.SetInitZoom();
        }

        public short[] SignalData
        {
            set
            {
                // Null or wrongly sized input is replaced by zeros, which after the shift show as
                // mid-scale.
                if (value == null || value.Length != _dataCount*_dataLength_smp)
                {
                    value = new short[_dataCount*_dataLength_smp];
                }
                _buffer = new ushort[_dataCount * _dataLength_smp];
                for (int i = 0; i < value.Length; i++)
                {
                    // Shift by the amplitude: with 256, -256 maps to 0, 0 maps to 256 and 255 maps
                    // to 511.
                    _buffer[i] = (ushort)( value[i] + _MaxAmpValue );
                }
                _DataRenderLayer.SetData(_buffer, 0);
            }
        }

        public Color CursorColor
        {
            set { _CursorLayer.CursorColor = value; }
        }

        public bool CursorInteractable
        {
            set
            {
                _CursorLayer.IsInteractable = value;
                // Interactability decides where the left-button commands go, so the routing is
                // refreshed.
                FixMouseCommand();
            }
        }
        public int CursorPositionX
        {
            set
            {
                _CursorLayer.Position = new Point(value, _CursorLayer.Position.Y);
            }
        }
        public int CursorPositionY
        {
            set
            {
                // Skips when value already lies in [floor(Y), ceil(Y)). With Y at 3.4, value 3 is
                // skipped; with Y exactly 3, floor and ceil are equal, the range is empty and the
                // position is always set.
                if (Math.Floor(_CursorLayer.Position.Y) <= value && value < Math.Ceiling(_CursorLayer.Position.Y))
                {
                    // no change
                    return;
                }
                _CursorLayer.Position = new Point( _CursorLayer.Position.X , value);
            }
        }

    }
}
