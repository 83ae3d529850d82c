using System.Collections.Generic;
using System.Drawing;

namespace ColorTables
{
    /// <summary>
    /// A colour table: colours keyed by percentage (0 to 100) of the value range minValue..maxValue.
    /// Between two keys the colour is interpolated linearly. Each static table is a new instance,
    /// so a caller may change its range without changing the table of another view.
    /// </summary>
    public class ColorTable
    {
        public SortedDictionary<float, Color> table = new SortedDictionary<float, Color>();
        public ushort minValue = 0;
        public ushort maxValue = ushort.MaxValue;

        public ColorTable()
        {
        }

        public ColorTable(params Color[] colors)
        {
            // The colours are spread evenly over 0..100 percent.
            for (int i = 0; i < colors.Length; i++)
            {
                table.Add(colors.Length > 1 ? 100f * i / (colors.Length - 1) : 0f, colors[i]);
            }
        }

        public static ColorTable GrayScale
        {
            get { return new ColorTable(Color.Black, Color.White); }
        }

        public static ColorTable IdealColorTable
        {
            get { return new ColorTable(Color.White, Color.Blue, Color.Lime, Color.Yellow, Color.Red); }
        }

        public static ColorTable ACSColorTable
        {
            get { return new ColorTable(Color.Black, Color.Blue, Color.Cyan, Color.Yellow, Color.Red); }
        }

        public static ColorTable RALNONOColorTable
        {
            get { return new ColorTable(Color.White, Color.Yellow, Color.Orange, Color.Red); }
        }

        /// <summary>
        /// The colour at a percentage of the range, clamped to the first and the last key.
        /// </summary>
        public Color GetColor(float percent)
        {
            bool first = true;
            float prevKey = 0;
            Color prev = Color.Black;
            foreach (var entry in table)
            {
                if (percent <= entry.Key)
                {
                    if (first || entry.Key == prevKey)
                        return entry.Value;
                    float m = (percent - prevKey) / (entry.Key - prevKey);
                    return Color.FromArgb(
                        (int)(prev.A + (entry.Value.A - prev.A) * m + 0.5f),
                        (int)(prev.R + (entry.Value.R - prev.R) * m + 0.5f),
                        (int)(prev.G + (entry.Value.G - prev.G) * m + 0.5f),
                        (int)(prev.B + (entry.Value.B - prev.B) * m + 0.5f));
                }
                first = false;
                prevKey = entry.Key;
                prev = entry.Value;
            }
            return prev;
        }
    }
}
