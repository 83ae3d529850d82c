using System.Windows;
using System.Windows.Media;

namespace VisualControlElements
{
    /// <summary>
    /// A drawable object whose outline colour can be set.
    /// </summary>
    public interface IColorizeObjectDO
    {
        Brush Color { get; set; }
    }

    /// <summary>
    /// A drawable object whose line thickness can be set.
    /// </summary>
    public interface IThicknessObjectDO
    {
        double Thickness { get; set; }
    }

    /// <summary>
    /// Base of the objects the layers draw: positions are in pixels of the view's bitmap.
    /// </summary>
    public abstract class ObjectDO : IColorizeObjectDO
    {
        public Brush Color { get; set; } = Brushes.Black;
        public Visibility Visibility { get; set; } = Visibility.Visible;
    }

    /// <summary>
    /// A line from From to To; LinePattern is the dash array, null for a solid line.
    /// </summary>
    public class LineDO : ObjectDO, IThicknessObjectDO
    {
        public Point From { get; set; }
        public Point To { get; set; }
        public double Thickness { get; set; } = 1.0;
        public DoubleCollection LinePattern { get; set; }
    }

    /// <summary>
    /// A text whose top left corner is at Pos.
    /// </summary>
    public class LabelDO : ObjectDO
    {
        public string Label { get; set; }
        public Point Pos { get; set; }
        public FontFamily FontFamily { get; set; }
        public FontWeight FontWeight { get; set; }
        public double FontSize { get; set; }

        public Typeface Typeface
        {
            get { return new Typeface(FontFamily, FontStyles.Normal, FontWeight, FontStretches.Normal); }
        }
    }

    /// <summary>
    /// A label in the views' default font.
    /// </summary>
    public class DefaultLabelDO : LabelDO
    {
        public DefaultLabelDO()
        {
            FontFamily = new FontFamily("Segoe UI");
            FontWeight = FontWeights.Normal;
            FontSize = 12;
        }
    }

    /// <summary>
    /// An unfilled rectangle with its top left corner at Pos.
    /// </summary>
    public class FrameDO : ObjectDO, IThicknessObjectDO
    {
        public Point Pos { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Thickness { get; set; } = 1.0;
        public DoubleCollection LinePattern { get; set; }
    }

    /// <summary>
    /// A filled rectangle with its top left corner at Pos.
    /// </summary>
    public class RectangleDO : FrameDO
    {
        public Brush FillColor { get; set; }
    }

    /// <summary>
    /// A filled polygon through Points.
    /// </summary>
    public class PolygoneDO : ObjectDO, IThicknessObjectDO
    {
        public PointCollection Points { get; set; }
        public Brush FillColor { get; set; }
        public double Thickness { get; set; } = 1.0;
    }
}
