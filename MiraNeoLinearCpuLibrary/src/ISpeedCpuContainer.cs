/*
 * Reads the wave ADC frequency and accepts a measured speed and delay as write-only values.
 */
using MiraNeoLinearCpuLibrary.Maths;

namespace MiraNeoLinearCpuLibrary
{
    public interface ISpeedCpuContainer : IWaveCMathCpuParameters
    {
        int MeasuredSpeed { set; }
        int MeasuredDelay { set; }
    }
}
