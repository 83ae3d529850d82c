/*
 * Converts between Color arrays and packed byte arrays that store each pixel as B, G, R, A, the
 * layout used by the bitmap and grid code. UpdateColorData passes colors through such a buffer so
 * that a byte-level callback can edit them in place.
 */
using System;
using System.Drawing;

namespace BitmapRenderer
{
    public static class ColorHelper
    {
        public static void UpdateColorData(Color[] colors, Action<byte[]> updater)
        {
            var image = ConvertColorsToByte(colors);
            updater(image);
            for(int i=0;i<colors.Length;i++)
            {
                // The bytes are read back at the same offsets ConvertColorsToByte used (B at +0 up
                // to A at +3), so an untouched buffer gives back the original colors.
                colors[i] = Color.FromArgb(image[i * 4 + 3], image[i * 4 + 2], image[i * 4 + 1], image[i * 4]);
            }
        }

        public static int[] ConvertColorsToInt(Color[] colors)
        {
            var length = colors.Length;
            var result = new int[length];
            for (int j = 0; j < length; j++)
            {
                // ToArgb packs alpha into the high byte, so opaque red becomes 0xFFFF0000.
                result[j] = colors[j].ToArgb();
            }

            return result;
        }

        public static byte[] ConvertColorsToByte(Color[] colors)
        {
            byte[] result = new byte[colors.Length * 4];
            for (int j = 0; j < colors.Length; j++)
            {
                result[j * 4 + 3] = colors[j].A;
                result[j * 4 + 2] = colors[j].R;
                result[j * 4 + 1] = colors[j].G;
                result[j * 4] = colors[j].B;
            }
            return result;
        }
    }
}
