namespace MiraNeoDiagnostics
{
    /// <summary>
    /// Averaged time from the first network chunk of a data block to the full block, and the
    /// averaged byte count of those chunks.
    /// </summary>
    public class TimeForOneDataBlock
    {
        /// <summary>
        /// Milliseconds.
        /// </summary>
        public int TimeSpent { get; set; }

        public int BytesCount { get; set; }
    }
}
