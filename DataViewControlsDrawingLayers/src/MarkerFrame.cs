/*
 * Data holders for overlays: a labelled world rectangle with a line style, drawn by the frames
 * layer, and a named span with a level.
 */
using System.Windows;
using VisualControlElements;

namespace DataViewControlsDrawingLayers
{
    public class MarkerFrame : DrawableObject
    {
        public string MarkerFrameId;

        public Rect Frame;
        public string Label;
        public LinePattern LineType;

        public override string ToString()
        {
            // Prints top, left, width and height with two decimals, e.g. "A:(1.00, 2.50, 3.00,
            // 4.00)".
            return Label + ":(" + string.Format("{0:0.00}, {1:0.00}, {2:0.00}, {3:0.00}", Frame.Top, Frame.Left, Frame.Width, Frame.Height) + ")";
        }
    }

    public class LevelGate : DrawableObject
    {
        public string Name;
        public double From;
        public double To;
        public double Level;
        public string Label;
        public double Length { get { return To - From; } }
    }
}
