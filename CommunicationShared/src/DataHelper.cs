/*
 * Reorders interleaved raw sample blocks into contiguous rows of 32 vectors, then averages groups
 * of those rows. Each raw block interleaves 16 columns sample by sample, with a second block of 16
 * × rawVectorLength values following the first. SortRawData copies one column of that layout into
 * each output row, choosing the column from _tableWithMirror. ConvertSingleDataToQuadroData then
 * averages rows that are 8 apart into a shared static buffer.
 */
using System;

namespace CommunicationShared
{
    public static class DataHelper
    {
        public const int HEADER_SIZE_BYTES = 16;
        public const int MAX_VECTOR_COUNT = 32;
        public const int SORTED_VECTOR_LENGTH = 4096;
        public const int LAUS_VECTOR_LENGTH = 10240;
        public const int DOUBLE_VECTOR_LENGTH = 8192;

        /// <summary>
        /// Evaluates to 10240, the larger of the two row lengths.
        /// </summary>
        public static int MAX_VECTOR_LENGTH => Math.Max(SORTED_VECTOR_LENGTH, LAUS_VECTOR_LENGTH);

        /// <summary>
        /// Row i of the sorted output is read from column _tableWithMirror[i]. Entries below 16
        /// address the first raw block, and entries from 16 up address the same column (entry − 16)
        /// of the second block.
        /// </summary>
        private static byte[] _tableWithMirror = new byte[]{14,15,13,11,9,7,5,3,12,4,2,0,6,8,10,1,
                                                            18,20,24,30,28,26,22,31,16,17,19,21,23,25,27,29};

        /// <summary>
        /// Result buffer of ConvertSingleDataToQuadroData. Every call overwrites and returns this
        /// same array, so a caller holding an earlier result sees it change. Only rows 0–7 are
        /// written.
        /// </summary>
        private static readonly short[] QuadroData = new short[MAX_VECTOR_COUNT * SORTED_VECTOR_LENGTH];

        /// <summary>
        /// rawData must hold 32 × rawVectorLength values, and rawVectorLength must not exceed the
        /// row stride sortedVectorLength. Example with rawVectorLength = 4 and table entry 18:
        /// indexOffset = 16·4 − 16 + 18 = 66, so the row reads raw[66], raw[82], raw[98] and
        /// raw[114], which is column 2 of the block starting at 64.
        /// </summary>
        public unsafe static void SortRawData(short* rawData, int rawVectorLength, ref short[] sortedData, int sortedVectorLength)
        {
            for (int i = 0; i < MAX_VECTOR_COUNT; i++)
            {
                int indexBase = _tableWithMirror[i];
                int indexOffset = (indexBase < HEADER_SIZE_BYTES ? 0 : HEADER_SIZE_BYTES * rawVectorLength - HEADER_SIZE_BYTES) + indexBase;
                for (int j = 0; j < rawVectorLength; j++)
                {
                    sortedData[i * sortedVectorLength + j] = rawData[indexOffset + j * HEADER_SIZE_BYTES];
                }
            }
        }

        /// <summary>
        /// Same mapping as the pointer overload, but with the row stride fixed at
        /// SORTED_VECTOR_LENGTH (4096).
        /// </summary>
        public static void SortRawData(short[] rawData, int rawVectorLength, ref short[] sortedData)
        {
            for (int i = 0; i < MAX_VECTOR_COUNT; i++)
            {
                int indexBase = _tableWithMirror[i];
                int indexOffset = (indexBase < HEADER_SIZE_BYTES ? 0 : HEADER_SIZE_BYTES * rawVectorLength - HEADER_SIZE_BYTES) + indexBase;
                for (int j = 0; j < rawVectorLength; j++)
                {
                    sortedData[i * SORTED_VECTOR_LENGTH + j] = rawData[indexOffset + j * HEADER_SIZE_BYTES];
                }
            }
        }

        public static short[] ConvertSingleDataToQuadroData(short[] singleData)
        {
            const int partCount = 4;
            for (int i = 0; i < (MAX_VECTOR_COUNT / partCount); i++)
            {
                for (int j = 0; j < SORTED_VECTOR_LENGTH; j++)
                {
                    // Summing in int keeps four shorts from overflowing. The division truncates
                    // toward zero, so 1, 2, 2, 2 gives 7 / 4 = 1.
                    int sum = 0;
                    sum += singleData[i * SORTED_VECTOR_LENGTH + j];
                    sum += singleData[(i + (MAX_VECTOR_COUNT / partCount)) * SORTED_VECTOR_LENGTH + j];
                    sum += singleData[(i + (MAX_VECTOR_COUNT / partCount * 2)) * SORTED_VECTOR_LENGTH + j];
                    sum += singleData[(i + (MAX_VECTOR_COUNT / partCount * 3)) * SORTED_VECTOR_LENGTH + j];
                    sum /= partCount;
                    QuadroData[i * SORTED_VECTOR_LENGTH + j] = (short)sum;
                }
            }
            return QuadroData;
        }
    }
}
