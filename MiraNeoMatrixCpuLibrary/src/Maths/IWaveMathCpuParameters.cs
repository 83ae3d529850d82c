/*
 * Read-only settings for both wave elimination classes: an on/off switch, ADC frequency, speed and
 * delay.
 */
namespace MiraNeoMatrixCpuLibrary.Maths
{
    public interface IWaveMathCpuParameters
    {
        bool WaveUseSWCompensation { get; }
        int WaveADCFrequency_Hz { get; }
        int WaveSpeed { get; }
        int WaveDelay { get; }
    }
}
