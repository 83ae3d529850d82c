/*
 * Builds a sampled Gaussian-windowed carrier as a complex filter, with cosine and sine parts,
 * whose bandwidth is measured at the -3 dB point. The two public entry points turn frequencies
 * into a normalized centre frequency and a fractional bandwidth. Both then hand off to
 * TransferFunction, which fills the caller's arrays.
 */
using System;

namespace BasicFunctions
{
    public static class Gauss
    {
        private const float minus3dBBandwidth = -3f;

        public static void CalculateGaussPulseFilterTransferFunction(int filter_length, int adc_frequency_Hz, int us_frequency_Hz,
            int bandwidth_Hz, float[] gptf_re, float[] gptf_im)
        {
            // Caps the bandwidth at the carrier frequency so the fractional bandwidth bw never
            // exceeds 1.
            if (bandwidth_Hz > us_frequency_Hz)
            {
                bandwidth_Hz = us_frequency_Hz;
            }

            // Centre frequency in cycles per sample; for example, 5 MHz sampled at 40 MHz gives
            // 0.125.
            float fc = (float)us_frequency_Hz / (float)adc_frequency_Hz;
            float bw = (float)bandwidth_Hz / (float)us_frequency_Hz;
            float bwr = minus3dBBandwidth;

            TransferFunction(filter_length, fc, bw, bwr, gptf_re, gptf_im);
        }

        public static void CalculateGaussPulseFilterTransferFunction_pc(int filter_length, float adc_freq, float us_freq,
          float bandwidth_pc, float[] yc, float[] ys)
        {
            float fc = us_freq / adc_freq;
            // bandwidth_pc is used directly as a fraction of the carrier, with no clamping.
            float bw = bandwidth_pc;
            float bwr = minus3dBBandwidth;

            TransferFunction(filter_length, fc, bw, bwr, yc, ys);
        }
        
        private static void TransferFunction(int filter_length, float fc, float bw, float bwr, float[] yc, float[] ys)
        {
            // 10^(-3/20) is about 0.708, so its logarithm is negative and b comes out positive.
            float reference = (float)Math.Pow(10f, bwr / 20f);
            float b = -bw * bw * fc * fc / (8 * (float)Math.Log(reference));
            float a = 1 / (float)(Math.PI * 2 * Math.PI * 2 * b);
            // Samples fall at integer x around zero; for example, filter_length 8 gives x from -3
            // to 4.
            int start_index = -(filter_length / 2) + 1;
            for (int n = 0; n < filter_length; n++)
            {
                float x = start_index + n;
                float re = (float)Math.Exp(-x * x / (2f * a));
                float ga = 2f * (float)Math.PI * fc * x;
                // Either output array may be null, so a caller can request only the cosine part or
                // only the sine part.
                if (yc != null)
                {
                    yc[n] = re * (float)Math.Cos(ga);
                }
                if (ys != null)
                {
                    ys[n] = re * (float)Math.Sin(ga);
                }
            }
        }
    }
}
