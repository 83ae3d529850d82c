/*
 * Divides each vector in place by the value GetSTD_BE returns for that vector's samples from
 * offset 499 up to 1024.
 */
using BasicFunctions;

namespace MiraNeoMatrixCpuLibrary.Maths
{
    public class NormalizationMath
    {
        protected MiraNeoMatrixCpuConstants _pConstants;

        protected int STD_BEGIN = 499;
        protected int STD_END = 1024;

        public NormalizationMath(MiraNeoMatrixCpuConstants constants)
        {
            _pConstants = constants;
        }

        public void Process(float[] pVector)
        {
            NormalizeBySTD(pVector);
        }

        protected void NormalizeBySTD(float[] pVector)
        {
            for (int i = 0; i < _pConstants.VECTOR_COUNT; i++)
            {
                float std = BasicMathFunctions.GetSTD_BE(pVector, i * _pConstants.VECTOR_LENGTH + STD_BEGIN,
                    i * _pConstants.VECTOR_LENGTH + STD_END);

                // A zero result leaves the vector unscaled instead of dividing by zero.
                if (std != 0)
                {
                    for (int j = 0; j < _pConstants.VECTOR_LENGTH; j++)
                    {
                        pVector[i * _pConstants.VECTOR_LENGTH + j] = pVector[i * _pConstants.VECTOR_LENGTH + j] / std;
                    }
                }
            }
        }
    }
}
