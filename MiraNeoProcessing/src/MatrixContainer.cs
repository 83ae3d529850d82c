/*
 * Maps SaftConfig onto the matrix shader library's container interface. Getters read the shared
 * config on every access. The set-only InputOverflow writes overflow back to m_bADCOverflow.
 * Beyond the linear fields it exposes slice count, crack detection and matrix quality.
 */
using MiraNeoMatrixShaderLibrary;
using MiraNeoMatrixShaderLibrary.Stages;

namespace MiraNeoProcessing
{
    public class MatrixContainer : IMatrixTriangleContainer
    {
        protected SaftConfig _config;

        public MatrixContainer(SaftConfig config)
        {
            _config = config;
        }

        public bool InputOverflow
        {
            set { _config.m_bADCOverflow = value; }
        }

        public int ImageWidth => _config.m_SaftArea_px_Width;

        public int ImageHeight => _config.m_SaftArea_px_Height;

        public int ImageCount => _config.m_SliceCount;

        /// <summary>
        /// Crack detection overrides software compensation: with m_bCrackDetection true this is
        /// false, whatever m_bSWCompensation holds.
        /// </summary>
        public bool WaveUseSWCompensation => !_config.m_bCrackDetection && _config.m_bSWCompensation;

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

        public float SaftADCFrequency_Hz => _config.m_ADCFrequency_Hz;

        /// <summary>
        /// The same crack detection flag reaches the SAFT stage directly.
        /// </summary>
        public bool SaftCrackDetection => _config.m_bCrackDetection;

        public int MatrixQuality => _config.m_MatrixQuality;

        public int SaftSignalLength => _config.m_SignalLength;
    }
}
