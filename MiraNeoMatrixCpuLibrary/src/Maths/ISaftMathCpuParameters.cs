/*
 * Read-only settings that SaftTriangleNMath.Process passes into each pixel's SAFT sum, including
 * region size in millimetres and a sample limit.
 */
namespace MiraNeoMatrixCpuLibrary.Maths
{
    public interface ISaftMathCpuParameters
    {
        float SaftHeight_mm { get; }
        float SaftLeft_mm { get; }
        float SaftDelay { get; }
        float SaftSpeed { get; }
        float SaftADCFrequency_Hz { get; }
        bool SaftCrackDetection { get; }
        int SaftSignalLength { get; }
    }
}
