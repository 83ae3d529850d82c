/*
 * Read-only SAFT settings: height and left offset in millimetres, delay, speed, a float ADC
 * frequency and an integer signal length.
 */
namespace MiraNeoLinearCpuLibrary.Maths
{
    public interface ISaftMathCpuParameters
    {
        float SaftHeight_mm { get; }
        float SaftLeft_mm { get; }
        float SaftDelay { get; }
        float SaftSpeed { get; }
        float SaftADCFrequency_Hz { get; }
        int SaftSignalLength { get; }
    }
}
