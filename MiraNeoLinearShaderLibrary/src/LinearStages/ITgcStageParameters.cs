/*
 * Read-only TGC settings: integer ADC frequency in hertz, float TGC value and integer delay.
 */
namespace MiraNeoLinearShaderLibrary.LinearStages
{
    public interface ITgcStageParameters
    {
        int TGCAdcFrequency_Hz { get; }
        float TGC { get; }
        int TGCDelay { get; }
    }
}
