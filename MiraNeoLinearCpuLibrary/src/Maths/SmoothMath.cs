/*
 * Applies a square box blur of width SmoothingKernelSize to the image in place, or does nothing
 * when the size is 0. ApplyConvOdd makes two separable passes with running sums. Each row's
 * horizontal window sums go into the helper buffer, then vertical sums over those are written back
 * to the image, scaled by 1/(size*size).
 */
using System;
using MiraNeoLinearCpuLibrary;

namespace MiraNeoLinearCpuLibrary.Maths
{
    public class SmoothMath
    {
        protected MiraNeoLinearCpuConstants _pConstants;

        protected int _iImageWidth;
        protected int _iImageHeight;
        protected float[] _afHelp;                              // [ImageWidth * ImageHeight]

        public SmoothMath(MiraNeoLinearCpuConstants constants, ILinearCpuImageParameters settings)
        {
            this._pConstants = constants;

            this._iImageWidth = settings.ImageWidth;
            this._iImageHeight = settings.ImageHeight;
            this._afHelp = new float[_iImageWidth * _iImageHeight];
        }

        public void Process(float[] data, ISmoothingMathCpuParameters parameters)
        {
            if (parameters.SmoothingKernelSize == 0) return;

            Array.Clear(this._afHelp, 0, this._afHelp.Length);
            ApplyConvOdd(data, this._afHelp, this._iImageWidth, this._iImageHeight, parameters.SmoothingKernelSize);
        }

        /// <summary>
        /// The kernel parameter is the helper buffer, not a set of filter weights.
        /// </summary>
        protected void ApplyConvOdd(float[] data, float[] kernel, int dimX, int dimY, int kerneSize)
        {
            // For size 3, v1 is 1 and v2 is 1/9. The row sum starts as data[0]+data[1] and adds
            // data[2] at x=1. It then slides by dropping x-2 and adding x+1, and near the right
            // edge it only drops samples.
            int v1 = kerneSize / 2;
            float v2 = 1.0f / (kerneSize * kerneSize);

            for (int y = 0; y < dimY; y++)
            {
                int tk = y * dimX;

                float s = 0.0f;
                for (int x = 0; x < v1 + 1; x++) s += data[tk + x];
                kernel[tk] = s;
                for (int x = 1; x < v1 + 1; x++)
                {
                    s += data[tk + x + v1];
                    kernel[tk + x] = s;
                }

                for (int x = v1 + 1; x < dimX - v1; x++)
                {
                    s = s - data[tk + x - v1 - 1] + data[tk + x + v1];
                    kernel[tk + x] = s;
                }
                for (int x = dimX - v1; x < dimX; x++)
                {
                    s = s - data[tk + x - v1 - 1];
                    kernel[tk + x] = s;
                }
            }

            for (int x = 0; x < dimX; x++)
            {
                float s = 0.0f;
                for (int y = 0; y < v1 + 1; y++) s += kernel[y * dimX + x];
                // Windows that cross the border hold fewer samples but are still scaled by
                // 1/(size*size).
                data[x] = s * v2;
                for (int y = 1; y < v1 + 1; y++)
                {
                    s += kernel[(y + v1) * dimX + x];
                    data[y * dimX + x] = s * v2;
                }

                for (int y = v1 + 1; y < dimY - v1; y++)
                {
                    s = s - kernel[(y - v1 - 1) * dimX + x] + kernel[(y + v1) * dimX + x];
                    data[y * dimX + x] = s * v2;
                }
                for (int y = dimY - v1; y < dimY; y++)
                {
                    s = s - kernel[(y - v1 - 1) * dimX + x];
                    data[y * dimX + x] = s * v2;
                }
            }
        }
    }
}
