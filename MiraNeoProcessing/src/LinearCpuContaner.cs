/*
 * Maps SaftConfig onto the linear CPU library's container interface, field for field as
 * LinearContainer does for the shader library. Getters read the shared config on every access. The
 * set-only InputOverflow writes the library's overflow flag back into m_bADCOverflow.
 */
using MiraNeoLinearCpuLibrary;
using MiraNeoLinearCpuLibrary.Maths;

namespace MiraNeoProcessing
{
    public class LinearCpuContaner : ILinearCpuContainer
    {
        protected SaftConfig _config;

        public LinearCpuContaner(SaftConfig config)
        {
            _config = config;
        }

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

        /// <summary>
        /// Delay and Velocity are ints in the config, widened to float for the SAFT stage.
        /// </summary>
        public float SaftDelay => _config.Delay;

        public float SaftSpeed => _config.Velocity;

        public float SaftADCFrequency_Hz => _config.m_ADCFrequency_Hz;

        public int SaftSignalLength => _config.m_SignalLength;

        public int SmoothingKernelSize => _config.m_2DFilterSize;
    }
}
