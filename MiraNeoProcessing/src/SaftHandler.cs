/*
 * Common base for the SAFT handlers. It holds the shared SaftConfig that the handlers read from
 * and write results into. It also converts raw Int16 samples to float buffers and float results to
 * UInt16 screen data. CalculateSpeed and Dispose default to no-ops, so handlers without those
 * steps need not override them.
 */
using ShaderCommonLibrary;
using System;
using System.Threading.Tasks;

namespace MiraNeoProcessing
{
    public abstract class SaftHandler
    {
        protected SaftConfig m_pConfig;

        public abstract Task Initialize_8x4();

        public abstract Task Initialize_16x4();

        public abstract void CalculateSaft();

        public abstract void CalculateSaft_Time(out float[] times);

        protected SaftHandler(SaftConfig pConfig)
        {
            m_pConfig = pConfig;
        }

        public virtual void CalculateSpeed() { }

        public virtual void Dispose() { }

        /// <summary>
        /// Exact widening: every Int16 value fits in a float.
        /// </summary>
        protected float[] ConvertShortToFloat(Int16[] input)
        {
            int length = input.Length;

            float[] output = new float[length];

            for (int i = 0; i < length; i++)
            {
                output[i] = input[i];
            }

            return output;
        }

        protected UInt16[] ConvertFloatToUshort(float[] input)
        {
            int length = input.Length;

            UInt16[] output = new UInt16[length];

            for (int i = 0; i < length; i++)
            {
                float value = input[i];

                // Clamps to 0..32767, with Int16.MaxValue as the upper bound: 40000 becomes 32767,
                // -3.5 becomes 0, and 12.9 truncates to 12.
                if (value < UInt16.MinValue)
                    value = UInt16.MinValue;

                if (value > Int16.MaxValue)
                    value = Int16.MaxValue;

                output[i] = (UInt16)(value);
            }

            return output;
        }
    }
}
