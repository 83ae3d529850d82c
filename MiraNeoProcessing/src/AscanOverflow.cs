/*
 * Reports whether any receiving A-scan in a concatenated buffer is clipped at the ADC rails. Do
 * splits the buffer into 4096-sample vectors and skips those whose index is listed in
 * transmitters. It returns true at the first run of six equal samples at -2048 or 2047.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiraNeoProcessing
{
    public static class AscanOverflow
    {
        public const int SIGNAL_LENGTH = 4096;
        public const int INPUT_DATA_LEVEL = 2047;

        public static bool Do(Int16[] psVector, List<int> transmitters)
        {
            // Integer division drops a trailing partial vector: 8292 samples give 2 vectors.
            int num = psVector.Length / SIGNAL_LENGTH;

            for (int i = 0; i < num; i++)
            {
                if (transmitters.Contains(i))
                    continue;

                // 4091 = 4096 - 5 keeps pos + 5 inside the same vector; at j = 4090 the check
                // reads up to sample 4095.
                int length = 4091;

                for (int j = 0; j < length; j++)
                {
                    int pos = i * SIGNAL_LENGTH + j;

                    Int16 value = psVector[pos];

                    if(value == -2048 || value == AscanOverflow.INPUT_DATA_LEVEL)
                    {
                        if(psVector[pos + 1] == value && 
                            psVector[pos + 2] == value &&
                            psVector[pos + 3] == value &&
                            psVector[pos + 4] == value &&
                            psVector[pos + 5] == value)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}
