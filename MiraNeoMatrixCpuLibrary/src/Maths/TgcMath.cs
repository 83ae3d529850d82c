/*
 * Applies time-gain compensation in place to the complex A-scans. Each sample later than TGCDelay
 * microseconds is multiplied by a gain rising by TGC decibels per microsecond, and earlier samples
 * stay unchanged.
 */
using System;

namespace MiraNeoMatrixCpuLibrary.Maths
{
    public class TgcMath
    {
        protected MiraNeoMatrixCpuConstants _pConstants;

        public TgcMath(MiraNeoMatrixCpuConstants constants)
        {
            _pConstants = constants;
        }

        public void Process(float[] pReData, float[] pImData, ITgcMathCpuParameters parameters)
        {
            // Microseconds per sample.
            float adc = 1000000.0f / parameters.TGCAdcFrequency_Hz;
            for (var i = 0; i < _pConstants.VECTOR_COUNT; i++)
            {
                for (var j = 0; j < _pConstants.VECTOR_LENGTH; j++)
                {
                    // Time of sample j after the delay, in microseconds; samples at or before the
                    // delay are left alone.
                    var pS = j * adc - parameters.TGCDelay;
                    if (pS > 0)
                    {
                        // Decibels to amplitude: with TGC 0.5 and pS 40 the gain is 20 dB, so y =
                        // 10. Real and imaginary parts get the same factor, which keeps the phase.
                        var y = (float)Math.Pow(10, parameters.TGC * pS / 20);

                        int ind = i * _pConstants.VECTOR_LENGTH + j;
                        pReData[ind] = pReData[ind] * y;
                        pImData[ind] = pImData[ind] * y;
                    }
                }
            }
        }
    }
}
