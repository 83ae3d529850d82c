/*
 * Fixes the single-curve renderer to signed 16-bit samples; it adds no behavior.
 */
using System;

namespace BitmapRenderer
{
    public class SingleChartSign : SingleChartBase<Int16>
    {

    }
}
