/*
 * Adapts FarmRenderer to the rendering-engine context interface. Setters forward unchanged, and
 * Render wraps the pixel bytes and the bitmap size into a ColorData, or returns null when the
 * renderer produced nothing.
 */
using ColorTables;
using VisualizationComponentInterfaces;

namespace SignalViewControlLibrary
{
    public class FarmRenderingContext : IRenderingContext<ColorData>
    {
        protected FarmRenderer _renderer;
        public FarmRenderingContext()
        {
            _renderer = new FarmRenderer();
        }

        public void SetColorTable(ColorTable ct)
        {
            _renderer.SetColorTable(ct);
        }

        public void SetBitmapSize(int width, int height)
        {
            _renderer.SetBitmapSize(width, height);
        }

        public void SetDataSize(int width, int height)
        {
            _renderer.SetDataSize(width,height);
        }

        /// <summary>
        /// Offset and length count samples within each row; FarmInterpolator shortens a window that
        /// runs past the row end.
        /// </summary>
        public void SetPan(int offset, int length)
        {
            _renderer.PanOffset = offset;
            _renderer.PanLength = length;
        }

        public void SetData(ushort[] data)
        {
            _renderer.SetData(data);
        }

        public ColorData Render()
        {
            byte[] colors = _renderer.RenderColors();
            // Null comes through when the bitmap is smaller than 10 pixels in either direction.
            if (colors == null)
                return null;
            return new ColorData
            {
                Width = _renderer.ImageWidth,
                Height = _renderer.ImageHeight,
                ColorDataArray = colors
            };
        }
    }
}
