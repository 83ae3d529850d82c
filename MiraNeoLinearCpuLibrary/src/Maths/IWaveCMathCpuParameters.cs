/*
 * Only the wave ADC frequency, which WaveEliminationMath uses to convert the measured speed and
 * delay.
 */
namespace MiraNeoLinearCpuLibrary.Maths
{
    public interface IWaveCMathCpuParameters
    {
        int WaveADCFrequency_Hz { get; }
    }
}
