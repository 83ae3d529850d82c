/*
 * Converts between typed arrays and raw byte arrays by copying memory with Buffer.BlockCopy, so
 * bytes keep the machine's byte order. A null input gives a null output. The ushort overload and
 * ToUshorts form a pair: each ushort is stored as a float scaled by 1/32768, and that scale is
 * undone when reading.
 */
using System;


namespace DataManagement
{
    public static class DataTypeConvertor
    {
        public static byte[] ToBytes(short[] data)
        {
            if (data == null)
            {
                return null;
            }

            int size = data.Length * sizeof(short);
            byte[] buffer = new byte[size];
            Buffer.BlockCopy(data, 0, buffer, 0, size);

            return buffer;
        }

        /// <summary>
        /// Example: 16384 becomes 16384/128 = 128, then /256 = 0.5. That is stored as four bytes,
        /// so the output is twice the width of the input.
        /// </summary>
        public static byte[] ToBytes(ushort[] data)
        {
            if (data == null)
            {
                return null;
            }

            int size = data.Length;
            float[] floatData = new float[size];
            for (int i = 0; i < size; i++)
            {
                float val = (float)data[i];
                val /= 128f; // 2^7
                val /= 256f; // 2^8
                floatData[i] = val;
            }

            size *= sizeof(float);
            byte[] buffer = new byte[size];
            Buffer.BlockCopy(floatData, 0, buffer, 0, size);

            return buffer;
        }

        /// <summary>
        /// Each bool takes exactly one byte in the output.
        /// </summary>
        public static byte[] ToBytes(bool[] data)
        {
            if (data == null)
            {
                return null;
            }

            int size = data.Length;
            byte[] buffer = new byte[size];
            Buffer.BlockCopy(data, 0, buffer, 0, size);

            return buffer;
        }

        public static byte[] ToBytes(float[] data)
        {
            if (data == null)
            {
                return null;
            }

            int size = data.Length * sizeof(float);
            byte[] buffer = new byte[size];
            Buffer.BlockCopy(data, 0, buffer, 0, size);

            return buffer;
        }

        public static short[] ToShorts(byte[] bytes)
        {
            if (bytes == null)
            {
                return null;
            }

            // Integer division drops an odd trailing byte: 5 bytes give 2 shorts.
            int valuesSize = bytes.Length / sizeof(short);
            short[] shortData = new short[valuesSize];
            Buffer.BlockCopy(bytes, 0, shortData, 0, valuesSize * sizeof(short));

            return shortData;
        }

        public static ushort[] ToUshorts(byte[] bytes)
        {
            if (bytes == null)
            {
                return null;
            }

            // Reads four bytes per value because the data was written as floats; 1 to 3 leftover
            // bytes are ignored.
            int valuesSize = bytes.Length / sizeof(float);
            float[] shortData = new float[valuesSize];
            Buffer.BlockCopy(bytes, 0, shortData, 0, valuesSize * sizeof(float));

            ushort[] data = new ushort[valuesSize];
            for (int i = 0; i < valuesSize; i++)
            {
                float val = shortData[i];
                val *= 128f; // 2^7
                val *= 256f; // 2^8
                // Reverses the write scale: 0.5 * 128 * 256 = 16384. Rounding recovers the exact
                // integer after the float multiplications.
                data[i] = (ushort)Math.Round(val);
            }

            return data;
        }
    }
}
