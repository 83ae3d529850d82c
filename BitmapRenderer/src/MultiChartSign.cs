/*
 * Fixes the multi-curve renderer to signed 16-bit samples; it adds no behavior.
 */
using System;

namespace BitmapRenderer
{
    public class MultiChartSign : MultiChartBase<Int16>
    {

    }
}
