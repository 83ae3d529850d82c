/*
 * Holds the volume and view settings shared by the amplitude and A-scan getters, and turns
 * fractional cursor positions into valid indexes. Callers fill Parameters and call SetData before
 * any getter; after ResetData the getters return 0 or null.
 */
using System;
using System.Windows;
namespace PostProcessing
{
    public class DataPostProcessingBase
    {
        /// <summary>
        /// Cursor, area and gate settings, all in sample units. B-scan points are (x, z), C-scan
        /// points (x, y) and D-scan points (y, z). Gate bounds are inclusive.
        /// </summary>
        public class ParametersContainer
        {
            public Size BscanSize_sample, CscanSize_sample, DscanSize_sample;
            public Point BscanPosition_sample, CscanPosition_sample, DscanPosition_sample;
            public bool IsSlice, IsTruncate, IsArea;
            public int XSlice, XGateBegin, XGateEnd;
            public int YSlice, YGateBegin, YGateEnd;
            public int ZSlice, ZGateBegin, ZGateEnd;
            /// <summary>
            /// Area edges lie half the size on either side of the cursor, as doubles. For example,
            /// X 10 with width 5 gives 7.5..12.5, which FixSamplePosition rounds to 8 and 12, a
            /// span of 5 samples.
            /// </summary>
            public double BscanAreaLeft_sample { get { return BscanPosition_sample.X - BscanSize_sample.Width / 2; } }
            public double BscanAreaRight_sample { get { return BscanPosition_sample.X + BscanSize_sample.Width / 2; } }
            public double BscanAreaTop_sample { get { return BscanPosition_sample.Y - BscanSize_sample.Height / 2; } }
            public double BscanAreaBottom_sample { get { return BscanPosition_sample.Y + BscanSize_sample.Height / 2; } }
            public double CscanAreaLeft_sample { get { return CscanPosition_sample.X - CscanSize_sample.Width / 2; } }
            public double CscanAreaRight_sample { get { return CscanPosition_sample.X + CscanSize_sample.Width / 2; } }
            public double CscanAreaTop_sample { get { return CscanPosition_sample.Y - CscanSize_sample.Height / 2; } }
            public double CscanAreaBottom_sample { get { return CscanPosition_sample.Y + CscanSize_sample.Height / 2; } }
            public double DscanAreaLeft_sample { get { return DscanPosition_sample.X - DscanSize_sample.Width / 2; } }
            public double DscanAreaRight_sample { get { return DscanPosition_sample.X + DscanSize_sample.Width / 2; } }
            public double DscanAreaTop_sample { get { return DscanPosition_sample.Y - DscanSize_sample.Height / 2; } }
            public double DscanAreaBottom_sample { get { return DscanPosition_sample.Y + DscanSize_sample.Height / 2; } }
            /// <summary>
            /// Gives the column for the B-scan A-scan: the found maximum's X after an area search,
            /// otherwise the cursor X. The amplitude getters set or clear the found position, so
            /// the last one called decides which value applies.
            /// </summary>
            public double BscanAscanPosition_sample
            {
                get
                {
                    if (IsArea && BscanFoundPosition_sample != null)
                    {
                        return ((Point)BscanFoundPosition_sample).X;
                    }
                    return BscanPosition_sample.X;
                }
            }
            public double CscanAscanPosition_sample
            {
                get
                {
                    if (IsArea && CscanFoundPosition_sample != null)
                    {
                        return ((Point)CscanFoundPosition_sample).X;
                    }
                    return CscanPosition_sample.X;
                }
            }
            /// <summary>
            /// For the D-scan the found point is (y, z), so this returns a Y plane index.
            /// </summary>
            public double DscanAscanPosition_sample
            {
                get
                {
                    if (IsArea && DscanFoundPosition_sample != null)
                    {
                        return ((Point)DscanFoundPosition_sample).X;
                    }
                    return DscanPosition_sample.X;
                }
            }
            public Point? BscanFoundPosition_sample; // позиция найденного максимума внутри области в отсчетах
            public Point? CscanFoundPosition_sample; // позиция найденного максимума внутри области в отсчетах
            public Point? DscanFoundPosition_sample; // позиция найденного максимума внутри области в отсчетах
        }

        /// <summary>
        /// Volume extents: _dataWidth samples per row (X) and _dataHeight rows per plane (Z). The Y
        /// count is _data.Length.
        /// </summary>
        protected int _dataWidth, _dataHeight;
        /// <summary>
        /// One flat array per Y plane, laid out row by row as [z * _dataWidth + x].
        /// </summary>
        protected ushort[][] _data;
        public ParametersContainer Parameters;

        public void ResetData()
        {
            _dataWidth = 0;
            _dataHeight = 0;
            _data = null;
        }

        /// <summary>
        /// Each plane must hold at least dataWidth * dataHeight samples. The array reference is
        /// kept, not copied, so later changes made by the caller show through.
        /// </summary>
        public void SetData(ushort[][] data, int dataWidth, int dataHeight)
        {
            _dataWidth = dataWidth;
            _dataHeight = dataHeight;
            _data = data;
        }

        protected int FixXSamplePosition(double x)
        {
            return FixSamplePosition(x, 0, _dataWidth - 1);
        }

        protected int FixYSamplePosition(double y)
        {
            // Y is bounded by the plane count, so _data must be set before this is called.
            return FixSamplePosition(y, 0, _data.Length - 1);
        }

        protected int FixZSamplePosition(double z)
        {
            return FixSamplePosition(z, 0, (int)_dataHeight - 1);
        }

        /// <summary>
        /// Rounds to the nearest index with Math.Round's default banker's rounding (2.5 gives 2,
        /// 3.5 gives 4), then clamps to ll..hl, e.g. -3.2 with ll 0 gives 0. If hl &lt; ll, as with
        /// an empty dimension, hl wins.
        /// </summary>
        protected int FixSamplePosition(double p, int ll, int hl)
        {
            return Math.Min(Math.Max((int)Math.Round(p), ll), hl);
        }
    }
}
