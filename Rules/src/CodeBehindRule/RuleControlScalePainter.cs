/*
 * Paints a ruler scale into a WPF DrawingContext. The abstract base fills the bounds with a
 * bordered background and formats label text. Each of the four subclasses overrides Draw: it calls
 * the base first, then for each index i draws a tick at positions[i] and places labels[i] beside
 * it on its own side. Each label is centred on its tick. The first and last labels are then pushed
 * back inside a 3-pixel margin so that they stay within the bounds.
 */
using System.Windows.Media;
using System.Windows;


namespace Rules.CodeBehindRule
{
    public abstract class RuleControlScalePainter
    {
        /// <summary>
        /// Tick geometry shared by every side: a tick starts TickOffset pixels from the scale edge
        /// and runs for TickLength pixels, so with the defaults it spans 1 to 6.
        /// </summary>
        int _TickOffset = 1;
        int _TickLength = 5;
        /// <summary>
        /// Label font and size are fixed here and FormatLabel only reads them, so every side draws
        /// 10-point Arial labels.
        /// </summary>
        Typeface _Typeface = new Typeface("Arial");
        double _FontSize = 10;
        Brush _BackgroundBrush = new SolidColorBrush(Colors.LightSkyBlue);
        Brush _BorderBrush = new SolidColorBrush(Colors.Black);
        int _BorderThickness = 1;
        Brush _LabelBrush = new SolidColorBrush(Colors.Black);
        /// <summary>
        /// Pen for every tick line; the border uses a separate pen that Draw builds from
        /// _BorderBrush and _BorderThickness.
        /// </summary>
        public Pen _ScalePen = new Pen(new SolidColorBrush(Colors.Black), 1);

        /// <summary>
        /// Write-only setters; a new brush or thickness shows at the next Draw, because the border
        /// pen is rebuilt on each call.
        /// </summary>
        public Brush BackgroundBrush { set { _BackgroundBrush = value; } }
        public Brush BorderBrush { set { _BorderBrush = value; } }
        public int BorderThickness { set { _BorderThickness = value; } }
        public int TickOffset { get { return _TickOffset; } set { _TickOffset = value; } }
        public int TickLength { get { return _TickLength; } set { _TickLength = value; } }
        /// <summary>
        /// Distance from the scale edge to the far end of a tick, 1 + 5 = 6 by default; labels are
        /// placed against this line.
        /// </summary>
        protected int TickEnd { get { return _TickOffset + _TickLength; } }

        /// <summary>
        /// Only fills and outlines the bounds rectangle and ignores positions and labels;
        /// subclasses call it first so ticks and text paint over the background.
        /// </summary>
        public virtual void Draw(System.Windows.Media.DrawingContext context, Rect bounds, int[] positions, string[] labels)
        {
            Pen borderPen = new Pen(_BorderBrush, _BorderThickness);
            context.DrawRectangle(_BackgroundBrush, borderPen, bounds);
        }

        /// <summary>
        /// Uses the current culture and left-to-right flow; subclasses read the result's Width and
        /// Height for centring and clamping.
        /// </summary>
        public FormattedText FormatLabel(string label)
        {
            return new FormattedText(
            label,
            System.Globalization.CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            _Typeface,
            _FontSize,
            _LabelBrush);
        }
    }

    public class ScalePainterRight : RuleControlScalePainter
    {
        public override void Draw(System.Windows.Media.DrawingContext context, Rect bounds, int[] positions, string[] labels)
        {
            // A zero-width strip returns before anything is drawn, background included.
            if(bounds.Width == 0)
                return;

            base.Draw(context, bounds, positions, labels);
            
            double scalePadding = 3;
            // Tick and label coordinates are measured from the drawing origin, and bounds supplies
            // only width and height; labels is indexed by i, so it needs at least positions.Length
            // entries.
            for (int i = 0; i < positions.Length; i++)
            {
                // Horizontal tick at y = positions[i], from x = TickOffset to TickOffset +
                // TickLength, e.g. 1 to 6.
                context.DrawLine(_ScalePen, new Point(TickOffset, positions[i]), new Point(TickOffset + TickLength, positions[i]));
                FormattedText s = FormatLabel(labels[i]);
                // Centres the text vertically on the tick, e.g. tick 50 with text height 12 gives
                // y = 44.
                double y = positions[i] - s.Height / 2;

                // perform border clamping for first and last element
                if (i == 0 && y < scalePadding)
                {
                    // The first label may not rise above 3 pixels, e.g. tick 0 with height 12
                    // gives y = -6, clamped to 3; with a single tick this branch wins over the
                    // bottom clamp.
                    y = scalePadding;
                }
                else if (i == positions.Length - 1 && y + s.Height > bounds.Height - scalePadding)
                {
                    // The last label must end 3 pixels above the bottom, e.g. height 100, tick
                    // 100, text 12 gives y = 94, and 94 + 12 > 97, so y becomes 85.
                    y = bounds.Height - scalePadding - s.Height;
                }

                context.DrawText(s, new Point(TickOffset + TickLength, y));
            }
        }
    }

    public class ScalePainterLeft : RuleControlScalePainter
    {
        public override void Draw(System.Windows.Media.DrawingContext context, Rect bounds, int[] positions, string[] labels)
        {
            if(bounds.Width == 0)
                return;

            base.Draw(context, bounds, positions, labels);
            
            double scalePadding = 3;
            for (int i = 0; i < positions.Length; i++)
            {
                // Mirrored tick on the right edge, e.g. width 40 gives a tick from 34 to 39.
                double tickStart = bounds.Width - TickEnd;
                double tickEnd = bounds.Width - TickOffset;
                context.DrawLine(_ScalePen, new Point(tickStart, positions[i]), new Point(tickEnd, positions[i]));
                FormattedText s = FormatLabel(labels[i]);
                double y = positions[i] - s.Height / 2;

                // perform border clamping for first and last element
                if (i == 0 && y < scalePadding)
                {
                    y = scalePadding;
                }
                else if (i == positions.Length - 1 && y + s.Height > bounds.Height - scalePadding)
                {
                    y = bounds.Height - scalePadding - s.Height;
                }

                // Right-aligns the text to the tick start: 40 - 1 - 5 - s.Width puts its right
                // edge at x = 34.
                context.DrawText(s, new Point(bounds.Width - TickOffset - TickLength - s.Width, y));
            }
        }
    }

    public class ScalePainterTop : RuleControlScalePainter
    {
        public override void Draw(System.Windows.Media.DrawingContext context, Rect bounds, int[] positions, string[] labels)
        {
            if(bounds.Height == 0)
                return;
                
            base.Draw(context, bounds, positions, labels);

            double scalePadding = 3;
            for (int i = 0; i < positions.Length; i++)
            {
                // Ticks hang from the bottom edge, e.g. height 30 gives y from 24 to 29.
                double tickStart = bounds.Height - TickEnd;
                double tickEnd = bounds.Height - TickOffset;
                context.DrawLine(_ScalePen, new Point(positions[i], tickStart), new Point(positions[i], tickEnd));
                FormattedText s = FormatLabel(labels[i]);
                // Centres the text horizontally on the tick, with the same first/last clamping as
                // the vertical sides, applied along x.
                double x = positions[i] - s.Width / 2;

                // perform border clamping for first and last element
                if (i == 0 && x < scalePadding)
                {
                    x = scalePadding;
                }
                else if (i == positions.Length - 1 && x + s.Width > bounds.Width - scalePadding)
                {
                    x = bounds.Width - scalePadding - s.Width;
                }

                // The text bottom sits at the top of the ticks, i.e. y = 24 - s.Height for a
                // 30-pixel strip.
                context.DrawText(s, new Point(x, (bounds.Height - TickEnd) - s.Height));
            }
        }
    }

    public class ScalePainterBottom : RuleControlScalePainter
    {
        public override void Draw(System.Windows.Media.DrawingContext context, Rect bounds, int[] positions, string[] labels)
        {
            if(bounds.Height == 0)
                return;
                
            base.Draw(context, bounds, positions, labels);

            double scalePadding = 3;
            for (int i = 0; i < positions.Length; i++)
            {
                // Ticks start at the top edge, spanning y = TickOffset to TickEnd (1 to 6 by
                // default).
                context.DrawLine(_ScalePen, new Point(positions[i], TickOffset), new Point(positions[i], TickEnd));
                FormattedText s = FormatLabel(labels[i]);
                double x = positions[i] - s.Width / 2;

                // perform border clamping for first and last element
                if (i == 0 && x < scalePadding)
                {
                    x = scalePadding;
                }
                else if (i == positions.Length - 1 && x + s.Width > bounds.Width - scalePadding)
                {
                    x = bounds.Width - scalePadding - s.Width;
                }

                // Label top is placed at TickEnd, just below the tick ends.
                context.DrawText(s, new Point(x, TickEnd));
            }
        }
    }
}
