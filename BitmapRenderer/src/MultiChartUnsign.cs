/*
 * Fixes the multi-curve renderer to unsigned 16-bit samples; it adds no behavior.
 */
using System;

namespace BitmapRenderer
{
    public class MultiChartUnsign : MultiChartBase<UInt16>
    {

    }
}
