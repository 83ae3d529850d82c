/*
 * Read-only time-gain settings for TgcMath: ADC frequency, gain per microsecond and start delay.
 */
namespace MiraNeoMatrixCpuLibrary.Maths
{
    public interface ITgcMathCpuParameters
    {
        int TGCAdcFrequency_Hz { get; }
        float TGC { get; }
        int TGCDelay { get; }
    }
}
