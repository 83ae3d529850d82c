/*
 * Inherits a read-only ADC frequency and takes measured speed and delay as write-only values.
 */
using MiraNeoLinearShaderLibrary.SpeedStages;

namespace MiraNeoLinearShaderLibrary
{
    public interface ISpeedContainer :
        IWaveCStageParameters
    {
        int MeasuredSpeed { set; }
        int MeasuredDelay { set; }
    }
}
