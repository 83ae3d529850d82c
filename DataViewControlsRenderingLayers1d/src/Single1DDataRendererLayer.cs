/*
 * Layer that draws a single chart. Each setter wraps its arguments in a message and queues it
 * through PushMessageToRenderer. No message carries a chart Id, unlike in the multiple-chart
 * layer.
 */
using System.Drawing;
using RenderingEngine;
using VisualizationComponentInterfaces;
using Renderer1D;

namespace DataViewControlsRenderingLayers1d
{
    public class Single1DDataRendererLayer : DataRenderer1DLayer
    {
        protected override IRenderingEngine1D<ColorData> AssignRenderer()
        {
            return new SingleChartRenderingEngine();
        }

        public void SetChartColor(System.Windows.Media.Color c)
        {
            // Only the colour is set, converted channel by channel with its alpha kept.
            ChartColorMessage msg = new ChartColorMessage
            {
                ChartColor = Color.FromArgb(c.A, c.R, c.G, c.B)
            };

            PushMessageToRenderer(msg);
        }

        public void SetChartFillig(bool isFilled, int fillOpacity)
        {
            ChartFillingMessage msg = new ChartFillingMessage
            {
                IsFilled = isFilled,
                FillOpacity = fillOpacity
            };
            PushMessageToRenderer(msg);
        }

        /// <summary>
        /// Start and length are sent unchanged as a ViewPortMessage, unlike UpdateViewport, which
        /// derives them from the current viewport and sends a ZoomHorizonalMessage.
        /// </summary>
        public void SetDataViewPort(int start, int length)
        {
            var msg = new ViewPortMessage
            {
                Start = start,
                Length = length
            };
            this.PushMessageToRenderer(msg);
        }

        public void SetChartVisible(bool v)
        {
            ChartVisibleMessage msg = new ChartVisibleMessage
            {
                ChartVisible = v
            };

            PushMessageToRenderer(msg);
        }

        public void SetSoftwareGain(int value)
        {
            // The value is passed to the engine as given, with no range check.
            SGMessage msg = new SGMessage 
            {
                SG = value
            };

            PushMessageToRenderer(msg);
        }
    }
}
