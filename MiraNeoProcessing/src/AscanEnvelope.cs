/*
 * Replaces the first 4096 samples of a raw A-scan, in place, with their envelope. Do widens the
 * samples to float and hands them to HilbertEnvelope. That method takes a forward FFT and rotates
 * every bin by a quarter turn. A backward complex transform then yields the Hilbert transform.
 * Each output sample is the magnitude of signal plus Hilbert value, truncated back to Int16.
 */
using FourierCPU;
using System;

namespace MiraNeoProcessing
{
    public static class AscanEnvelope
    {
        public const int SIGNAL_LENGTH = 4096;

        /// <summary>
        /// psVector must hold at least SIGNAL_LENGTH samples; any samples beyond that stay
        /// untouched.
        /// </summary>
        public static void Do(Int16[] psVector)
        {
            float[] afVector0 = new float[SIGNAL_LENGTH];

            for(int i = 0; i < SIGNAL_LENGTH; i++)
            {
                afVector0[i] = psVector[i];
            }

            afVector0 = HilbertEnvelope(afVector0, SIGNAL_LENGTH);

            for (int i = 0; i < SIGNAL_LENGTH; i++)
            {
                // The envelope is never negative, and the cast truncates toward zero, so 123.9
                // becomes 123.
                psVector[i] = (Int16)afVector0[i];
            }
        }

        private static float[] HilbertEnvelope(float[] A, int len)
        {
            FourierSingleCPU FourierBufForwardHT = new FourierSingleCPU(len, 1);

            // The spectrum is indexed as interleaved real and imaginary pairs, so it must hold at
            // least 2 * len floats.
            float[] fourier_data = FourierBufForwardHT.ExecuteFF(A);

            for (var i = 0; i < len; i++)
            {
                // Bins 0 to len/2 are multiplied by -j, so (a, b) becomes (b, -a); the remaining
                // bins are multiplied by +j, so (a, b) becomes (-b, a).
                if (i <= len / 2)
                {
                    var t = -fourier_data[2 * i];
                    fourier_data[2 * i] = fourier_data[2 * i + 1];
                    fourier_data[2 * i + 1] = t;
                }

                else
                {
                    var t = fourier_data[2 * i];
                    fourier_data[2 * i] = -fourier_data[2 * i + 1];
                    fourier_data[2 * i + 1] = t;
                }
            }

            fourier_data = FourierBufForwardHT.ExecuteFB_C2C(fourier_data);

            float[] envelope = new float[len];

            for (var i = 0; i < len; i++)
            {
                var real = A[i];
                // Only the real part of the backward result is used, divided by len to scale it;
                // this is the Hilbert value of A[i].
                var complex = fourier_data[2 * i] / len;

                // For a sample of 3 with a Hilbert value of 4, the envelope is sqrt(9 + 16) = 5.
                envelope[i] = (float)Math.Sqrt(real * real + complex * complex);
            }

            return envelope;
        }
    }
}
