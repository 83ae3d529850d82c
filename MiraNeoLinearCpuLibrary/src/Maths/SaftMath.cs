/*
 * Forms the image by delay-and-sum over sensor pairs. Vector v belongs to pair (k, l) with k < l,
 * numbered in nested-loop order, which gives SENSOR_COUNT*(SENSOR_COUNT-1)/2 vectors, matching
 * VECTOR_COUNT. For each pixel and pair, the two path lengths select a sample index, and the
 * angle-weighted real and imaginary samples are summed. The pixel value is the clamped magnitude
 * of the averaged sums, or OUTPUT_DATA_LEVEL if any contributing sample was flagged as overflow.
 * Process computes one pixel at a time, while ProcessAsInMatlab loops over pairs first and
 * accumulates into per-pixel buffers sized at construction.
 */
using System;
using MiraNeoLinearCpuLibrary;

namespace MiraNeoLinearCpuLibrary.Maths
{
    public class SaftMath
    {
        protected MiraNeoLinearCpuConstants _pConstants;

        protected int _iImageWidth;
        protected int _iImageHeight;

        /// <summary>
        /// These accumulators are used only by ProcessAsInMatlab, with one entry per pixel.
        /// </summary>
        protected bool[] _abSaftOvf;
        protected float[] _afSaftRe;
        protected float[] _afSaftIm;

        public SaftMath(MiraNeoLinearCpuConstants constants, ILinearCpuImageParameters settings)
        {
            this._pConstants = constants;

            this._iImageWidth = settings.ImageWidth;
            this._iImageHeight = settings.ImageHeight;
            this._abSaftOvf = new bool[_iImageWidth * _iImageHeight];
            this._afSaftRe = new float[_iImageWidth * _iImageHeight];
            this._afSaftIm = new float[_iImageWidth * _iImageHeight];
        }

        public void Process(float[] dataRe, float[] dataIm, bool[] dataOvf, float[] saft, ISaftMathCpuParameters parameters)
        {
            // The same pixel spacing serves both axes: SaftHeight_mm spread over the image height,
            // so a height of 100 over 200 rows gives 0.5 per pixel.
            float recStep = (float)parameters.SaftHeight_mm / _iImageHeight;
            // pos0 centres the array. With 8 sensors spaced 25 apart the half-span is 87.5, so
            // column ix lies at recStep*ix + SaftLeft_mm + 87.5 - 25*k from sensor k.
            float pos0 = (-parameters.SaftLeft_mm - (float)_pConstants.SENSOR_STEP * (_pConstants.SENSOR_COUNT - 1) / 2.0f);

            // Row 0 is not written, so it keeps whatever the output buffer already held.
            for (int iy = 1; iy < this._iImageHeight; iy++)
            {
                for (int ix = 0; ix < this._iImageWidth; ix++)
                {
                    float fValue = ComputeSaftValue(dataRe, dataIm, dataOvf, ix, iy, recStep, pos0,
                                                        parameters.SaftADCFrequency_Hz, parameters.SaftSpeed, parameters.SaftDelay, parameters.SaftSignalLength);
                    saft[iy * this._iImageWidth + ix] = fValue;
                }
            }
        }

        public void ProcessAsInMatlab(float[] dataRe, float[] dataIm, bool[] dataOvf, float[] saft, ISaftMathCpuParameters parameters)
        {
            // The accumulators must start at zero because the pair loop adds into them.
            Array.Clear(this._abSaftOvf, 0, this._abSaftOvf.Length);
            Array.Clear(this._afSaftRe, 0, this._afSaftRe.Length);
            Array.Clear(this._afSaftIm, 0, this._afSaftIm.Length);

            float recStep = (float)parameters.SaftHeight_mm / _iImageHeight;
            float pos0 = (-parameters.SaftLeft_mm - (float)_pConstants.SENSOR_STEP * (_pConstants.SENSOR_COUNT - 1) / 2.0f);

            ProcessReImSaftFromVectors(dataRe, dataIm, dataOvf, recStep, pos0,
                                                parameters.SaftADCFrequency_Hz, parameters.SaftSpeed, parameters.SaftDelay, parameters.SaftSignalLength);
            ProcessSaftFromReImSafts(saft);
        }

        protected float ComputeSaftValue(float[] dataRe, float[] dataIm, bool[] dataOvf, int iX, int iY, float recStep, float pos0, float fADCfreq, float fSpeed, float fDelay, int signalLength)
        {
            float recY = (float)(recStep * iY);
            recY *= recY;
            int v = -1; bool ovf = false;
            float ReSaft = 0.0f, ImSaft = 0.0f;
            for (int k = 0; k < (_pConstants.SENSOR_COUNT - 1); k++)
            {
                for (int l = (k + 1); l < _pConstants.SENSOR_COUNT; l++)
                {
                    v++;
                    float recX = recStep * iX - pos0 - _pConstants.SENSOR_STEP * k;
                    recX *= recX;
                    float recX2 = recStep * iX - pos0 - _pConstants.SENSOR_STEP * l;
                    float recX2_2 = recX2 * recX2;

                    float Rc1 = recX + recY;
                    float Rc2 = recX2_2 + recY;

                    // Sample index of the echo: the two distances summed, divided by 1000 and by
                    // the speed, plus the delay divided by 1e6, times the ADC frequency, then
                    // rounded by adding 0.5. For example, distances of 30 and 30 with speed 3000,
                    // delay 0 and 1e6 Hz give 60/1000/3000*1e6 = 20, so the index is 20.
                    int index = (int)(((((float)Math.Sqrt(Rc1) + (float)Math.Sqrt(Rc2)) / 1000.0f / fSpeed + fDelay / 1000000.0f) * fADCfreq) + 0.5f);
                    // An index at or beyond signalLength contributes nothing for this pair.
                    if (index < signalLength)
                    {
                        if (dataOvf[v * _pConstants.VECTOR_LENGTH + index]) ovf = true;

                        // The weight equals (y/r1)*(y/r2), the product of the depth-to-distance
                        // ratios of both paths. It is 1 only when both paths are vertical and
                        // shrinks as they become more oblique.
                        float recK = (float)Math.Sqrt(recY / Rc1 * (recY / Rc2));
                        float f = dataRe[v * _pConstants.VECTOR_LENGTH + index];
                        f *= recK;
                        ReSaft += f;
                        f = dataIm[v * _pConstants.VECTOR_LENGTH + index];
                        f *= recK;
                        ImSaft += f;
                    }
                }
            }
            if (ovf)
            {
                return _pConstants.OUTPUT_DATA_LEVEL;
            }
            else
            {
                // Sums are divided by VECTOR_COUNT, the number of pairs, before the magnitude is
                // taken and clamped to OUTPUT_DATA_LEVEL.
                ReSaft /= _pConstants.VECTOR_COUNT;
                ImSaft /= _pConstants.VECTOR_COUNT;
                float v2 = (float)Math.Sqrt(ReSaft * ReSaft + ImSaft * ImSaft);
                if (v2 > _pConstants.OUTPUT_DATA_LEVEL) v2 = _pConstants.OUTPUT_DATA_LEVEL;
                return v2;
            }
        }

        protected void ProcessReImSaftFromVectors(float[] dataRe, float[] dataIm, bool[] dataOvf, float recStep, float pos0, float fADCfreq, float fSpeed, float fDelay, int signalLength)
        {
            int v = -1;
            for (int k = 0; k < (_pConstants.SENSOR_COUNT - 1); k++)
            {
                for (int l = (k + 1); l < _pConstants.SENSOR_COUNT; l++)
                {
                    v++;
                    for (int iy = 1; iy < _iImageHeight; iy++)
                    {
                        for (int ix = 0; ix < _iImageWidth; ix++)
                        {
                            float recY = (float)(recStep * iy);
                            recY *= recY;
                            float recX = recStep * ix - pos0 - _pConstants.SENSOR_STEP * k;
                            recX *= recX;
                            float recX2 = recStep * ix - pos0 - _pConstants.SENSOR_STEP * l;
                            float recX2_2 = recX2 * recX2;

                            float Rc1 = recX + recY;
                            float Rc2 = recX2_2 + recY;

                            int index = (int)(((((float)Math.Sqrt(Rc1) + (float)Math.Sqrt(Rc2)) / 1000.0f / fSpeed + fDelay / 1000000.0f) * fADCfreq) + 0.5f);
                            if (index < signalLength)
                            {
                                int p = iy * _iImageWidth + ix;

                                if (dataOvf[v * _pConstants.VECTOR_LENGTH + index])
                                    _abSaftOvf[p] = true;

                                float recK = (float)Math.Sqrt(recY / Rc1 * (recY / Rc2));
                                float f = dataRe[v * _pConstants.VECTOR_LENGTH + index];
                                f *= recK;
                                _afSaftRe[p] += f;
                                f = dataIm[v * _pConstants.VECTOR_LENGTH + index];
                                f *= recK;
                                _afSaftIm[p] += f;
                            }
                        }
                    }
                }
            }
        }

        protected void ProcessSaftFromReImSafts(float[] saft)
        {

            // Unlike Process, this pass covers row 0 as well. Its accumulators stay zero, so that
            // row comes out as 0.
            for (int i = _iImageWidth * _iImageHeight, p = 0; p < i; p++)
            {
                if (_abSaftOvf[p])
                {
                    saft[p] = _pConstants.OUTPUT_DATA_LEVEL;
                    continue;
                }

                float reSaft = _afSaftRe[p] / _pConstants.VECTOR_COUNT;
                float imSaft = _afSaftIm[p] / _pConstants.VECTOR_COUNT;
                float Cur = (float)Math.Sqrt(reSaft * reSaft + imSaft * imSaft);
                if (Cur > _pConstants.OUTPUT_DATA_LEVEL) Cur = _pConstants.OUTPUT_DATA_LEVEL;
                saft[p] = Cur;
            }
        }
    }
}
