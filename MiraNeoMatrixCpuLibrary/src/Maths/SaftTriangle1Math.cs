/*
 * Builds SAFT images on the CPU from complex A-scans stored one per unordered sensor pair of a
 * rectangular array. The constructor precomputes three tables: a packed pair index, centred sensor
 * coordinates, and a mask of pairs whose sensors lie on opposite sides of the middle column.
 * Process walks a grid of image points in each slice and asks ComputeSaftValue for the coherent
 * sum of delayed samples at each point, then scales and caps it. The subclasses only choose the
 * pixel stride.
 */
using System;

namespace MiraNeoMatrixCpuLibrary.Maths
{
    /// <summary>
    /// Process only reads the precomputed tables, so one instance can process many frames, each
    /// call bringing its own arrays and parameters.
    /// </summary>
    public abstract class SaftTriangleNMath
    {

        protected MiraNeoMatrixCpuConstants _pConstants;



        protected int _iImageWidth;
        protected int _iImageHeight;
        protected int _iImageCount;

        protected float[] SCX;
        protected float[] SCY;
        protected bool[] CDH; // crack detection horisontal
        protected int[] BASE_ONE_ASCANS; // for decrement in map

        /// <summary>
        /// Pixel stride in both image directions; the subclasses shown return 1, 2 or 4.
        /// </summary>
        protected abstract int _Step { get; }


        public SaftTriangleNMath(MiraNeoMatrixCpuConstants constants, IMatrixCpuImageParameters settings)
        {
            _pConstants = constants;

            _iImageWidth = settings.ImageWidth;
            _iImageHeight = settings.ImageHeight;
            _iImageCount = settings.ImageCount;

            // Row start offsets of the upper-triangle packing, where pair (i, j) with i < j sits
            // at BASE_ONE_ASCANS[i] + j - i - 1. The length is SENSOR_COUNT - 1 because the last
            // sensor is never the smaller index.
            BASE_ONE_ASCANS = new int[_pConstants.SENSOR_COUNT - 1];

            BASE_ONE_ASCANS[0] = 0;
            for (int m = 1; m < _pConstants.SENSOR_COUNT - 1; m++)
            {
                // Row m-1 holds SENSOR_COUNT - m pairs. For 4 sensors the offsets are 0, 3, 5, so
                // pairs (0,1) to (0,3) take 0-2, (1,2) and (1,3) take 3-4, and (2,3) takes 5.
                BASE_ONE_ASCANS[m] = BASE_ONE_ASCANS[m - 1] + _pConstants.SENSOR_COUNT - (m);
            }

            SCX = new float[_pConstants.SENSOR_COUNT]; // sensor coordinates, X
            SCY = new float[_pConstants.SENSOR_COUNT]; // sensor coordinates, Y
            // Half the array span, so coordinates are centred on the origin: with 4 columns and
            // step s, X runs -1.5s, -0.5s, 0.5s, 1.5s.
            var MX = (_pConstants.SENSOR_COUNT_X - 1) * _pConstants.SENSOR_STEP / 2f;
            var MY = (_pConstants.SENSOR_COUNT_Y - 1) * _pConstants.SENSOR_STEP / 2f;
            for (int k = 0; k < _pConstants.SENSOR_COUNT_Y; k++)
                for (int m = 0; m < _pConstants.SENSOR_COUNT_X; m++)
                {
                    // Sensors are numbered row by row as k * SENSOR_COUNT_X + m, the numbering
                    // used by the pair packing.
                    SCX[k * _pConstants.SENSOR_COUNT_X + m] = _pConstants.SENSOR_STEP * m - MX;
                    SCY[k * _pConstants.SENSOR_COUNT_X + m] = _pConstants.SENSOR_STEP * k - MY;
                }

            // Indexed by packed pair number, which reaches SENSOR_COUNT * (SENSOR_COUNT - 1) / 2 -
            // 1, so VECTOR_COUNT must be at least that pair count.
            CDH = new bool[_pConstants.VECTOR_COUNT];
            // Columns below HC form the left half. With 4 columns HC is 2, so columns 0-1 are
            // left; with 5 columns HC is also 2, so the middle column counts as right.
            var HC = _pConstants.SENSOR_COUNT_X / 2;
            for (int k1 = 0; k1 < _pConstants.SENSOR_COUNT_Y; k1++)
                for (int m1 = 0; m1 < _pConstants.SENSOR_COUNT_X; m1++)
                {
                    var S1 = k1 * _pConstants.SENSOR_COUNT_X + m1;
                    for (int k2 = 0; k2 < _pConstants.SENSOR_COUNT_Y; k2++)
                        for (int m2 = 0; m2 < _pConstants.SENSOR_COUNT_X; m2++)
                        {
                            var S2 = k2 * _pConstants.SENSOR_COUNT_X + m2;
                            // Each unordered pair is visited once, with S1 < S2, matching the
                            // order ComputeSaftValue uses.
                            if (S1 < S2)
                            {
                                var CI = BASE_ONE_ASCANS[S1] + S2 - S1 - 1;
                                // True when exactly one sensor of the pair is left of HC, that is,
                                // the pair straddles the centre line; same-side pairs stay false.
                                CDH[CI] = (((m1 < HC) && (m2 >= HC)) || ((m2 < HC) && (!(m1 < HC))));
                            }
                        }
                }



        }

        /// <summary>
        /// Fills saft, laid out as ImageCount slices of ImageHeight rows by ImageWidth columns,
        /// with capped SAFT levels. dataRe and dataIm hold one VECTOR_LENGTH block per packed pair.
        /// Row 0 and pixels skipped by the stride are not written, so they keep whatever saft
        /// already held.
        /// </summary>
        public void Process(float[] dataRe, float[] dataIm, float[] saft, ISaftMathCpuParameters parameters)
        {

            var SCALE = _pConstants.SAFT_SCALE;


            // Slices are spread evenly across SENSOR_SIZE_Y; a single slice sits at Y = 0, which
            // avoids dividing by zero.
            float delta_Y = _iImageCount == 1 ? 0 : _pConstants.SENSOR_SIZE_Y / (_iImageCount - 1);


            // Depth per pixel; the same spacing is used for X, so pixels are square.
            float delta_Z = parameters.SaftHeight_mm / _iImageHeight;


            for (int m = 0; m < _iImageCount; m++)
            {
                // Centred slice position: with 3 slices, posY is -delta_Y, 0, delta_Y.
                var posY = (float)(m - (_iImageCount - 1) / 2f) * delta_Y;

                // Starting at row 1 keeps posZ above zero; at posZ 0 both pair weights would be 0,
                // or 0/0 directly under a sensor. With stride 2 the rows written are 1, 3, 5 and
                // the columns 0, 2, 4.
                for (int k = 1; k < _iImageHeight; k += _Step)
                {
                    var posZ = delta_Z * k;
                    for (int j = 0; j < _iImageWidth; j += _Step)
                    {
                        // Column 0 sits at SaftLeft_mm.
                        var posX = delta_Z * j + parameters.SaftLeft_mm;
                        var level = ComputeSaftValue(
                            dataRe, dataIm,
                            parameters.SaftCrackDetection,
                            parameters.SaftADCFrequency_Hz,
                            parameters.SaftSpeed,
                            parameters.SaftDelay,
                            parameters.SaftSignalLength,
                            posX, posY, posZ);
                        level *= SCALE;
                        // Only the upper bound is capped, and only after scaling; the magnitude is
                        // never negative.
                        if (level > _pConstants.OUTPUT_DATA_LEVEL) level = _pConstants.OUTPUT_DATA_LEVEL;
                        saft[m * _iImageHeight * _iImageWidth + k * _iImageWidth + j] = level;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the magnitude of a complex sum over sensor pairs. Each pair adds the sample
        /// whose path time matches the point, weighted by both sensors' angle factors, and the sum
        /// is divided by VECTOR_COUNT.
        /// </summary>
        protected float ComputeSaftValue(
            float[] dataRe, float[] dataIm,
            bool bCrackDetection,
            float fADCfreq, float fSpeed, float fDelay,
            int signalLength,
            float posX, float posY, float posZ)
        {
            var SRE = 0f;
            var SIM = 0f;

            for (int i = 0; i < _pConstants.SENSOR_COUNT; i++)
            {
                var sidX = SCX[i];
                var sidY = SCY[i];
                for (int j = i + 1; j < _pConstants.SENSOR_COUNT; j++)
                {
                    var sidbx = SCX[j];
                    var sidby = SCY[j];
                    var ifxAScan = BASE_ONE_ASCANS[i] + j - i - 1;

                    if (bCrackDetection)
                    {
                        // In crack detection mode only pairs straddling the centre line (CDH)
                        // contribute.
                        if (!CDH[ifxAScan]) continue;
                    }

                    //---------------------------Rbe=sqrt(Xb^2+Yb^2+Zb^2)----------------------------
                    var posX1 = sidX - posX;
                    var posY1 = sidY - posY;
                    var posZ1 = -posZ;
                    posX1 *= posX1;
                    posY1 *= posY1;
                    posZ1 *= posZ1;
                    var rbe = (float)Math.Sqrt(posX1 + posY1 + posZ1);
                    //------------------------Pbe=sqrt(Zb^2/(Xb^2+d*Yb^2+Zb^2))------------------------
                    var pbe = (float)Math.Sqrt(posZ1 / (posX1 + 25 * posY1 + posZ1));
                    //---------------------------Rea=sqrt(Xa^2+Ya^2+Za^2)----------------------------
                    posX1 = sidbx - posX;
                    posY1 = sidby - posY;
                    posZ1 = -posZ;
                    posX1 *= posX1;
                    posY1 *= posY1;
                    posZ1 *= posZ1;
                    var rea = (float)Math.Sqrt(posX1 + posY1 + posZ1);
                    //------------------------Pae=sqrt(Za^2/(Xa^2+d*Ya^2+Za^2))------------------------
                    var pea = (float)Math.Sqrt(posZ1 / (posX1 + 25 * posY1 + posZ1));
                    // The pair weight is the product of the two sensors' weights.
                    var paep = pea * pbe;
                    // Path length over 1000 and fSpeed, plus fDelay over 1,000,000, times fADCfreq
                    // gives a 1-based sample number, hence the -1. Example: path 20, fSpeed 2500,
                    // fDelay 0 and fADCfreq 10,000,000 give time 8e-6 and ar 79.
                    var ar = (int)Math.Round((((rea + rbe) / 1000 / fSpeed + fDelay / 1000000) * fADCfreq)) - 1;
                    // A sample at or beyond signalLength contributes nothing for this pair.
                    if (ar < signalLength)
                    {
                        SRE += paep * dataRe[ifxAScan * _pConstants.VECTOR_LENGTH + ar];
                        SIM += paep * dataIm[ifxAScan * _pConstants.VECTOR_LENGTH + ar];
                    }
                }
            }
            // The divisor is fixed, so pairs skipped by crack detection lower the level rather
            // than being renormalised.
            SRE /= _pConstants.VECTOR_COUNT;
            SIM /= _pConstants.VECTOR_COUNT;
            return (float)Math.Sqrt(SRE * SRE + SIM * SIM);
        }
    }


    /// <summary>
    /// Full-resolution variant: every pixel from row 1 on is written.
    /// </summary>
    public class SaftTriangle1Math : SaftTriangleNMath
    {
        protected override int _Step
        {
            get
            {
                return 1;
            }
        }

        public SaftTriangle1Math(MiraNeoMatrixCpuConstants constants, IMatrixCpuImageParameters settings)
            : base(constants, settings)
        {
        }
    }

    /// <summary>
    /// Writes every second row and column.
    /// </summary>
    public class SaftTriangle2Math : SaftTriangleNMath
    {
        protected override int _Step
        {
            get
            {
                return 2;
            }
        }

        public SaftTriangle2Math(MiraNeoMatrixCpuConstants constants, IMatrixCpuImageParameters settings)
            : base(constants, settings)
        {


        }

    }


    /// <summary>
    /// Writes every fourth row and column: rows 1, 5, 9 and columns 0, 4, 8.
    /// </summary>
    public class SaftTriangle4Math : SaftTriangleNMath
    {
        protected override int _Step
        {
            get
            {
                return 4;
            }
        }

        public SaftTriangle4Math(MiraNeoMatrixCpuConstants constants, IMatrixCpuImageParameters settings)
            : base(constants, settings)
        {
        }

    }
}
