/*
 * Applies time gain to both halves of every vector. A sample later than TGCDelay is multiplied by
 * 10^(TGC*t/20), where t is its time past the delay in microseconds. For example, with a 10 MHz
 * ADC, sample 200 and delay 10 give t = 10, and TGC 0.6 then gives about a factor of 2.
 */
using System;
using MiraNeoLinearCpuLibrary;

namespace MiraNeoLinearCpuLibrary.Maths
{
    public class TgcMath
    {
        protected MiraNeoLinearCpuConstants _pConstants;

        public TgcMath(MiraNeoLinearCpuConstants constants)
        {
            this._pConstants = constants;
        }

        public void Process(float[] pReData, float[] pImData, ITgcMathCpuParameters parameters)
        {
            // Sample period in microseconds.
            float delayStep = 1000000.0f / parameters.TGCAdcFrequency_Hz;

            for (int i = 0; i < _pConstants.VECTOR_COUNT; i++)
            {
                for (int j = 0; j < _pConstants.VECTOR_LENGTH; j++)
                {
                    float fNewDelay = j * delayStep - parameters.TGCDelay;

                    // Samples at or before the delay keep their value.
                    if (fNewDelay > 0)
                    {
                        float kNew = (float)(Math.Pow(10, parameters.TGC * fNewDelay / 20.0f));
                        int n = i * _pConstants.VECTOR_LENGTH + j;
                        pReData[n] = pReData[n] * kNew;
                        pImData[n] = pImData[n] * kNew;
                    }
                }
            }
        }
    }
}
