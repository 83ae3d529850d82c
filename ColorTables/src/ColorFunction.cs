using System;
using System.Drawing;

namespace ColorTables
{
    /// <summary>
    /// Looks up the colour of a 16-bit value in a colour table, after a gain in decibels (0 keeps
    /// the value) and a threshold in percent of the table range (values below it take the colour
    /// of the range's start). The colours of all 65536 values are kept and rebuilt on a change.
    /// </summary>
    public class ColorFunction
    {
        private ColorTable _table = ColorTable.GrayScale;
        private float _gain = 1.0f;
        private float _threshold = 0.0f;
        private Color[] _colors;

        public void SetUserColorTable(ColorTable table)
        {
            _table = table;
            _colors = null;
        }

        public void SetGain(float gain)
        {
            _gain = (float)Math.Pow(10.0, gain / 20.0);
            _colors = null;
        }

        public void SetThreshold(float threshold)
        {
            _threshold = threshold;
            _colors = null;
        }

        public Color GetValue(ushort value)
        {
            if (_colors == null)
                _colors = CreateColors();
            return _colors[value];
        }

        /// <summary>
        /// Four bytes in the B,G,R,A order of the bitmaps.
        /// </summary>
        public byte[] GetValueBytes(ushort value)
        {
            Color c = GetValue(value);
            return new byte[] { c.B, c.G, c.R, c.A };
        }

        /// <summary>
        /// Packed for GL as 0xAABBGGRR.
        /// </summary>
        public uint GetValueGL(ushort value)
        {
            Color c = GetValue(value);
            return (uint)c.A << 24 | (uint)c.B << 16 | (uint)c.G << 8 | c.R;
        }

        private Color[] CreateColors()
        {
            var colors = new Color[ushort.MaxValue + 1];
            float range = Math.Max(1, _table.maxValue - _table.minValue);
            for (int v = 0; v < colors.Length; v++)
            {
                float percent = (v * _gain - _table.minValue) * 100f / range;
                if (percent < _threshold)
                    percent = 0;
                colors[v] = _table.GetColor(Math.Max(0f, Math.Min(100f, percent)));
            }
            return colors;
        }
    }
}
