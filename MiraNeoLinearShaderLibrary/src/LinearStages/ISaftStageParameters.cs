/*
 * Read-only settings for the Saft stage: height and left position in millimetres, delay, speed,
 * ADC frequency and signal length.
 */
namespace MiraNeoLinearShaderLibrary.LinearStages
{
    public interface ISaftStageParameters
    {
        float SaftHeight_mm { get; }
        float SaftLeft_mm { get; }

        float SaftDelay { get; }
        float SaftSpeed { get; }

        float SaftADCFrequency_Hz { get; }
        int SaftSignalLength { get; }
    }
}
