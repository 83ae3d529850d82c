/*
 * Judges each sensor of a grid by comparing its recordings against each neighbour in the
 * surrounding 3x3 block. For each neighbour pair it computes the correlation of the two pair
 * vectors over a sample window and keeps the neighbour with the highest positive value. From that
 * best pair's signal energy and the two sensors' noise energy it derives a signal-to-noise ratio
 * in dB. A sensor passes when correlation is at least COSIM and SNR at least SNRDB. The scratch
 * buffers are static and shared by every call, so two concurrent calls would overwrite each
 * other's data.
 */
using MiraNeoParameters;
using System;

namespace MiraNeoDesktop
{
    public class ArraySelcheckProcessing
    {
        /// <summary>
        /// Noise vectors are read from block NOISE_IND, that is starting NOISE_IND*sensorCount
        /// vectors into the noise buffer.
        /// </summary>
        private static int NOISE_IND = 4;
        private static int OFFSET = 0;
        /// <summary>
        /// The window runs from OFFSET to OFFSET+RANGE inclusive, 151 samples with these values, so
        /// signalLength must exceed OFFSET+RANGE.
        /// </summary>
        private static int RANGE = 150;
        private static int SNRDB = 14;
        private static float COSIM = 0.9f;

        private static int sensorCountX = ArraySelfchekConstants.SENSOR_COUNT_X;
        private static int sensorCountY = ArraySelfchekConstants.SENSOR_COUNT_Y;
        private static int sensorCount = ArraySelfchekConstants.SENSOR_COUNT;
        private static int signalLength = ArraySelfchekConstants.VECTOR_LENGTH;

        private static readonly short[] v1s = new short[signalLength];
        private static readonly short[] v2s = new short[signalLength];
        private static readonly short[] v1n = new short[signalLength];
        private static readonly short[] v2n = new short[signalLength];


        /// <summary>
        /// signals holds sensorCount*sensorCount vectors of signalLength samples; the vector for
        /// the ordered pair (a, b) starts at vector index a*sensorCount+b. All three outputs are
        /// indexed by y*sensorCountX+x.
        /// </summary>
        public static void Do(short[] noise, short[] signals, out bool[] status, out float[] medb, out float[] simpc)
        {
            status = new bool[sensorCount];
            medb = new float[sensorCount];
            simpc = new float[sensorCount];
            for (int x = 0; x < sensorCountX; x++)      //по х
            {
                for (int y = 0; y < sensorCountY; y++) //по y
                {
                    int ind = y * sensorCountX + x;  // индекс текущего датчика (по порядку)
                    // Starts at 0, so only a positive correlation can select a neighbour. If none
                    // is positive, both energy sums stay 0, snr becomes log of 0/0, which is NaN,
                    // the NaN comparison fails and status stays false.
                    float maxb = 0; //временная переменная для поиска настоящего соседа
                    float sumNn = 0; //Временные переменные для вычисления ккноварианции
                    float sumNss = 0;
                    // Neighbours outside the grid are skipped, so a corner sensor has 3
                    // neighbours, an edge sensor 5 and an inner one 8.
                    for (int k = x - 1; k <= x + 1; k++)
                        for (int h = y - 1; h <= y + 1; h++)
                        {

                            if (k >= 0 && k < sensorCountX && h >= 0 && h < sensorCountY) //проверка на попадание внутр датчиков
                            {

                                if (k == x && h == y) //если x, пропуск
                                {
                                    continue;
                                }
                                int IndNeib = h * sensorCountX + k;//для соседнего
                                // The pair is read in both orders, (current, neighbour) and
                                // (neighbour, current), and those two vectors are correlated.
                                int sigIndNeib1 = ind * sensorCount + IndNeib; //для соседнего с текущим
                                int sigIndNeib2 = IndNeib * sensorCount + ind;

                                //выделяем нужную строчку данных от х-ого датчика
                                Buffer.BlockCopy(signals, (sigIndNeib1) * signalLength * sizeof(short), v1s, 0, signalLength * sizeof(short));
                                //выделяем нужную строчку данных от его соседа
                                Buffer.BlockCopy(signals, sigIndNeib2 * signalLength * sizeof(short), v2s, 0, signalLength * sizeof(short)); 
                               
                                //для шума 1 и 2 сенсора
                                Buffer.BlockCopy(noise, (NOISE_IND * sensorCount + ind) * signalLength * sizeof(short), v1n, 0, signalLength * sizeof(short));
                                Buffer.BlockCopy(noise, (NOISE_IND * sensorCount + IndNeib) * signalLength * sizeof(short), v2n, 0, signalLength * sizeof(short));


                                //Вычисление параметров: 
                                float sumV12 = 0f;
                                float sumV1s = 0f;
                                float sumV2s = 0f;
                                float sumNN = 0;
                                float sumSS = 0;

                                float ST = 0;
                                float SS = 0;
                                // First pass: window means of both vectors, used to centre them in
                                // the second pass.
                                for (int i = OFFSET; i <= OFFSET + RANGE; i++)
                                {
                                    ST += v1s[i];
                                    SS += v2s[i];
                                }

                                ST /= RANGE;
                                SS /= RANGE;
                                for (int i = OFFSET; i <= OFFSET + RANGE; i++)
                                {
                                    float v1sT = v1s[i] - ST;
                                    float v2sT = v2s[i] - SS;

                                    sumV12 += v1sT * v2sT;
                                    sumV1s += v1sT * v1sT;
                                    sumV2s += v2sT * v2sT;

                                    // Unlike the correlation sums, the energy sums use raw
                                    // uncentred samples.
                                    sumNN = sumNN + v1n[i] * v1n[i] + v2n[i] * v2n[i];
                                    sumSS = sumSS + v1s[i] * v1s[i] + v2s[i] * v2s[i];
                                }

                                //вычисляем расходимость
                                float b = sumV12 / ((float)Math.Sqrt(sumV1s * sumV2s)); //кроссковариация
                                
                                if (maxb < b)
                                {
                                    maxb = b;
                                    sumNn = sumNN;//временная переменная для корреляции
                                    sumNss = sumSS;
                                }
                            }
                        }

                    //Определение соотношения сигнал-шум в dB
                    float snr = 10 * (float)Math.Log10(sumNss / sumNn);
                    // Both thresholds must hold; the SNR and best correlation are stored whether
                    // the sensor passes or not.
                    if (maxb >= COSIM && snr >= SNRDB)
                    {
                        status[ind] = true;
                    }
                    medb[ind] = snr;
                    simpc[ind] = maxb;                    
                }
            }
        }
    }
}
