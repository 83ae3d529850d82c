/*
 * Performs the same group-average subtraction as WaveEliminationMath, but for data holding one
 * A-scan per unordered sensor pair, packed as in SaftTriangleNMath. Process walks each spacing
 * (bx, by), and CreateBase keeps only pairs whose transmitter has the smaller sensor index.
 * EliminateSurfaceWave builds the damped average SH, OptimizeBySTD chooses factors KA, and the
 * first TIME1 samples of each recorded A-scan lose SH times its factor.
 */
using System;
using BasicFunctions;

namespace MiraNeoMatrixCpuLibrary.Maths
{

    public class WaveEliminationTriangleMath
    {
        protected MiraNeoMatrixCpuConstants _pConstants;


        /// <summary>
        /// Slots for the current spacing, four per transmitter sensor, holding packed A-scan index
        /// plus one, with 0 as empty.
        /// </summary>
        protected int[] baseI;
        protected float[] SH;
        /// <summary>
        /// Leading TIME1 samples per packed A-scan, so VECTOR_COUNT must exceed the largest packed
        /// index.
        /// </summary>
        protected float[] ZA;
        protected float[] MP;
        /// <summary>
        /// Factor per packed A-scan, reset to 0 for each group.
        /// </summary>
        protected float[] KA;
        protected float[] TEST;
        protected int[] BASE_ONE_ASCANS; // for decrement in map

        protected int TIME1 = 200;
        protected int KAIN = 50;

        public WaveEliminationTriangleMath(MiraNeoMatrixCpuConstants constants)
        {
            _pConstants = constants;


            baseI = new int[_pConstants.SENSOR_COUNT * 4];

            SH = new float[_pConstants.VECTOR_LENGTH];
            ZA = new float[_pConstants.VECTOR_COUNT * TIME1];
            MP = new float[KAIN];
            KA = new float[_pConstants.VECTOR_COUNT];
            TEST = new float[TIME1];

            // Row offsets of the pair packing, built the same way as in SaftTriangleNMath; the
            // smaller sensor index is at most SENSOR_COUNT - 2, hence this length.
            BASE_ONE_ASCANS = new int[_pConstants.SENSOR_COUNT - 1];

            BASE_ONE_ASCANS[0] = 0;
            for (int m = 1; m < _pConstants.SENSOR_COUNT - 1; m++)
            {
                // For 4 sensors the offsets are 0, 3, 5.
                BASE_ONE_ASCANS[m] = BASE_ONE_ASCANS[m - 1] + _pConstants.SENSOR_COUNT - (m);
            }
        }

        public void Process(float[] data, IWaveMathCpuParameters parameters)
        {
            // Leaves data unchanged when compensation is off.
            if (!parameters.WaveUseSWCompensation)
            {
                return;
            }

            float fSpeed_mm_per_smp = parameters.WaveSpeed * 1000f / parameters.WaveADCFrequency_Hz;
            // Truncating integer conversion of microseconds to samples, e.g. WaveDelay 15 at
            // 10,000,000 Hz gives 150.
            int delay_smp = parameters.WaveDelay * parameters.WaveADCFrequency_Hz / 1000000;
            // Spacing (0,0) records no pair, so its pass changes no data.
            for (int by = 0; by < _pConstants.SENSOR_COUNT_Y; by++)
            {
                for (int bx = 0; bx < _pConstants.SENSOR_COUNT_X; bx++)
                {
                    // Required because CheckBase skips out-of-grid and larger-transmitter slots,
                    // which would otherwise keep indices from the previous spacing.
                    Array.Clear(baseI, 0, baseI.Length);
                    CreateBase(bx, by);
                    EliminateSurfaceWave(data, fSpeed_mm_per_smp, delay_smp);
                }
            }
        }

        /// <summary>
        /// Slots 0-3 take the four diagonal receivers, or slots 0-1 the two receivers along one
        /// axis when bx or by is zero.
        /// </summary>
        protected void CreateBase(int bx, int by)
        {
            for (int tX = 0; tX < _pConstants.SENSOR_COUNT_X; tX++)
            {
                for (int tY = 0; tY < _pConstants.SENSOR_COUNT_Y; tY++)
                {
                    if ((bx != 0) && (by != 0))
                    {
                        CheckBase(tX, tY, tX + bx, tY + by, 0);
                        CheckBase(tX, tY, tX + bx, tY - by, 1);
                        CheckBase(tX, tY, tX - bx, tY + by, 2);
                        CheckBase(tX, tY, tX - bx, tY - by, 3);
                    }
                    else if (by != 0)
                    {
                        CheckBase(tX, tY, tX, tY + by, 0);
                        CheckBase(tX, tY, tX, tY - by, 1);
                    }
                    else if (bx != 0)
                    {
                        CheckBase(tX, tY, tX + bx, tY, 0);
                        CheckBase(tX, tY, tX - bx, tY, 1);
                    }
                }
            }
        }

        protected void CheckBase(int txX, int txY, int rxX, int rxY, int ind)
        {
            if ((0 <= rxX) && (rxX < _pConstants.SENSOR_COUNT_X) && (0 <= rxY) && (rxY < _pConstants.SENSOR_COUNT_Y))
            {
                var st1 = txY * _pConstants.SENSOR_COUNT_X + txX;
                var st2 = rxY * _pConstants.SENSOR_COUNT_X + rxX;
                // Only the transmitter with the smaller index records the pair, so each unordered
                // pair joins its spacing group once.
                if (st1 < st2)
                {
                    // Packed index plus one, the +1 cancelling the packing's -1. Example with a
                    // 4x4 grid: sensors 1 and 6 give 15 + 6 - 1 = 20, so packed A-scan 19.
                    baseI[st1 * 4 + ind] = BASE_ONE_ASCANS[st1] + st2 - st1;
                }
            }
        }

        protected void EliminateSurfaceWave(float[] data, float fSpeed_mm_per_smp, int delay_smp)
        {
            Array.Clear(SH, 0, SH.Length);
            Array.Clear(KA, 0, KA.Length);

            // Samples needed to cross one SENSOR_STEP; that many trailing samples are left out of
            // the average.
            int iTORA = (int)Math.Round(_pConstants.SENSOR_STEP / fSpeed_mm_per_smp);

            var vectorLegnt = _pConstants.VECTOR_LENGTH - iTORA;

            var tConst = 2f * delay_smp - 1;
            for (int j = 0; j < vectorLegnt; j++)
            {
                // The sum is kept in a local and stored once, so SH[j] never holds a partial sum.
                var sh = 0f;
                int mk = 0;
                for (int i = 0; i < _pConstants.SENSOR_COUNT * 4; i++)
                {
                    var index = baseI[i];
                    if (index != 0)
                    {
                        mk++;
                        sh += data[(index - 1) * _pConstants.VECTOR_LENGTH + j];
                    }
                }
                sh /= mk;
                // Damping starts at 2 * delay_smp - 1: with delay_smp 10 it starts at sample 19,
                // and sample 69 is divided by e.
                if (j >= tConst)
                {
                    float t = (j - tConst) * 0.02f;
                    sh /= (float)Math.Exp(t);
                }
                SH[j] = sh;
            }

            for (int i = 0; i < _pConstants.SENSOR_COUNT * 4; i++)
            {
                var ind = baseI[i];
                if (ind != 0)
                {
                    for (int j = 0; j < TIME1; j++)
                    {
                        ZA[(ind - 1) * TIME1 + j] = data[(ind - 1) * _pConstants.VECTOR_LENGTH + j];
                    }
                }
            }

            // SH and ZA must be filled first; the subtraction below reads the KA this produces.
            OptimizeBySTD();

            for (int i = 0; i < _pConstants.SENSOR_COUNT * 4; i++)
            {
                var ind = baseI[i];
                if (ind != 0)
                {
                    for (int j = 0; j < TIME1; j++)
                    {
                        var ind0 = ind - 1;
                        int idx = ind0 * _pConstants.VECTOR_LENGTH + j;
                        // Only samples below TIME1 change, by SH[j] times the A-scan's chosen
                        // factor.
                        data[idx] = data[idx] - SH[j] * KA[ind0];
                    }
                }
            }
        }

        protected void OptimizeBySTD()
        {
            var zaa = BasicFunctions.BasicMathFunctions.GetSTD_OL(SH, 0, TIME1);
            for (int k4 = 0; k4 < _pConstants.VECTOR_COUNT; k4++)
            {
                float zaas = BasicFunctions.BasicMathFunctions.GetSTD_OL(ZA, k4 * TIME1, TIME1);
                for (int k5 = 0; k5 < KAIN; k5++)
                {
                    // Candidate multipliers run from 0.30 to 1.28 of the GetSTD_OL ratio between
                    // this A-scan and the template, in steps of 0.02.
                    var ka = (0.3f + k5 / 50f) * zaas / zaa;
                    for (int k6 = 0; k6 < TIME1; k6++)
                    {
                        TEST[k6] = ZA[k4 * TIME1 + k6] - SH[k6] * ka;
                    }
                    MP[k5] = BasicFunctions.BasicMathFunctions.GetSTD_OL(TEST, 0, TIME1);
                    // The last candidate scoring below its predecessor wins; when none does, KA
                    // stays 0.
                    if ((k5 > 0) && (MP[k5] < MP[k5 - 1]))
                        KA[k4] = ka;
                }
            }
        }

    }
}
