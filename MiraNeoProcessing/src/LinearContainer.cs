/*
 * Maps SaftConfig onto the linear shader library's container interface. Every getter reads the
 * shared config on each access, so config changes made between runs are seen on the next read. The
 * set-only InputOverflow lets the library write an overflow flag back into m_bADCOverflow. One ADC
 * frequency feeds the wave, Gauss filter, TGC and SAFT stages.
 */
using MiraNeoLinearShaderLibrary;
using MiraNeoLinearShaderLibrary.LinearStages;

namespace MiraNeoProcessing
{
    public class LinearContainer : ILinearContainer
    {
        protected SaftConfig _config;

        public LinearContainer(SaftConfig config)
        {
            _config = config;
        }

        /// <summary>
        /// Set-only: the library reports overflow here, and the flag is read back from the config
        /// itself.
        /// </summary>
        public bool InputOverflow
        {
            set { _config.m_bADCOverflow = value; }
        }

        public int ImageWidth => _config.m_SaftArea_px_Width;

        public int ImageHeight => _config.m_SaftArea_px_Height;


        public bool WaveUseSWCompensation => _config.m_bSWCompensation;

        public int WaveADCFrequency_Hz => _config.m_ADCFrequency_Hz;

        public int WaveSpeed => _config.Velocity;

        public int WaveDelay => _config.Delay;


        public int GaussFilterAdcFrequency_Hz => _config.m_ADCFrequency_Hz;

        public int GaussFilterUsFrequency_Hz => _config.m_FilterFrequency;

        public int GaussFilterBandwidth_Hz => _config.m_FilterBandwidth;


        public int TGCAdcFrequency_Hz => _config.m_ADCFrequency_Hz;

        public float TGC => _config.m_fTgc;

        public int TGCDelay => _config.m_fTgcDelay;



        public float SaftHeight_mm => _config.m_SaftArea_mm_Height;

        public float SaftLeft_mm => _config.m_SaftArea_mm_Left;

        public float SaftDelay => _config.Delay;

        public float SaftSpeed => _config.Velocity;

        /// <summary>
        /// The int ADC frequency is widened to float for the SAFT stage, as are Delay and Velocity
        /// above.
        /// </summary>
        public float SaftADCFrequency_Hz => _config.m_ADCFrequency_Hz;

        public int SaftSignalLength => _config.m_SignalLength;

        public int SmoothingKernelSize => _config.m_2DFilterSize;
    }
}
