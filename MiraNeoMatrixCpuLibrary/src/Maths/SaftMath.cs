/*
 * Builds each image pixel by delay-and-sum over sensor pairs. The constructor lays out sensor
 * centres on a zero-centred grid (SCX, SCY) and a pair mask CDH. Process maps each image, row and
 * column to a point, asks ComputeSaftValue for it, then scales and caps the value into saft.
 * ComputeSaftValue sums, over the selected pairs, the complex sample at the pair's round-trip
 * delay times an angle weight, and returns the magnitude.
 */
using System;

namespace MiraNeoMatrixCpuLibrary.Maths
{
    public class SaftMath
    {
        protected MiraNeoMatrixCpuConstants _pConstants;

        protected int _iImageWidth;
        protected int _iImageHeight;
        protected int _iImageCount;

        /// <summary>
        /// Centres are indexed row × SENSOR_COUNT_X + column. Example for 8×4 with step 25: x runs
        /// from −87.5 to 87.5 and y from −37.5 to 37.5.
        /// </summary>
        protected float[] SCX;
        protected float[] SCY;
        /// <summary>
        /// Pair mask indexed by first sensor × SENSOR_COUNT + second, used when crack detection is
        /// on.
        /// </summary>
        protected bool[] CDH;

        public SaftMath(MiraNeoMatrixCpuConstants constants, IMatrixCpuImageParameters settings)
        {
            _pConstants = constants;
            _iImageWidth = settings.ImageWidth;
            _iImageHeight = settings.ImageHeight;
            _iImageCount = settings.ImageCount;

            SCX = new float[_pConstants.SENSOR_COUNT];
            SCY = new float[_pConstants.SENSOR_COUNT];

            float halfX = (_pConstants.SENSOR_COUNT_X - 1) * _pConstants.SENSOR_STEP / 2.0f;
            float halfY = (_pConstants.SENSOR_COUNT_Y - 1) * _pConstants.SENSOR_STEP / 2.0f;

            for (int i = 0; i < _pConstants.SENSOR_COUNT_Y; i++)
            {
                for (int j = 0; j < _pConstants.SENSOR_COUNT_X; j++)
                {
                    SCX[i * _pConstants.SENSOR_COUNT_X + j] = _pConstants.SENSOR_STEP * j - halfX;
                    SCY[i * _pConstants.SENSOR_COUNT_X + j] = _pConstants.SENSOR_STEP * i - halfY;
                }
            }

            CDH = new bool[_pConstants.SENSOR_COUNT * _pConstants.SENSOR_COUNT];

            // Проверка контроля расточки
            // Если контроль расточки отключен, то в противофазе участвуют все датчики
            // Если контроль расточки включен, то в противофазе участвуют левый ряд (0..3) левого блока и правый ряд (4..7) правого блока
            for (int j1 = 0; j1 < _pConstants.SENSOR_COUNT_Y; j1++)
            {
                for (int i1 = 0; i1 < _pConstants.SENSOR_COUNT_X; i1++)
                {
                    int j1_i1 = j1 * _pConstants.SENSOR_COUNT_X + i1;

                    for (int j2 = 0; j2 < _pConstants.SENSOR_COUNT_Y; j2++)
                    {
                        for (int i2 = 0; i2 < _pConstants.SENSOR_COUNT_X; i2++)
                        {
                            int j2_i2 = j2 * _pConstants.SENSOR_COUNT_X + i2;

                            // True when one sensor's column is 0..3 and the other's is 4 or more,
                            // whatever the rows. Columns 2 and 5 give true; 2 and 3, or 5 and 9,
                            // give false; a sensor paired with itself is false.
                            CDH[j1_i1 * _pConstants.SENSOR_COUNT + j2_i2] =
                                (((i1 <= 3) && (i2 >= 4)) || ((i2 <= 3) && (!(i1 < 4))));
                        }
                    }
                }
            }
        }

        public void Process(float[] dataRe, float[] dataIm, float[] saft, ISaftMathCpuParameters parameters)
        {
            // Images are spread across SENSOR_SIZE_Y. With SENSOR_SIZE_Y 100 and 5 images, zstep
            // is 25 and the image offsets computed below are −50, −25, 0, 25 and 50; a single
            // image sits at 0.
            float zstep = (_iImageCount == 1) ? 0 : _pConstants.SENSOR_SIZE_Y / (_iImageCount - 1);
            float step = parameters.SaftHeight_mm / _iImageHeight;

            for (int i = 0; i < _iImageCount; i++)
            {
                float temp = (i - (_iImageCount - 1) / 2) * zstep;

                // Row 0 is not written here; row j lies at depth step × j.
                for (int j = 1; j < _iImageHeight; j++)
                {
                    float y = step * j;

                    for (int k = 0; k < _iImageWidth; k++)
                    {
                        float x = step * k + parameters.SaftLeft_mm;
                        // Arguments map x to posX, the image offset temp to posY and the depth y
                        // to posZ.
                        float value = ComputeSaftValue(dataRe, dataIm, parameters.SaftCrackDetection, parameters.SaftADCFrequency_Hz,
                            parameters.SaftSpeed, parameters.SaftDelay, x, temp, y);
                        value *= _pConstants.SAFT_SCALE;

                        if (value > _pConstants.OUTPUT_DATA_LEVEL)
                        {
                            value = _pConstants.OUTPUT_DATA_LEVEL;
                        }

                        int pos = i * _iImageHeight * _iImageWidth + j * _iImageWidth + k;
                        saft[pos] = value;
                    }
                }
            }
        }

        protected float ComputeSaftValue(float[] dataRe, float[] dataIm, bool bCrackDetection, float fADCfreq,
            float fSpeed, float fDelay, float posX, float posY, float posZ)
        {
            float sumRe = 0;
            float sumIm = 0;

            for (int j1 = 0; j1 < _pConstants.SENSOR_COUNT; j1++)
            {
                float scX1 = SCX[j1];
                float scY1 = SCY[j1];

                for (int j2 = 0; j2 < _pConstants.SENSOR_COUNT; j2++)
                {
                    float scX2 = SCX[j2];
                    float scY2 = SCY[j2];

                    int pos = j1 * _pConstants.SENSOR_COUNT + j2;

                    // With crack detection the mask chooses the pairs; otherwise every ordered
                    // pair of two different sensors counts. pos also indexes the pair's vector, so
                    // VECTOR_COUNT must equal SENSOR_COUNT².
                    if (bCrackDetection ? CDH[pos] : (j1 != j2))
                    {
                        float X1_C = scX1 - posX;
                        float Y1_C = scY1 - posY;
                        float Z = 0.0f - posZ;
                        X1_C *= X1_C;
                        Y1_C *= Y1_C;
                        Z *= Z;
                        float R1_C = (float)System.Math.Sqrt(X1_C + Y1_C + Z);
                        // The weight lies between 0 and 1 and shrinks faster with Y offset than
                        // with X offset, because the Y term is weighted 25 times.
                        float cos1 = (float)System.Math.Sqrt(Z / (X1_C + 25.0f * Y1_C + Z));

                        float X2_C = scX2 - posX;
                        float Y2_C = scY2 - posY;
                        Z = 0.0f - posZ;
                        X2_C *= X2_C;
                        Y2_C *= Y2_C;
                        Z *= Z;
                        float R2_C = (float)System.Math.Sqrt(X2_C + Y2_C + Z);
                        float cos2 = (float)System.Math.Sqrt(Z / (X2_C + 25.0f * Y2_C + Z));

                        float cos = cos1 * cos2;

                        // Round-trip distance in mm over speed plus the delay in microseconds,
                        // times the sample rate, gives the sample index; a sample outside this
                        // pair's vector adds nothing.
                        int delay0 = (int)System.Math.Round(((R2_C + R1_C) / 1000.0f / fSpeed + fDelay / 1e6f) * fADCfreq) - 1;
                        // Example: R1 + R2 = 100 mm, speed 3000, zero delay and 10 MHz give
                        // round(333.3) − 1 = 332.
                        if (delay0 >= 0 && delay0 < _pConstants.VECTOR_LENGTH)
                        {
                            sumRe += dataRe[pos * _pConstants.VECTOR_LENGTH + delay0] * cos;
                            sumIm += dataIm[pos * _pConstants.VECTOR_LENGTH + delay0] * cos;
                        }
                    }
                }
            }

            sumRe /= _pConstants.VECTOR_COUNT;
            sumIm /= _pConstants.VECTOR_COUNT;

            return (float)System.Math.Sqrt(sumRe * sumRe + sumIm * sumIm);
        }
    }
}
