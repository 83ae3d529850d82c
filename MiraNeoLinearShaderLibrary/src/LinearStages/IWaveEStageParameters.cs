/*
 * Read-only inputs that WaveElimitationStage.Process reads: an on/off switch, ADC frequency in
 * hertz, speed and delay.
 */
namespace MiraNeoLinearShaderLibrary.LinearStages
{
    public interface IWaveEStageParameters
    {
        bool WaveUseSWCompensation { get; }
        int WaveADCFrequency_Hz { get; }
        int WaveSpeed { get; }
        int WaveDelay { get; }
    }
}
