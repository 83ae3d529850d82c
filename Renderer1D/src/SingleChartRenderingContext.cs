/*
 * Single-curve counterpart of the multi-chart context. Every setter forwards to one
 * SingleChartUnsign, which is created with background and grid off. There are no curve ids here.
 * Instead there are extra settings for the viewport, filling, fill opacity, gain and colour. The
 * ColorData subclass returns the rendered colour bytes with the image size, or null when the
 * renderer produces nothing.
 */
namespace Renderer1D
{
    using BitmapRenderer;
    using System.Drawing;
    using VisualizationComponentInterfaces;

    public abstract class SingleChartRenderingContextBase<T> : IRenderingContext1D<T>
    {
        protected SingleChartUnsign _renderer;

        public SingleChartRenderingContextBase()
        {
            this._renderer = new SingleChartUnsign();
            this._renderer.IsBackgroundOn = false;
            this._renderer.IsGridOn = false;
        }

        public void SetBitmapSize(int width, int height)
        {
            this._renderer.SetBitmapSize(width, height);
        }

        public void SetDataSize(int width, int height)
        {
            this._renderer.SetDataSize(width, height);
        }

        /// <summary>
        /// Pan and viewport are separate offset/length pairs on the renderer. SetPan writes
        /// PanOffset/PanLength, while SetViewport writes VisOffset/VisLength.
        /// </summary>
        public void SetPan(int offset, int length)
        {
            this._renderer.PanOffset = offset;
            this._renderer.PanLength = length;
        }

        public void SetViewport(int offset, int length)
        {
            this._renderer.VisOffset = offset;
            this._renderer.VisLength = length;
        }

        public bool IsVertical
        {
            set { this._renderer.IsVertical = value; }
        }

        public bool IsFilled
        {
            set { this._renderer.IsFilled = value; }
        }

        /// <summary>
        /// The opacity value is passed through with no range checking here.
        /// </summary>
        public int FillOpacity
        {
            set { this._renderer.FillOpacity = value; }
        }

        /// <summary>
        /// The gain value is forwarded unchanged as a float.
        /// </summary>
        public void SetGain(float sg)
        {
            this._renderer.SetGain(sg);
        }

        public Color ChartColor
        {
            set { this._renderer.CurveColor = value; }
        }

        /// <summary>
        /// The array is passed straight to the renderer without being copied here.
        /// </summary>
        public void SetData(ushort[] data)
        {
            this._renderer.SetData(data);
        }

        public void SetCurveVisibility(bool visible)
        {
            this._renderer.CurveVisible = visible;
        }
        
        public abstract T Render();
    }

    public class SingleChartRenderingContext : SingleChartRenderingContextBase<ColorData>
    {
        public override ColorData Render()
        {
            // A null result from RenderColors becomes a null ColorData, so callers must handle it.
            byte[] array = this._renderer.RenderColors();

            if (array == null)
            {
                return null;
            }

            // Width and Height are read after rendering, so they match the returned array.
            return new ColorData()
            {
                Width = this._renderer.ImageWidth,
                Height = this._renderer.ImageHeight,
                ColorDataArray = array
            };
        }
    }
}
