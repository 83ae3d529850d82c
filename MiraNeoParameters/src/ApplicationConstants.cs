namespace MiraNeoParameters
{
    /// <summary>
    /// Sector window sizes. Heights are multiples of 104 mm so that the 416 points of the data
    /// height give whole points per millimetre; the width follows the 928 x 416 point data ratio.
    /// The energy-boosting table extends the standard one with deeper windows.
    /// </summary>
    public static class ApplicationConstants
    {
        public static readonly float[] SECTOR_HEIGHT_RANGES_MM = { 104, 208, 312, 416, 624, 832 };

        public static readonly float[] E_BOOSTING_SECTOR_HEIGHT_RANGES_MM = { 104, 208, 312, 416, 624, 832, 1248, 1664 };

        public const float SECTOR_RATIO_PT = 928f / 416f;

        /// <summary>
        /// Quarter-height steps the window may be panned to each side, per zoom index.
        /// </summary>
        public static readonly int[] PAN_MAX_STEPS = { 2, 2, 2, 2, 2, 2, 2, 2 };
    }
}
