/*
 * Layer that draws several charts with one engine and addresses each chart by its Id. Each setter
 * wraps its arguments in a message and queues it through PushMessageToRenderer instead of calling
 * the engine directly.
 */
using System.Drawing;
using RenderingEngine;
using VisualizationComponentInterfaces;
using Renderer1D;

namespace DataViewControlsRenderingLayers1d
{
    public class Multiple1DDataRendererLayer : DataRenderer1DLayer
    {
        protected override IRenderingEngine1D<ColorData> AssignRenderer()
        {
            return new MultipleChartRenderingEngine();
        }

        public void SetChartCount(int count)
        {
            ChartCountMessage msg = new ChartCountMessage
            {
                Count = count
            };

            PushMessageToRenderer(msg);
        }

        public void SetChartColor(int id, System.Windows.Media.Color c)
        {
            ChartColorMessage msg = new ChartColorMessage
            {
                Id = id,
                ChartColor = Color.FromArgb(c.A, c.R, c.G, c.B)
            };

            PushMessageToRenderer(msg);
        }

        public void SetChartVisible(int id, bool v)
        {
            ChartVisibleMessage msg = new ChartVisibleMessage
            {
                Id = id,
                ChartVisible = v
            };

            PushMessageToRenderer(msg);
        }
    }
}
