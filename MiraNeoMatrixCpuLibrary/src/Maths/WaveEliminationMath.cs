/*
 * Subtracts from the early samples of each A-scan a scaled average of the A-scans sharing its
 * sensor spacing, in place. A-scans are indexed over all ordered sensor pairs as transmitter *
 * SENSOR_COUNT + receiver. Process steps through each spacing (bx, by), and CreateBase records
 * that group's A-scans in baseI. EliminateSurfaceWave averages them into a damped template SH,
 * OptimizeBySTD picks a factor per A-scan from GetSTD_OL values, and the scaled template is
 * removed from the first TIME1 samples.
 */
using System;
using BasicFunctions;

namespace MiraNeoMatrixCpuLibrary.Maths
{
    public class WaveEliminationMath
    {
        protected MiraNeoMatrixCpuConstants _pConstants;


        /// <summary>
        /// Four slots per transmitter sensor for the current spacing, each holding an A-scan index
        /// plus one; 0 means empty.
        /// </summary>
        protected int[] baseI;
        /// <summary>
        /// Group average per sample; entries past the averaged range stay zero.
        /// </summary>
        protected float[] SH;
        /// <summary>
        /// The first TIME1 samples of each recorded A-scan, TIME1 values per A-scan index, so
        /// VECTOR_COUNT must exceed the largest index.
        /// </summary>
        protected float[] ZA;
        protected float[] MP;
        /// <summary>
        /// Chosen template factor per A-scan; it stays 0 if no candidate improved on its
        /// predecessor.
        /// </summary>
        protected float[] KA;
        protected float[] TEST;

        /// <summary>
        /// Number of leading samples corrected, which requires VECTOR_LENGTH of at least TIME1;
        /// KAIN is the number of candidate factors tried.
        /// </summary>
        protected int TIME1 = 200;
        protected int KAIN = 50;

        public WaveEliminationMath(MiraNeoMatrixCpuConstants constants)
        {
            _pConstants = constants;


            baseI = new int[_pConstants.SENSOR_COUNT * 4];

            SH = new float[_pConstants.VECTOR_LENGTH];
            ZA = new float[_pConstants.VECTOR_COUNT * TIME1];
            MP = new float[KAIN];
            KA = new float[_pConstants.VECTOR_COUNT];
            TEST = new float[TIME1];
        }

        public void Process(float[] data, IWaveMathCpuParameters parameters)
        {
            // With compensation off, data is returned untouched.
            if (!parameters.WaveUseSWCompensation)
            {
                return;
            }

            // Speed times 1000 over the ADC frequency gives distance per sample. delay_smp uses
            // integer arithmetic and truncates: WaveDelay 15 at 10,000,000 Hz gives 150.
            float fSpeed_mm_per_smp = parameters.WaveSpeed * 1000f / parameters.WaveADCFrequency_Hz;
            int delay_smp = parameters.WaveDelay * parameters.WaveADCFrequency_Hz / 1000000;
            // All spacings are visited, including (0,0); for that one CreateBase records nothing
            // and the subtraction loop changes no data.
            for (int by = 0; by < _pConstants.SENSOR_COUNT_Y; by++)
            {
                for (int bx = 0; bx < _pConstants.SENSOR_COUNT_X; bx++)
                {
                    // The clear is needed because CheckBase writes only in-grid slots, so indices
                    // left from the previous spacing would otherwise join this group.
                    Array.Clear(baseI, 0, baseI.Length);
                    CreateBase(bx, by);
                    // An ordered pair has one spacing, so each A-scan joins at most one group, and
                    // earlier in-place subtractions do not feed a later group's average.
                    EliminateSurfaceWave(data, fSpeed_mm_per_smp, delay_smp);
                }
            }
        }

        /// <summary>
        /// For each transmitter, records the receivers at (±bx, ±by) in slots 0-3 when both offsets
        /// are non-zero, or at ±by or ±bx in slots 0-1 when one is zero.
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

        /// <summary>
        /// Stores the pair only when the receiver lies inside the grid. Example with a 4x4 grid:
        /// transmitter (1,0) is sensor 1 and receiver (2,1) is sensor 6, giving A-scan 1 * 16 + 6 =
        /// 22, stored as 23.
        /// </summary>
        protected void CheckBase(int txX, int txY, int rxX, int rxY, int ind)
        {
            if ((0 <= rxX) && (rxX < _pConstants.SENSOR_COUNT_X) && (0 <= rxY) && (rxY < _pConstants.SENSOR_COUNT_Y))
            {
                var st1 = txY * _pConstants.SENSOR_COUNT_X + txX;
                var st2 = rxY * _pConstants.SENSOR_COUNT_X + rxX;
                var ifxAScan = st1 * _pConstants.SENSOR_COUNT_X * _pConstants.SENSOR_COUNT_Y + st2;
                // The +1 lets 0 mark an empty slot; readers subtract it again.
                baseI[st1 * 4 + ind] = ifxAScan + 1;
            }
        }

        protected void EliminateSurfaceWave(float[] data, float fSpeed_mm_per_smp, int delay_smp)
        {
            Array.Clear(SH, 0, SH.Length);
            Array.Clear(KA, 0, KA.Length);

            // Samples needed to cross one SENSOR_STEP; averaging stops that many samples before
            // the end of each A-scan.
            int iTORA = (int)Math.Round(_pConstants.SENSOR_STEP / fSpeed_mm_per_smp);

            var vectorLegnt = _pConstants.VECTOR_LENGTH - iTORA;

            // From sample 2 * delay_smp - 1 on, the average is divided by exp(0.02 per sample):
            // with delay_smp 10, tConst is 19 and sample 69 is divided by e.
            var tConst = 2f * delay_smp - 1;
            for (int j = 0; j < vectorLegnt; j++)
            {
                int mk = 0;
                for (int i = 0; i < _pConstants.SENSOR_COUNT * 4; i++)
                {
                    var index = baseI[i];
                    if (index != 0)
                    {
                        mk++;
                        SH[j] += data[(index - 1) * _pConstants.VECTOR_LENGTH + j];
                    }
                }
                // mk counts the recorded A-scans, so SH[j] is their mean at sample j.
                SH[j] /= mk;
                if (j >= tConst)
                {
                    float t = (j - tConst) * 0.02f;
                    SH[j] /= (float)Math.Exp(t);
                }
            }

            // Copies the leading TIME1 samples of each recorded A-scan into its ZA row for the
            // factor search.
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

            // Must follow the filling of SH and ZA for this group; it fills KA, which the loop
            // below reads.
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
                        // If vectorLegnt is below TIME1, SH there is still zero from the clear, so
                        // those samples are unchanged.
                        data[idx] = data[idx] - SH[j] * KA[ind0];
                    }
                }
            }
        }

        /// <summary>
        /// For each of the VECTOR_COUNT A-scans, tries KAIN factors (0.3 + k5/50) times the ratio
        /// of that A-scan's GetSTD_OL to the template's, that is, multipliers 0.30 to 1.28 in steps
        /// of 0.02. Each candidate is scored by GetSTD_OL of the residual. A-scans outside the
        /// group are also scored, but their KA is not used.
        /// </summary>
        protected void OptimizeBySTD()
        {
            var zaa = BasicFunctions.BasicMathFunctions.GetSTD_OL(SH, 0, TIME1);
            for (int k4 = 0; k4 < _pConstants.VECTOR_COUNT; k4++)
            {
                float zaas = BasicFunctions.BasicMathFunctions.GetSTD_OL(ZA, k4 * TIME1, TIME1);
                for (int k5 = 0; k5 < KAIN; k5++)
                {
                    var ka = (0.3f + k5 / 50f) * zaas / zaa;
                    for (int k6 = 0; k6 < TIME1; k6++)
                    {
                        TEST[k6] = ZA[k4 * TIME1 + k6] - SH[k6] * ka;
                    }
                    MP[k5] = BasicFunctions.BasicMathFunctions.GetSTD_OL(TEST, 0, TIME1);
                    // KA keeps the last candidate scoring below its predecessor. When scores fall
                    // and then rise, this is the lowest one; if none falls, KA stays 0.
                    if ((k5 > 0) && (MP[k5] < MP[k5 - 1]))
                        KA[k4] = ka;
                }
            }
        }
    }
}
