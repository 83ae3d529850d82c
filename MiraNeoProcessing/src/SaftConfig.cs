/*
 * Holds the settings, flat raw-sample buffers and output arrays for a 2D SAFT computation as
 * public fields. The Delay and Velocity properties read either the measured or the configured
 * values, depending on one flag. The constructor sets the defaults and allocates the four sized
 * raw-data buffers. SetMatrixResolution turns a step size into an odd slice count.
 */
using System;

namespace MiraNeoProcessing
{
    #region SaftConfig
    /// <summary>
    /// Contains the configuration, inputs and outputs of the 2D_SAFT - Algorithm
    /// </summary>
    public class SaftConfig
    {
        /// <summary>
        /// Returns m_MeasuredDelay when m_bUseMeasuredSpeed is set, otherwise m_Delay. Velocity
        /// tests the same flag, so the two always switch together.
        /// </summary>
        public int Delay
        {
            get
            {
                if (m_bUseMeasuredSpeed)
                    return m_MeasuredDelay;
                else
                    return m_Delay;
            }
        }
        public int Velocity
        {
            get
            {
                if (m_bUseMeasuredSpeed)
                    return m_MeasuredSpeed;
                else
                    return m_Speed;
            }
        }
        /// <summary>
        /// Returns true if ADCs were overflowing during the latest measurement
        /// </summary>
        public bool Overflow { get { return m_bADCOverflow; } }
        /// <summary>
        /// Horizontal midpoint of the area, using integer division: the defaults give -50 + 100 / 2
        /// = 0, and a width of 101 would give -50 + 50 = 0 as well.
        /// </summary>
        public int CenterShift_mm { get { return m_SaftArea_mm_Left + m_SaftArea_mm_Width / 2; } }

        public int m_SignalLength;
        public int m_ADCFrequency_Hz;
        public bool m_bCrackDetection;
        public bool m_bSWCompensation;
        public bool m_bUseMeasuredSpeed;
        public float m_fTgc;
        public int m_fTgcDelay;
        public int m_2DFilterSize;
        public int m_FilterFrequency;
        public int m_FilterBandwidth;
        public int m_Delay;
        public int m_MeasuredDelay;
        public int m_Speed;
        public int m_MeasuredSpeed;
        public bool m_bADCOverflow;
        public int m_SaftArea_mm_Left;
        public int m_SaftArea_mm_Top;
        public int m_SaftArea_mm_Width;
        public int m_SaftArea_mm_Height;
        public int m_SaftArea_px_Width;
        public int m_SaftArea_px_Height;
        public int m_iSaftSize;

        public short[] m_psLinearRawData_8x4;
        public short[] m_psLinearRawData_16x4;
        public short[] m_psMatrixRawData_8x4;
        public short[] m_psMatrixRawData_16x4;
        /// <summary>
        /// The constructor does not allocate this buffer, so it stays null until assigned.
        /// </summary>
        public short[] m_psRawData;

        //Output of the calculations
        public ushort[] m_piLinearScreenArray;
        /// <summary>
        /// Neither output array is allocated here, so both are null until assigned.
        /// </summary>
        public ushort[] m_piMatrixScreenArray;

        public int m_MatrixQuality;
        public int m_SliceCount;

        public void SetMatrixSliceCount(int sliceCount) 
        {
            m_SliceCount = sliceCount;
        }
        /// <summary>
        /// A step of exactly zero yields one slice. Otherwise the count is the ceiling of
        /// SensorSizeY / step, made odd: a quotient of 3.5 gives 4, which then becomes 5.
        /// </summary>
        public void SetMatrixResolution(float step)
        {
            int ySliceCount;
            if (step == 0f)
                ySliceCount = 1;
            else
            {
                ySliceCount = (int)Math.Ceiling(MIRANEOConstants.SensorSizeY / step);
                // Raising an even count by one keeps every result odd, including a zero count,
                // which becomes 1.
                if (ySliceCount % 2 == 0)
                {
                    ySliceCount += 1;
                }
            }
            SetMatrixSliceCount(ySliceCount);
        }

        public SaftConfig()
        {
            m_SignalLength = MIRANEOConstants.VectorLength;
            m_SliceCount = 1;

            m_ADCFrequency_Hz = 1000000;
            m_bCrackDetection = false;
            m_bSWCompensation = true;
            // Measured and configured values start equal, so Delay reads 35 and Velocity reads
            // 2700 whichever source is chosen.
            m_bUseMeasuredSpeed = true;
            m_2DFilterSize = 9;
            m_FilterFrequency = 50000;
            m_FilterBandwidth = 25000;
            m_Delay = 35;
            m_MeasuredDelay = 35;
            m_Speed = 2700;
            m_MeasuredSpeed = 2700;

            // Spans -50 to 50 mm horizontally and 0 to 100 mm vertically on 100 by 100 pixels,
            // which is one pixel per millimetre.
            m_SaftArea_mm_Left = -50;
            m_SaftArea_mm_Top = 0;
            m_SaftArea_mm_Width = 100;
            m_SaftArea_mm_Height = 100;
            m_SaftArea_px_Width = 100;
            m_SaftArea_px_Height = 100;
            
            m_MatrixQuality = 2;
            m_iSaftSize = 0;

            // Each buffer is flat, holding VectorLength samples for each vector times that
            // layout's vector count.
            m_psLinearRawData_8x4 = new short[MIRANEOConstants.VectorLength * MIRANEOConstants.VectorCountLinear_8x4];
            m_psLinearRawData_16x4 = new short[MIRANEOConstants.VectorLength * MIRANEOConstants.VectorCountLinear_16x4];
            m_psMatrixRawData_8x4 = new short[MIRANEOConstants.VectorLength * MIRANEOConstants.VectorCountMatrix_8x4];
            m_psMatrixRawData_16x4 = new short[MIRANEOConstants.VectorLength * MIRANEOConstants.VectorCountMatrix_16x4];
        }
    }
    #endregion SaftConfig
}
