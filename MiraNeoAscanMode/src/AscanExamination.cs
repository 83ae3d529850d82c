/*
 * Judges 32 A-scans, stored back to back in one array at 4096 samples each, as pass or fail by
 * amplitude thresholds around a metrology window. Initialize must supply the parameter set before
 * any examination, because sample positions come from its window times and ADC frequency.
 */
using System;
using MiraNeoParameters;

namespace MiraNeoAscanMode
{
    public class AscanExamination
    {
        public const int MAX_AMPLITUDE = (1 << 11) - 1; //2047
        protected ParameterSet _config;

        public void Initialize(ParameterSet config)
        {
            _config = config;
        }

        /// <summary>
        /// Turns microseconds into a sample index through the ADC rate, truncating and clamping to
        /// 0..4095; 10 µs at 100 MHz gives about 1000.
        /// </summary>
        protected int ConvertTimeMcsToSample(float time)
        {
            int sample = (int)(time/1000000*(_config.VectorLength.ADCFrequency_Hz_Default));
            if (sample<0) sample = 0;
            if (sample >= 4096) sample = 4096 - 1;
            return sample;
        }

        /// <summary>
        /// Percent of full scale, truncated: 5, 75 and 85 give 102, 1535 and 1739.
        /// </summary>
        protected int ConvertPcToAmplitude(float pc)
        {
            return (int)(MAX_AMPLITUDE * pc / 100);
        }

        public bool[] DoFullExamination(short[] data)
        {
            if (data == null) return null;
            bool[] result = new bool[32];
            for (int i=0; i< 32; ++i)
            {
                result[i] = Check(data, i);
            }
            return result;
        }

        /// <summary>
        /// Passes only if every sample outside the window stays below 5%, no sample inside reaches
        /// 85%, and at least one sample inside reaches 75%.
        /// </summary>
        protected bool Check(short[] data, int ascanInd)
        {
            int firstSample = ConvertTimeMcsToSample(_config.MetrologyWindowBegin.Time);
            int mwLen = ConvertTimeMcsToSample(_config.MetrologyWindowLength.Time);
            int tailInd = firstSample + mwLen;
            
            int amp5Pc  = ConvertPcToAmplitude(5);
            int amp75Pc = ConvertPcToAmplitude(75);
            int amp85Pc = ConvertPcToAmplitude(85);

            for (int i = 0; i < firstSample; ++i)
            {
                if (Math.Abs(data[ascanInd * 4096 + i]) >= amp5Pc) return false;
            }
            for (int i = tailInd; i < 4096; ++i)
            {
                if (Math.Abs(data[ascanInd * 4096 + i]) >= amp5Pc) return false;
            }

            bool isEchoDetected = false;
            for (int i = firstSample; i < tailInd; ++i)
            {
                ushort amplAbs = (ushort)Math.Abs(data[ascanInd*4096 + i]);
                if (amplAbs >= amp85Pc) return false;
                if (amplAbs >= amp75Pc) isEchoDetected = true;
            }
            return isEchoDetected;
        }
    }
}
