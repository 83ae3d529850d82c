/*
 * Copies pixels between a byte buffer holding four bytes per pixel, with rows packed end to end,
 * and a 32-bit ARGB Bitmap locked in memory. Both methods work row by row and find each row start
 * from the absolute stride, so any padding the bitmap keeps after a row is skipped rather than
 * copied. UpdateColorDataInBitmap reads the pixels into a buffer, lets a callback edit the buffer,
 * then writes it back before unlocking.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace BitmapRenderer
{
    public static class BitmapHelper
    {
        public static Bitmap ConvertColorDataToBitmap(byte[] image, int imageWidth, int imageHeight)
        {
            var bmp = new Bitmap(imageWidth, imageHeight, PixelFormat.Format32bppArgb);
            var bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);
            var ptr = bmpData.Scan0;
            for (int i = 0; i < bmp.Height; i++)
            {
                var targetPtr = ptr + (i * Math.Abs(bmpData.Stride));
                // The source offset is the row times Width*4, so the input must hold at least
                // Width*Height*4 bytes; a 100x50 image needs 20000.
                Marshal.Copy(image, i * bmp.Width * 4, targetPtr, bmp.Width * 4);
            }
            bmp.UnlockBits(bmpData);

            return bmp;
        }

        public static void UpdateColorDataInBitmap(Bitmap bmp, Action<byte[]> updater)
        {
            // The buffer size assumes four bytes per pixel, which holds for the Format32bppArgb
            // bitmaps that RenderBitmap creates.
            var image = new byte[bmp.Width * bmp.Height * 4];
            var bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, bmp.PixelFormat);
            var ptr = bmpData.Scan0;
            for (int i = 0; i < bmp.Height; i++)
            {
                Marshal.Copy(ptr + i * Math.Abs(bmpData.Stride), image, i * bmp.Width * 4, bmp.Width * 4);
            }

            // The callback runs while the bits are still locked, and its edits reach the bitmap
            // only through the copy-back loop below.
            updater(image);

            for (int i = 0; i < bmp.Height; i++)
            {
                var targetPtr = ptr + (i * Math.Abs(bmpData.Stride));
                Marshal.Copy(image, i * bmp.Width * 4, targetPtr, bmp.Width * 4);
            }
            bmp.UnlockBits(bmpData);
        }
    }
}
