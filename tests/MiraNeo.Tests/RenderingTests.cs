/*
 * Tests two renderers. Interpolation1D.Interpolate writes a signed signal into a ushort buffer
 * that holds one column after another. SingleChartUnsign is set up with its data size, bitmap
 * size, colour, visibility and data, and then turns an unsigned curve into a Bitmap.
 */
using System.Drawing;
using BitmapRenderer;
using InterpolationAlgorithms;
using Xunit;

namespace MiraNeo.Tests
{
    public class RenderingTests
    {
        [Fact]
        public void SignedInterpolationDrawsAConstantSignalOnOneRow()
        {
            var input = new short[11];
            for (int i = 0; i < input.Length; i++) input[i] = 500;
            var output = new ushort[101 * 200];

            Interpolation1D.Interpolate(input, 11, 1000, 0, 11, 0, 11, output, 101, 200, 1f);

            // medVal 100, scale 99/1000: +500 lands on row 100 - 49.5, columns are 200 values long.
            int column = 50 * 200;
            // The curve lies between rows 50 and 51, so the intensity may be split across both;
            // only their sum is checked.
            Assert.True(output[column + 50] + output[column + 51] > 200);
            // Rows 100 and 10 are far from the curve and must stay zero.
            Assert.Equal(0, output[column + 100]);
            Assert.Equal(0, output[column + 10]);
        }

        [Fact]
        public void UnsignedChartRendersTheCurveIntoABitmapAtItsValueRow()
        {
            var chart = new SingleChartUnsign();
            chart.SetDataSize(100, 1000);
            chart.SetBitmapSize(100, 100);
            chart.CurveColor = Color.Red;
            chart.CurveVisible = true;
            var data = new ushort[100];
            for (int i = 0; i < data.Length; i++) data[i] = 500;
            chart.SetData(data);

            using (Bitmap bmp = chart.RenderBitmap())
            {
                // value 500 of 1000 over 100 rows sits on row 50
                Color onCurve = bmp.GetPixel(40, 50);
                Assert.True(onCurve.A > 128 && onCurve.R > 200 && onCurve.G < 50);
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(40, 20).ToArgb());
            }
            // A chart given no sizes or data returns null instead of a bitmap.
            Assert.Null(new SingleChartUnsign().RenderBitmap());
        }
    }
}
