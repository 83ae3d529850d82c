/*
 * Produces a real and an imaginary trace for each vector using a 128-tap kernel pair. Process
 * first rebuilds gptf_re and gptf_im from the current Gauss filter parameters.
 * CalculateGaussPulseFilter then passes each of the VECTOR_COUNT vectors to Convcs1D once per
 * kernel. The real result overwrites pReData and the imaginary one overwrites pImData.
 */
using BasicFunctions;

namespace MiraNeoMatrixCpuLibrary.Maths
{
    public class FiltrationMath
    {
        protected MiraNeoMatrixCpuConstants _pConstants;

        protected int FILTER_LENGTH = 128;

        /// <summary>
        /// Kernel halves are allocated once at FILTER_LENGTH and refilled on every Process call, so
        /// a parameter change takes effect on the next frame.
        /// </summary>
        protected float[] gptf_re;
        protected float[] gptf_im;

        public FiltrationMath(MiraNeoMatrixCpuConstants constants)
        {
            _pConstants = constants;

            gptf_re = new float[FILTER_LENGTH];
            gptf_im = new float[FILTER_LENGTH];
        }

        public void Process(float[] pReData, float[] pImData, IFiltrationMathCpuParameters parameters)
        {
            Gauss.CalculateGaussPulseFilterTransferFunction(FILTER_LENGTH, parameters.GaussFilterAdcFrequency_Hz,
                parameters.GaussFilterUsFrequency_Hz, parameters.GaussFilterBandwidth_Hz, gptf_re, gptf_im);

            CalculateGaussPulseFilter(pReData, pImData);
        }

        protected void CalculateGaussPulseFilter(float[] pReData, float[] pImData)
        {
            // Each vector is copied into in_re so both convolutions read unchanged input, even
            // though the results go back into pReData. The earlier contents of pImData are never
            // read.
            float[] in_re = new float[_pConstants.VECTOR_LENGTH];
            float[] re = new float[_pConstants.VECTOR_LENGTH];
            float[] im = new float[_pConstants.VECTOR_LENGTH];

            for (int i = 0; i < _pConstants.VECTOR_COUNT; i++)
            {
                for (int j = 0; j < _pConstants.VECTOR_LENGTH; j++)
                {
                    in_re[j] = pReData[i * _pConstants.VECTOR_LENGTH + j];
                }

                BasicMathFunctions.Convcs1D(in_re, gptf_re, re);
                BasicMathFunctions.Convcs1D(in_re, gptf_im, im);

                for (int j = 0; j < _pConstants.VECTOR_LENGTH; j++)
                {
                    pReData[i * _pConstants.VECTOR_LENGTH + j] = re[j];
                    pImData[i * _pConstants.VECTOR_LENGTH + j] = im[j];
                }
            }
        }
    }
}
