/*
 * Collects the data size, the transfer time and five processing stage times, and formats them as
 * invariant-culture strings for display.
 */
using System;
using System.Globalization;

namespace MiraNeoParameters
{
    /// <summary>
    /// Times of the last measurement for the benchmark message: data transfer and the processing
    /// stages (in milliseconds).
    /// </summary>
    public class TimeEstimationContainer
    {
        public int DataSizeBytes { get; set; }
        public TimeSpan DataCollectingTime { get; set; }

        public float ProcessingPrepare { get; set; }
        public float ProcessingNorm { get; set; }
        public float ProcessingSWF { get; set; }
        public float ProcessingGauss { get; set; }
        public float ProcessingSaft { get; set; }

        public string TransferTime_ms => DataCollectingTime.TotalMilliseconds.ToString("F0", CultureInfo.InvariantCulture);

        /// <summary>
        /// Bytes become megabits by * 8 / 1e6, then are divided by seconds; e.g. 5,000,000 bytes in
        /// 2 s gives 20.0. A zero or negative time shows "---" instead of dividing.
        /// </summary>
        public string TransferSpeed_Mbit_per_s =>
            DataCollectingTime.TotalSeconds > 0
                ? (DataSizeBytes * 8 / 1e6 / DataCollectingTime.TotalSeconds).ToString("F1", CultureInfo.InvariantCulture)
                : "---";

        /// <summary>
        /// The total is the plain sum of the five stages, e.g. 1.2 + 3.4 + 0.5 + 2.0 + 10.1 gives
        /// "17.2".
        /// </summary>
        public string ProcessingTime_ms => Format(ProcessingPrepare + ProcessingNorm + ProcessingSWF + ProcessingGauss + ProcessingSaft);
        public string ProcessingPrepareTime_ms => Format(ProcessingPrepare);
        public string ProcessingNormTime_ms => Format(ProcessingNorm);
        public string ProcessingSWFTime_ms => Format(ProcessingSWF);
        public string ProcessingGaussTime_ms => Format(ProcessingGauss);
        public string ProcessingSaftTime_ms => Format(ProcessingSaft);

        /// <summary>
        /// One decimal with a point in any UI language.
        /// </summary>
        private static string Format(float ms) => ms.ToString("F1", CultureInfo.InvariantCulture);
    }
}
