/*
 * Builds a signal view whose layer stack adds a diagnostic gates layer, turns on horizontal zoom,
 * and routes left mouse actions from the mouse layer to the area layer. The gate colors and gate
 * data set on this controller are forwarded to that gates layer, so they can be set only after
 * InitLayers has created it.
 */
using System.Collections.Generic;
using DataViewControlLayering;
using DataViewControlLayering.Zoom;
using DataViewControlsDrawingLayers;
using WPFShared;

namespace SignalViewControlLibrary
{
    public class SignalDiagnosticViewController : SignalViewBaseController
    {
        protected SignalDiagnosticGatesLayer _GatesLayer;

        public SignalDiagnosticViewController() : base(false)
        {
        }

        protected override List<ViewControlLayer> InitLayers()
        {
            InitCommonLayers();

            _GatesLayer = new SignalDiagnosticGatesLayer();

            // The gates layer is the only layer created here; it sits after the rules layer and
            // before the area and mouse layers in the returned list.
            return new List<ViewControlLayer>
            {
                _GridLayer,
                _DataRenderLayer,
                _RulesLayer,
                _GatesLayer,
                _AreaLayer,
                _MouseLayer
            };
        }

        protected override void InitZoom()
        {
            _ZoomController = new SignalZoomController(new SignalHorizontalZoomHelper());
            _ZoomController.SetViewDescriptor(_Descriptor);
            _ZoomController.IsZoomOn = true;
        }

        protected override void RegisterLayersEvents()
        {
            // Double-click goes to the area layer's command, and a zoom reset raised there
            // restores the initial zoom; both are wired before the base registration runs.
            _MouseLayer.MouseDoubleClickLeftCommand = _AreaLayer.MouseDoubleClickLeftCommand;
            _AreaLayer.ZoomResetEvent += AreaLayer_ZoomResetEvent;
            base.RegisterLayersEvents();
        }


        private void AreaLayer_ZoomResetEvent()
        {
            _ZoomController.SetInitZoom();
        }

        protected override void FixMouseCommand()
        {
            _MouseLayer.MouseDownLeftCommand = _AreaLayer.MouseDownLeftCommand;
            _MouseLayer.MouseUpLeftCommand = _AreaLayer.MouseUpLeftCommand;
            _MouseLayer.MouseMovePressedLeftButtonCommand = _AreaLayer.MouseMovePressedLeftCommand;
        }


        public override void Dispose()
        {
            // Null-conditional because Dispose may run before InitLayers has created the layer.
            _GatesLayer?.Dispose();

            base.Dispose();
        }

        protected override void FixZoom()
        {
            _ZoomController.SetInitZoom();
        }

        public float MaxZoomFactor
        {
            set { _ZoomController.MaxZoomFactor = value; }
        }

        public void SetInitZoom()
        {
            _ZoomController.SetInitZoom();
        }

        public System.Windows.Media.Color GateColor
        {
            set { _GatesLayer.GateColor = value; }
        }
        public System.Windows.Media.Color GateErrorColor
        {
            set { _GatesLayer.GateErrorColor = value; }
        }
        public DiagnosticGates Gates
        {
            set { _GatesLayer.Gates = value; }
        }
    }
}
