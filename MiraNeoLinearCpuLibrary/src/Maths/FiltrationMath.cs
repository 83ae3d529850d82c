/*
 * Applies a 128-tap complex Gauss pulse filter to every vector. The transfer function is rebuilt
 * from the current parameters on each Process call. Each vector is then convolved with the real
 * and imaginary taps: the real result replaces the vector in place, and the imaginary result fills
 * the matching slice of the second buffer.
 */
using BasicFunctions;
using MiraNeoLinearCpuLibrary;

namespace MiraNeoLinearCpuLibrary.Maths
{
    public class FiltrationMath
    {
        protected MiraNeoLinearCpuConstants _pConstants;

        protected float[] gptf_re;
        protected float[] gptf_im;

        protected int FILTER_LENGTH = 128;

        public FiltrationMath(MiraNeoLinearCpuConstants constants)
        {
            this._pConstants = constants;

            gptf_re = new float[FILTER_LENGTH];
            gptf_im = new float[FILTER_LENGTH];
        }

        public void Process(float[] pReData, float[] pImData, IFiltrationMathCpuParameters parameters)
        {
            // Because this is rebuilt on every call, parameter changes take effect on the next
            // frame.
            BasicFunctions.Gauss.CalculateGaussPulseFilterTransferFunction(FILTER_LENGTH,
                                               parameters.GaussFilterAdcFrequency_Hz, parameters.GaussFilterUsFrequency_Hz,
                                               parameters.GaussFilterBandwidth_Hz, gptf_re, gptf_im);   //construct gauFilter 
            CalculateGaussPulseFilter(pReData, pImData);
        }

        protected void CalculateGaussPulseFilter(float[] pReData, float[] pImData)
        {
            // Scratch buffers are allocated per call. The vector is copied out first so that both
            // convolutions read the original samples before pReData is overwritten.
            float[] rpSignal = new float[_pConstants.VECTOR_LENGTH];
            float[] rpFiltredSignal = new float[_pConstants.VECTOR_LENGTH];
            float[] ipFiltredSignal = new float[_pConstants.VECTOR_LENGTH];

            for (int i = 0; i < _pConstants.VECTOR_COUNT; i++)
            {
                for (int j = 0; j < _pConstants.VECTOR_LENGTH; j++)
                {
                    rpSignal[j] = pReData[i * _pConstants.VECTOR_LENGTH + j];
                }

                BasicMathFunctions.Convcs1D(rpSignal, gptf_re, rpFiltredSignal);
                BasicMathFunctions.Convcs1D(rpSignal, gptf_im, ipFiltredSignal);

                for (int j = 0; j < _pConstants.VECTOR_LENGTH; j++)
                {
                    pReData[i * _pConstants.VECTOR_LENGTH + j] = rpFiltredSignal[j];
                    pImData[i * _pConstants.VECTOR_LENGTH + j] = ipFiltredSignal[j];
                }
            }
        }
    }
}
