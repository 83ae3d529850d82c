/*
 * TGC settings: ADC frequency in hertz, a float TGC value and an integer delay.
 */
namespace MiraNeoLinearCpuLibrary.Maths
{
    public interface ITgcMathCpuParameters
    {
        int TGCAdcFrequency_Hz { get; }
        float TGC { get; }
        int TGCDelay { get; }
    }
}
