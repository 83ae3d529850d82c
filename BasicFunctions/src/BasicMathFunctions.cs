/*
 * Provides static numeric helpers over float arrays. Two give the sample standard deviation of a
 * range, one taking begin/end bounds and the other offset/length. A third does a fixed-offset
 * one-dimensional convolution into a buffer the caller supplies. None keeps shared state, so they
 * can be called in any order.
 */
using System;

namespace BasicFunctions
{
    public static class BasicMathFunctions
    {
        /// <summary>
        /// Computes the standard deviation of signal[begin..end), with end exclusive. A null array
        /// returns 0, and an empty range divides zero by zero and yields NaN.
        /// </summary>
        public static float GetSTD_BE(float[] signal, int begin, int end)
        {
            if (signal == null)
            {
                return 0.0f;
            }
            float mean = 0;
            for (int i = begin; i < end; i++) {
                mean += signal[i];
            }
            mean /= (end - begin);
            float std = 0;
            for (int i = begin; i < end; i++)
            {
                float tempValue = signal[i] - mean;
                std += tempValue * tempValue;
            }
            // Divides by n-1 for the sample variance, except with a single sample, where n is used
            // so one value gives 0 instead of a division by zero.
            std = std / (((end - begin) > 1) ? ((end - begin) - 1) : (end - begin));

            std = (float)Math.Sqrt(std);

            return std;
        }

        /// <summary>
        /// Gives the same result as GetSTD_BE with end = offset + length.
        /// </summary>
        public static float GetSTD_OL(float[] signal, int offset, int length)
        {
            if (signal == null)
            {
                return 0.0f;
            }
            int begin = offset;
            int end = offset + length;
            float mean = 0;
            for (int i = begin; i < end; i++)
            {
                mean += signal[i];
            }
            mean /= length;
            float std = 0;
            for (int i = begin; i < end; i++)
            {
                float tempValue = signal[i] - mean;
                std += tempValue * tempValue;
            }
            std = std / ((length > 1) ? (length - 1) : length);

            std = (float)Math.Sqrt(std);

            return std;
        }

        public static void Convcs1D(float[] input, float[] kernel, float[] output)
        {
            int nInputLength = input.Length;
            int nKernelLength = kernel.Length;
            int i;

            // C# truncates -k/2 toward zero. A kernel of length 3 gives padding -1+2 = 1, so
            // output[i] sums input[i+1..i+3] times kernel[0..2]; a kernel of length 4 gives
            // padding 0.
            int iPadding = -nKernelLength / 2 + 1 + 1;

            for (i = 0; i < nInputLength; i++)
            {
                float fValue = 0;
                for (int m = 0; m < nKernelLength; m++)
                {
                    int j = iPadding + i + m;

                    // Indices outside input add nothing, which acts as zero padding; output must
                    // be at least as long as input.
                    if ((j >= 0) && (j < nInputLength))
                    {
                        fValue += input[j] * kernel[m];
                    }
                }
                output[i] = fValue;
            }
        }
    }
}
