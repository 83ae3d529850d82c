/*
 * Process writes to output each vector minus the mean of its first CONST_RANGE samples. It then
 * scans the untouched input and returns whether any vector is clipped.
 */
namespace MiraNeoMatrixCpuLibrary.Maths
{
    public class PreparationMath
    {
        protected MiraNeoMatrixCpuConstants _pConstants;

        protected int CONST_RANGE = 1024;

        public PreparationMath(MiraNeoMatrixCpuConstants constants)
        {
            _pConstants = constants;
        }

        public bool Process(float[] input, float[] output)
        {
            PrepareRawData(input, output);
            return AnalyzeOverflow(input);
        }

        protected void PrepareRawData(float[] input, float[] output)
        {
            for (int i = 0; i < _pConstants.VECTOR_COUNT; i++)
            {
                float const_sum = 0;

                for (int j = 0; j < CONST_RANGE; j++)
                {
                    const_sum += input[i * _pConstants.VECTOR_LENGTH + j];
                }

                // Example: if the first 1024 samples sum to 5120, 5 is subtracted from every
                // sample of that vector. Vectors must hold at least 1024 samples.
                const_sum /= CONST_RANGE;

                for (int j = 0; j < _pConstants.VECTOR_LENGTH; j++)
                {
                    output[i * _pConstants.VECTOR_LENGTH + j] =
                        input[i * _pConstants.VECTOR_LENGTH + j] - const_sum;
                }
            }
        }

        protected bool AnalyzeOverflow(float[] input)
        {
            for (int i = 0; i < _pConstants.VECTOR_COUNT; i++)
            {
                // A vector counts as clipped when six equal samples in a row sit at
                // -(INPUT_DATA_LEVEL + 1) or INPUT_DATA_LEVEL, which is -2048 or 2047 with the
                // shipped constants. j stops six short of the end so pos + 5 stays inside the
                // vector, and the first hit returns.
                for (int j = 0; j < _pConstants.VECTOR_LENGTH - 5; j++)
                {
                    int pos = i * _pConstants.VECTOR_LENGTH + j;
                    float value = input[pos];

                    if ((value == -(_pConstants.INPUT_DATA_LEVEL + 1) || value == _pConstants.INPUT_DATA_LEVEL) &&
                        (value == input[pos + 1] && value == input[pos + 2] && value == input[pos + 3] &&
                         value == input[pos + 4] && value == input[pos + 5]))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
