/*
 * Divides each vector by the standard deviation of its own samples in the window from offset
 * STD_BEGIN to STD_END, as returned by GetSTD_BE, so that all vectors reach a comparable level
 * before the later steps.
 */
using BasicFunctions;
using MiraNeoLinearCpuLibrary;

namespace MiraNeoLinearCpuLibrary.Maths
{
    public class NormalizationMath
    {
        protected MiraNeoLinearCpuConstants _pConstants;

        protected int STD_BEGIN = 499;
        protected int STD_END = 1024;

        public NormalizationMath(MiraNeoLinearCpuConstants constants)
        {
            this._pConstants = constants;
        }

        public void Process(float[] inputBuffer)
        {
            NormalizeBySTD(inputBuffer);
        }

        protected void NormalizeBySTD(float[] inputBuffer)
        {
            for (int i = 0; i < _pConstants.VECTOR_COUNT; i++)
            {
                float fStd = BasicMathFunctions.GetSTD_BE(inputBuffer, i * _pConstants.VECTOR_LENGTH + STD_BEGIN, i * _pConstants.VECTOR_LENGTH + STD_END);
                // A zero deviation, as from a constant window, leaves the vector unscaled instead
                // of dividing by zero.
                if (fStd != 0.0f)
                {
                    for (int j = 0; j < _pConstants.VECTOR_LENGTH; j++)
                        inputBuffer[i * _pConstants.VECTOR_LENGTH + j] = inputBuffer[i * _pConstants.VECTOR_LENGTH + j] / fStd;
                }
            }
        }
    }
}
