/*
 * Fixes the single-curve renderer to unsigned 16-bit samples; it adds no behavior.
 */
using System;

namespace BitmapRenderer
{
    public class SingleChartUnsign : SingleChartBase<UInt16>
    {

    }
}
