// Stand-in for the QuickFont library (not served): the render options of a text label.
using System.Drawing;

namespace QuickFont
{
    public class QFontRenderOptions
    {
        public Color Color { get; set; } = Color.White;
    }
}
