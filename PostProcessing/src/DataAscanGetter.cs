/*
 * Builds A-scan profiles, one amplitude per sample along a line through the volume, at the
 * position each view's *AscanPosition_sample gives. In slice mode the line is read from the fixed
 * slice. In gate mode each point is the maximum over the gate, as in the projections of
 * DataAmplitudeCalculator. Results are short arrays, and null means there is no data.
 */
using System;
using System.Diagnostics;
namespace PostProcessing
{
    public class DataAscanGetter : DataPostProcessingBase
    {
        /// <summary>
        /// Builds the B-scan A-scan: one value per Z at column posX. After an area search, the
        /// column is the found maximum's X.
        /// </summary>
        public short[] GetBscanAscan()
        {
            if (_data == null)
            {
                return null;
            }

            try
            {
                int posX = FixXSamplePosition(Parameters.BscanAscanPosition_sample);
                var res = new short[_dataHeight];
                // A single-plane volume is always treated as a slice.
                if (_data.Length == 1 || Parameters.IsSlice) // срез
                {
                    int inx = Math.Min(_data.Length - 1, Parameters.YSlice);
                    ushort[] globydata = _data[inx];
                    for (int iz = 0; iz < _dataHeight; iz++)
                    {
                        // In an unchecked context the ushort-to-short cast keeps the bits, so
                        // samples above 32767 come out negative, e.g. 40000 becomes -25536.
                        res[iz] = (short)globydata[iz * _dataWidth + posX];
                    }
                }
                else // строб
                {
                    for (int iz = 0; iz < _dataHeight; iz++)
                    {
                        ushort maxAmpl = 0;
                        int posZ = iz * _dataWidth + posX;
                        // The gate end is clamped to the last plane, so a gate that runs past the
                        // volume is cut short.
                        int nyLast = Math.Min(_data.Length - 1, Parameters.YGateEnd);
                        for (int iy = Parameters.YGateBegin; iy <= nyLast; iy++)
                        {
                            maxAmpl = Math.Max(maxAmpl, _data[iy][posZ]);
                        }
                        res[iz] = (short)maxAmpl;
                    }
                }
                return res;
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc);
            }
            return null;
        }

        /// <summary>
        /// Builds the C-scan A-scan: one value per Y plane at column posX, read at depth ZSlice or
        /// as the maximum over the Z gate.
        /// </summary>
        public short[] GetCscanAscan()
        {
            if (_data == null)
            {
                return null;
            }

            int posX = FixXSamplePosition(Parameters.CscanAscanPosition_sample);
            var res = new short[_data.Length];
            if (Parameters.IsSlice) // срез
            {
                int inz = Math.Min(_dataHeight - 1, Parameters.ZSlice);
                for (int iy = 0; iy < _data.Length; iy++)
                {
                    res[iy] = (short)_data[iy][inz * _dataWidth + posX];
                }
            }
            else // строб
            {
                for (int iy = 0; iy < _data.Length; iy++)
                {
                    ushort maxAmpl = 0;
                    for (int iz = Parameters.ZGateBegin; iz <= Parameters.ZGateEnd; iz++)
                    {
                        maxAmpl = Math.Max(maxAmpl, _data[iy][iz * _dataWidth + posX]);
                    }
                    res[iy] = (short)maxAmpl;
                }
            }
            return res;
        }

        /// <summary>
        /// Builds the D-scan A-scan: the position is a Y plane index, and the result has one value
        /// per Z, taken at column XSlice or as the maximum over the X gate within each row.
        /// </summary>
        public short[] GetDscanAscan()
        {
            if (_data == null)
            {
                return null;
            }

            int posY = FixYSamplePosition(Parameters.DscanAscanPosition_sample);
            if (posY >= _data.Length)
            {
                Trace.TraceWarning($"GetDscanAscan: posY=={posY} >= _data.Length=={_data.Length}");
                return null;
            }
            ushort[] globydata = _data[posY];
            var res = new short[_dataHeight];
            if (Parameters.IsSlice) // срез
            {
                int inx = Math.Min(_dataWidth - 1, Parameters.XSlice);
                for (int iz = 0; iz < _dataHeight; iz++)
                {
                    res[iz] = (short)globydata[iz * _dataWidth + inx];
                }
            }
            else // строб
            {
                for (int iz = 0; iz < _dataHeight; iz++)
                {
                    ushort maxAmpl = 0;
                    for (int ix = Parameters.XGateBegin; ix <= Parameters.XGateEnd; ix++)
                    {
                        maxAmpl = Math.Max(maxAmpl, globydata[iz * _dataWidth + ix]);
                    }
                    res[iz] = (short)maxAmpl;
                }
            }
            return res;
        }
    }
}
