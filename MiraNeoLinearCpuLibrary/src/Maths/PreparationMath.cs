/*
 * Removes each vector's constant offset and, in the three-argument overload, also marks ADC
 * clipping. The offset is the mean of the first CONST_RANGE samples of the vector, and it is
 * subtracted from the whole vector into the output buffer. Clipping is judged on the unmodified
 * input.
 */
using System;
using MiraNeoLinearCpuLibrary;

namespace MiraNeoLinearCpuLibrary.Maths
{
    public class PreparationMath
    {
        protected MiraNeoLinearCpuConstants _pConstants;

        protected int CONST_RANGE = 1024;

        public PreparationMath(MiraNeoLinearCpuConstants constants)
        {
            this._pConstants = constants;
        }

        public void Process(float[] inputBuffer, float[] outputBuffer)
        {
            PrepareRawData(inputBuffer, outputBuffer);
        }

        public bool Process(float[] inputBuffer, float[] outputBuffer, bool[] overflowBuffer)
        {
            PrepareRawData(inputBuffer, outputBuffer);
            return AnalyzeOverflow(inputBuffer, overflowBuffer);
        }

        protected void PrepareRawData(float[] inputBuffer, float[] outputBuffer)
        {
            for (int i = 0; i < _pConstants.VECTOR_COUNT; i++)
            {
                float fConstComponent = 0.0f;
                // The sum assumes VECTOR_LENGTH is at least CONST_RANGE; otherwise it would read
                // into the next vector.
                for (int j = 0; j < CONST_RANGE; j++) fConstComponent += inputBuffer[i * _pConstants.VECTOR_LENGTH + j];
                fConstComponent /= CONST_RANGE;
                for (int j = 0; j < _pConstants.VECTOR_LENGTH; j++) outputBuffer[i * _pConstants.VECTOR_LENGTH + j] = inputBuffer[i * _pConstants.VECTOR_LENGTH + j] - fConstComponent;
            }
        }

        protected bool AnalyzeOverflow(float[] inputBuffer, bool[] overflowBuffer)
        {
            Array.Clear(overflowBuffer, 0, overflowBuffer.Length);
            bool overflow = false;
            for (int i = 0; i < _pConstants.VECTOR_COUNT; i++)
            {
                // Stopping at VECTOR_LENGTH - 5 keeps ind + 5 inside the same vector.
                for (int j = 0; j < _pConstants.VECTOR_LENGTH - 5; j++)
                {
                    int ind = i * _pConstants.VECTOR_LENGTH + j;
                    float v = inputBuffer[ind];
                    // Clipping means six exactly equal samples in a row at either ADC limit, which
                    // is -2048 or 2047 for INPUT_DATA_LEVEL 2047. Overlapping windows flag every
                    // sample of a run of seven or more, while a run of five or fewer flags
                    // nothing.
                    if ((v == -_pConstants.INPUT_DATA_LEVEL - 1 || v == _pConstants.INPUT_DATA_LEVEL) &&
                        inputBuffer[ind + 1] == v && inputBuffer[ind + 2] == v && inputBuffer[ind + 3] == v && inputBuffer[ind + 4] == v && inputBuffer[ind + 5] == v)
                    {
                        overflow = true;
                        overflowBuffer[ind] = true;
                        overflowBuffer[ind + 1] = true;
                        overflowBuffer[ind + 2] = true;
                        overflowBuffer[ind + 3] = true;
                        overflowBuffer[ind + 4] = true;
                        overflowBuffer[ind + 5] = true;
                    }
                }
            }
            return overflow;
        }
    }
}
