/*
 * Exposes a read-only ADC frequency in hertz, the only member ISpeedContainer inherits.
 */
namespace MiraNeoLinearShaderLibrary.SpeedStages
{
    public interface IWaveCStageParameters
    {
        int WaveADCFrequency_Hz { get; }
    }
}
