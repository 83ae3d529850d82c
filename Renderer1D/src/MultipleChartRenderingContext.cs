/*
 * Adapts a multi-curve chart renderer to the one-dimensional rendering-context interface. Each
 * setter forwards straight to a single MultiChartUnsign instance created in the base constructor,
 * with background and grid switched off there. The two subclasses differ only in output: one packs
 * the renderer's colour bytes with the image size into a ColorData, the other returns the
 * renderer's Bitmap.
 */
namespace Renderer1D
{
    using BitmapRenderer;
    using System.Drawing;
    using VisualizationComponentInterfaces;

    public abstract class MultipleChartRenderingContextBase<T> : IRenderingContext1D<T>
    {
        /// <summary>
        /// The setters below and both Render overrides all act on this one renderer instance.
        /// </summary>
        protected MultiChartUnsign _renderCore;

        public MultipleChartRenderingContextBase()
        {
            this._renderCore = new MultiChartUnsign();
            // Background and grid are turned off at construction, and nothing in these classes
            // turns them back on.
            this._renderCore.IsBackgroundOn = false;
            this._renderCore.IsGridOn = false;
        }

        public bool IsVertical
        {
            set { this._renderCore.IsVertical = value; }
        }

        public void SetDataSize(int width, int height)
        {
            this._renderCore.SetDataSize(width, height);
        }

        /// <summary>
        /// Offset and length are written as two separate property assignments.
        /// </summary>
        public void SetPan(int offset, int length)
        {
            this._renderCore.PanOffset = offset;
            this._renderCore.PanLength = length;
        }

        public void SetBitmapSize(int width, int height)
        {
            this._renderCore.SetBitmapSize(width, height);
        }

        /// <summary>
        /// Sets how many curves there are. The id arguments of the methods below select one of
        /// those curves.
        /// </summary>
        public void SetCurveCount(int count)
        {
            this._renderCore.ChartCount = count;
        }

        public void SetCurveColor(int id, Color color)
        {
            this._renderCore.SetCurveColor(id, color);
        }

        public void SetCurveVisibility(int id, bool visible)
        {
            this._renderCore.SetCurveVisible(id, visible);
        }

        /// <summary>
        /// Each curve gets its own visible window, given as a start and a length.
        /// </summary>
        public void SetCurveVisibilityRange(int id, int start, int length)
        {
            this._renderCore.SetVisibilityRange(id, start, length);
        }

        public void SetData(int id, ushort[] data)
        {
            this._renderCore.SetData(id, data);
        }

        public abstract T Render();
    }

    public class MultipleChartRenderingContext : MultipleChartRenderingContextBase<ColorData>
    {
        public override ColorData Render()
        {
            // RenderColors can return null. In that case Render also returns null rather than an
            // empty ColorData, so callers must check for it.
            byte[] array = this._renderCore.RenderColors();
            
            if (array == null)
            {
                return null;
            }
            
            // Width and Height are read from the renderer right after rendering, so they describe
            // the array that was just produced.
            return new ColorData()
            {
                Width = this._renderCore.ImageWidth,
                Height = this._renderCore.ImageHeight,
                ColorDataArray = array
            };
        }
    }

    public class MultipleChartRenderingContextBitmap : MultipleChartRenderingContextBase<Bitmap>
    {
        public override Bitmap Render()
        {
            // The renderer's result is returned as is, with no null check.
            return this._renderCore.RenderBitmap();
        }
    }
}
