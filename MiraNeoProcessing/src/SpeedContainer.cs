/*
 * Gives the linear shader speed handler the ADC frequency from SaftConfig. The handler writes
 * measured speed and delay back into the config through set-only properties.
 */
using MiraNeoLinearShaderLibrary;
using MiraNeoLinearShaderLibrary.SpeedStages;

namespace MiraNeoProcessing
{
    public class SpeedContainer : ISpeedContainer
    {
        protected SaftConfig _config;

        public SpeedContainer(SaftConfig config)
        {
            _config = config;
        }

        public int WaveADCFrequency_Hz => _config.m_ADCFrequency_Hz;

        public int MeasuredSpeed
        {
            set { _config.m_MeasuredSpeed = value; }
        }

        public int MeasuredDelay
        {
            set { _config.m_MeasuredDelay = value; }
        }
    }
}
