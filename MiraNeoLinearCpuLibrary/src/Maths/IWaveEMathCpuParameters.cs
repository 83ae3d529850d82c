/*
 * When WaveUseSWCompensation is false, WaveEliminationMath does nothing; otherwise it turns
 * WaveSpeed into millimetres per sample and WaveDelay into samples.
 */
namespace MiraNeoLinearCpuLibrary.Maths
{
    public interface IWaveEMathCpuParameters
    {
        bool WaveUseSWCompensation { get; }
        int WaveADCFrequency_Hz { get; }
        int WaveSpeed { get; }
        int WaveDelay { get; }
    }
}
