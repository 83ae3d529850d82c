/*
 * Turns the stored volume into one decibel reading for the B-, C- or D-scan cursor, or for all
 * three views together. Samples are read as _data[y][z * _dataWidth + x], so _data.Length is the Y
 * count, _dataWidth the X count and _dataHeight the Z count. Each getter clamps the cursor and
 * area bounds with the base-class Fix*SamplePosition helpers and picks slice or gate mode from
 * Parameters. In area mode it writes the winning sample into the matching *FoundPosition_sample,
 * which DataAscanGetter then follows through the *AscanPosition_sample properties. SetData and
 * Parameters must be set before any getter is called, and with no data every getter returns 0.
 */
using System;
using System.Windows;
namespace PostProcessing
{
    public class DataAmplitudeCalculator : DataPostProcessingBase
    {
        /// <summary>
        /// Reads the sample at (posX, posZ) on the fixed Y plane YSlice. Only the upper end of
        /// YSlice is clamped, so with 40 planes and YSlice 55 plane 39 is read.
        /// </summary>
        protected ushort ComputeAmplitudeOnSliceY(int posX, int posZ)
        {
            int inx = Math.Min(_data.Length - 1, Parameters.YSlice);
            return _data[inx][posZ * _dataWidth + posX];
        }

        /// <summary>
        /// Gives the largest sample along Y from YGateBegin to YGateEnd inclusive at (posX, posZ),
        /// a maximum projection through the gate. If the gate is empty (begin after end), the loop
        /// does not run and the result is 0.
        /// </summary>
        protected ushort ComputeAmplitudeOnGateY(int posX, int posZ)
        {
            ushort maxAmpl = 0;
            for (int iy = Parameters.YGateBegin; iy <= Parameters.YGateEnd; iy++)
            {
                maxAmpl = Math.Max(maxAmpl, _data[iy][posZ * _dataWidth + posX]);
            }
            return maxAmpl;
        }

        /// <summary>
        /// Reads the B-scan in the X-Z plane: the cursor's X is the X column and its Y is the Z
        /// row. BscanFoundPosition_sample is cleared first, so afterwards it is non-null only if an
        /// area search ran.
        /// </summary>
        public float GetBscanAmplitude()
        {
            Parameters.BscanFoundPosition_sample = null;
            if (_data == null)
            {
                return 0;
            }
            ushort maxAmpl = 0;
            // The cursor is rounded and clamped into the volume, e.g. X 12.7 with 10 columns gives
            // 9.
            int posX = FixXSamplePosition(Parameters.BscanPosition_sample.X);
            int posZ = FixZSamplePosition(Parameters.BscanPosition_sample.Y);
            // Area mode looks for the largest value in the BscanSize_sample rectangle centred on
            // the cursor. Because the tests below use a strict <, the first maximum in scan order
            // wins (lowest X, then lowest Z). If no sample is above 0, the found position stays at
            // the cursor.
            if (Parameters.IsArea) // ищем максимум в области
            {
                int nleftx = FixXSamplePosition(Parameters.BscanAreaLeft_sample);
                int nrightx = FixXSamplePosition(Parameters.BscanAreaRight_sample);
                int ntopz = FixZSamplePosition(Parameters.BscanAreaTop_sample);
                int nbotz = FixZSamplePosition(Parameters.BscanAreaBottom_sample);
                // максимыльные амплитуды и их координаты
                int bx = posX, bz = posZ;
                // A volume with a single Y plane is always read as a slice, whatever IsSlice says.
                if (_data.Length == 1 || Parameters.IsSlice) // срез
                {
                    for (int ix = nleftx; ix <= nrightx; ix++)
                    {
                        for (int iz = ntopz; iz <= nbotz; iz++)
                        {
                            ushort ampl = ComputeAmplitudeOnSliceY(ix, iz);
                            if (maxAmpl < ampl)
                            {
                                maxAmpl = ampl;
                                bx = ix;
                                bz = iz;
                            }
                        }
                    }
                }
                else // строб
                {
                    // IsTruncate cuts the area to the X and Z gates. If that leaves left > right
                    // or top > bottom, the loops run zero times and the result is 0 dB at the
                    // cursor position.
                    if (Parameters.IsTruncate)
                    {
                        if (nleftx < Parameters.XGateBegin)
                        {
                            nleftx = Parameters.XGateBegin;
                        }
                        if (nrightx > Parameters.XGateEnd)
                        {
                            nrightx = Parameters.XGateEnd;
                        }
                        if (ntopz < Parameters.ZGateBegin)
                        {
                            ntopz = Parameters.ZGateBegin;
                        }
                        if (nbotz > Parameters.ZGateEnd)
                        {
                            nbotz = Parameters.ZGateEnd;
                        }
                    }
                    for (int ix = nleftx; ix <= nrightx; ix++)
                    {
                        for (int iz = ntopz; iz <= nbotz; iz++)
                        {
                            // Each area cell is itself a maximum over the Y gate, so this finds
                            // the largest value in a three-dimensional block.
                            ushort ampl = ComputeAmplitudeOnGateY(ix, iz);
                            if (maxAmpl < ampl)
                            {
                                maxAmpl = ampl;
                                bx = ix;
                                bz = iz;
                            }
                        }
                    }
                }
                // Kept for GetBscanAscan, which takes this point's X through
                // BscanAscanPosition_sample.
                Parameters.BscanFoundPosition_sample = new Point(bx, bz);
            }
            else if (_data.Length == 1 || Parameters.IsSlice) // срез
            {
                maxAmpl = ComputeAmplitudeOnSliceY(posX, posZ);
            }
            else // строб
            {
                if (Parameters.IsTruncate)
                {
                    // In point mode with truncation, a cursor outside the X or Z gate reads 0
                    // instead of a gate maximum.
                    if (posX < Parameters.XGateBegin || posX > Parameters.XGateEnd || posZ < Parameters.ZGateBegin || posZ > Parameters.ZGateEnd)
                    {
                        maxAmpl = 0;
                    }
                    else
                    {
                        maxAmpl = ComputeAmplitudeOnGateY(posX, posZ);
                    }
                }
                else
                {
                    maxAmpl = ComputeAmplitudeOnGateY(posX, posZ);
                }
            }

            // Converts to decibels, adding 1 so that zero maps to 0 dB and not to minus infinity:
            // 0 gives 0, 99 gives 40, and 65535 gives about 96.3.
            float res = (float)(20 * Math.Log10(Math.Abs((int)maxAmpl) + 1));
            return res;
        }

        /// <summary>
        /// Reads (posX, posY) at the fixed depth ZSlice, whose upper end is clamped to _dataHeight
        /// - 1.
        /// </summary>
        protected ushort ComputeAmplitudeOnSliceZ(int posX, int posY)
        {
            int inz = Math.Min(_dataHeight - 1, Parameters.ZSlice);
            return _data[posY][inz * _dataWidth + posX];
        }

        /// <summary>
        /// Gives the largest sample over Z from ZGateBegin to ZGateEnd inclusive at column posX of
        /// plane posY. An empty gate gives 0.
        /// </summary>
        protected ushort ComputeAmplitudeOnGateZ(int posX, int posY)
        {
            ushort maxAmpl = 0;
            for (int iz = Parameters.ZGateBegin; iz <= Parameters.ZGateEnd; iz++)
            {
                maxAmpl = Math.Max(maxAmpl, _data[posY][iz * _dataWidth + posX]);
            }
            return maxAmpl;
        }

        /// <summary>
        /// Reads the C-scan in the X-Y plane: the cursor's X is the column and its Y is the plane
        /// index. The flow is the same as in GetBscanAmplitude, except that slice mode is chosen
        /// only by IsSlice and the result goes into CscanFoundPosition_sample as (x, y).
        /// </summary>
        public float GetCscanAmlitude()
        {
            Parameters.CscanFoundPosition_sample = null;
            if (_data == null)
            {
                return 0;
            }
            ushort maxAmpl = 0;
            int posX = FixXSamplePosition(Parameters.CscanPosition_sample.X);
            // The cursor's Y is clamped to the plane count, which needs _data to be set; the null
            // check above ensures that.
            int posY = FixYSamplePosition(Parameters.CscanPosition_sample.Y);
            if (Parameters.IsArea) // ищем максимум в области
            {
                int nleftx = FixXSamplePosition(Parameters.CscanAreaLeft_sample);
                int nrightx = FixXSamplePosition(Parameters.CscanAreaRight_sample);
                int ntopy = FixYSamplePosition(Parameters.CscanAreaTop_sample);
                int nboty = FixYSamplePosition(Parameters.CscanAreaBottom_sample);
                // максимыльные амплитуды и их координаты
                int bx = posX, by = posY;
                if (Parameters.IsSlice) // срез
                {
                    for (int ix = nleftx; ix <= nrightx; ix++)
                    {
                        for (int iy = ntopy; iy <= nboty; iy++)
                        {
                            ushort ampl = ComputeAmplitudeOnSliceZ(ix, iy);
                            if (maxAmpl < ampl)
                            {
                                maxAmpl = ampl;
                                bx = ix;
                                by = iy;
                            }
                        }
                    }
                }
                else // строб
                {
                    // Truncation cuts the area to the X and Y gates.
                    if (Parameters.IsTruncate)
                    {
                        if (nleftx < Parameters.XGateBegin)
                        {
                            nleftx = Parameters.XGateBegin;
                        }
                        if (nrightx > Parameters.XGateEnd)
                        {
                            nrightx = Parameters.XGateEnd;
                        }
                        if (ntopy < Parameters.YGateBegin)
                        {
                            ntopy = Parameters.YGateBegin;
                        }
                        if (nboty > Parameters.YGateEnd)
                        {
                            nboty = Parameters.YGateEnd;
                        }
                    }
                    for (int ix = nleftx; ix <= nrightx; ix++)
                    {
                        // In this loop iz walks Y plane indexes and is passed as posY.
                        for (int iz = ntopy; iz <= nboty; iz++)
                        {
                            ushort ampl = ComputeAmplitudeOnGateZ(ix, iz);
                            if (maxAmpl < ampl)
                            {
                                maxAmpl = ampl;
                                bx = ix;
                                by = iz;
                            }
                        }
                    }
                }
                // CscanAscanPosition_sample hands this point's X to GetCscanAscan.
                Parameters.CscanFoundPosition_sample = new Point(bx, by);
            }
            else if (Parameters.IsSlice) // срез
            {
                maxAmpl = ComputeAmplitudeOnSliceZ(posX, posY);
            }
            else // строб
            {
                if (Parameters.IsTruncate)
                {
                    // Outside the X or Y gate, the truncated point reading is 0.
                    if (posX < Parameters.XGateBegin || posX > Parameters.XGateEnd || posY < Parameters.YGateBegin || posY > Parameters.YGateEnd)
                    {
                        maxAmpl = 0;
                    }
                    else
                    {
                        maxAmpl = ComputeAmplitudeOnGateZ(posX, posY);
                    }
                }
                else
                {
                    maxAmpl = ComputeAmplitudeOnGateZ(posX, posY);
                }
            }

            float res = (float)(20 * Math.Log10(Math.Abs((int)maxAmpl) + 1));
            return res;
        }

        /// <summary>
        /// Reads (posY, posZ) at the fixed column XSlice, whose upper end is clamped to _dataWidth
        /// - 1.
        /// </summary>
        protected ushort ComputeAmplitudeOnSliceX(int posY, int posZ)
        {
            int inx = Math.Min(_dataWidth - 1, Parameters.XSlice);
            return _data[posY][posZ * _dataWidth + inx];
        }

        /// <summary>
        /// Gives the largest sample over X from XGateBegin to XGateEnd inclusive within row posZ of
        /// plane posY.
        /// </summary>
        protected ushort ComputeAmplitudeOnGateX(int posY, int posZ)
        {
            ushort maxAmpl = 0;
            for (int ix = Parameters.XGateBegin; ix <= Parameters.XGateEnd; ix++)
            {
                maxAmpl = Math.Max(maxAmpl, _data[posY][posZ * _dataWidth + ix]);
            }
            return maxAmpl;
        }

        /// <summary>
        /// Reads the D-scan in the Y-Z plane: the cursor's X is a Y plane index and its Y is the Z
        /// row. It follows the same area, slice and gate flow as the C-scan getter and stores the
        /// result as (y, z) in DscanFoundPosition_sample.
        /// </summary>
        public float GetDscanAmplitude()
        {
            Parameters.DscanFoundPosition_sample = null;
            if (_data == null)
            {
                return 0;
            }
            ushort maxAmpl = 0;
            // The cursor's X is clamped with the Y helper because in this view the horizontal axis
            // runs across planes.
            int posY = FixYSamplePosition(Parameters.DscanPosition_sample.X);
            int posZ = FixZSamplePosition(Parameters.DscanPosition_sample.Y);
            if (Parameters.IsArea) // ищем максимум в области
            {
                int nlefty = FixYSamplePosition(Parameters.DscanAreaLeft_sample);
                int nrighty = FixYSamplePosition(Parameters.DscanAreaRight_sample);
                int ntopz = FixZSamplePosition(Parameters.DscanAreaTop_sample);
                int nbotz = FixZSamplePosition(Parameters.DscanAreaBottom_sample);
                // максимыльные амплитуды и их координаты
                int by = posY, bz = posZ;
                if (Parameters.IsSlice) // срез
                {
                    for (int iy = nlefty; iy <= nrighty; iy++)
                    {
                        for (int iz = ntopz; iz <= nbotz; iz++)
                        {
                            ushort ampl = ComputeAmplitudeOnSliceX(iy, iz);
                            if (maxAmpl < ampl)
                            {
                                maxAmpl = ampl;
                                by = iy;
                                bz = iz;
                            }
                        }
                    }
                }
                else // строб
                {
                    // Truncation cuts the area to the Y and Z gates.
                    if (Parameters.IsTruncate)
                    {
                        if (nlefty < Parameters.YGateBegin)
                        {
                            nlefty = Parameters.YGateBegin;
                        }
                        if (nrighty > Parameters.YGateEnd)
                        {
                            nrighty = Parameters.YGateEnd;
                        }
                        if (ntopz < Parameters.ZGateBegin)
                        {
                            ntopz = Parameters.ZGateBegin;
                        }
                        if (nbotz > Parameters.ZGateEnd)
                        {
                            nbotz = Parameters.ZGateEnd;
                        }
                    }
                    for (int iy = nlefty; iy <= nrighty; iy++)
                    {
                        for (int iz = ntopz; iz <= nbotz; iz++)
                        {
                            ushort ampl = ComputeAmplitudeOnGateX(iy, iz);
                            if (maxAmpl < ampl)
                            {
                                maxAmpl = ampl;
                                by = iy;
                                bz = iz;
                            }
                        }
                    }
                }
                // This point's X is a Y index, and DscanAscanPosition_sample passes it to
                // GetDscanAscan as the plane to read.
                Parameters.DscanFoundPosition_sample = new Point(by, bz);
            }
            else if (Parameters.IsSlice) // срез
            {
                maxAmpl = ComputeAmplitudeOnSliceX(posY, posZ);
            }
            else // строб
            {
                if (Parameters.IsTruncate)
                {
                    // Outside the Y or Z gate, the truncated point reading is 0.
                    if (posY < Parameters.YGateBegin || posY > Parameters.YGateEnd || posZ < Parameters.ZGateBegin || posZ > Parameters.ZGateEnd)
                    {
                        maxAmpl = 0;
                    }
                    else
                    {
                        maxAmpl = ComputeAmplitudeOnGateX(posY, posZ);
                    }
                }
                else
                {
                    maxAmpl = ComputeAmplitudeOnGateX(posY, posZ);
                }
            }

            float res = (float)(20 * Math.Log10(Math.Abs((int)maxAmpl) + 1));
            return res;
        }

        /// <summary>
        /// Gives a joint reading for all three views: X and Z come from the B-scan cursor and Y
        /// from the D-scan cursor's X. All three found positions are cleared first. IsSlice is not
        /// read here, and voxels are read directly with no gate projection.
        /// </summary>
        public float GetBCDAmplitude()
        {
            Parameters.BscanFoundPosition_sample = null;
            Parameters.CscanFoundPosition_sample = null;
            Parameters.DscanFoundPosition_sample = null;
            if (_data == null)
            {
                return 0;
            }
            ushort maxAmpl = 0;
            int posX = FixXSamplePosition(Parameters.BscanPosition_sample.X);
            int posY = FixYSamplePosition(Parameters.DscanPosition_sample.X);
            int posZ = FixZSamplePosition(Parameters.BscanPosition_sample.Y);
            // Area mode searches a box whose X and Z extent is the B-scan area and whose Y extent
            // is the D-scan area's left-to-right span. For example, B-scan X 8..12 and Z 3..5 with
            // D-scan Y 20..21 visit 5 * 3 * 2 = 30 voxels.
            if (Parameters.IsArea) // ищем максимум в области
            {
                int nbscanleftx = FixXSamplePosition(Parameters.BscanAreaLeft_sample);
                int nbscanrightx = FixXSamplePosition(Parameters.BscanAreaRight_sample);
                int ndscanlefty = FixYSamplePosition(Parameters.DscanAreaLeft_sample);
                int ndscanrighty = FixYSamplePosition(Parameters.DscanAreaRight_sample);
                int nbscantopz = FixZSamplePosition(Parameters.BscanAreaTop_sample);
                int nbscanbotz = FixZSamplePosition(Parameters.BscanAreaBottom_sample);
                // максимыльные амплитуды и их координаты
                int bx = posX, by = posY, bz = posZ;
                // Truncation clips all three sides of the box to their gates. An empty side leaves
                // the result at 0 with the found positions at the cursor.
                if (Parameters.IsTruncate)
                {
                    if (nbscanleftx < Parameters.XGateBegin)
                    {
                        nbscanleftx = Parameters.XGateBegin;
                    }
                    if (nbscanrightx > Parameters.XGateEnd)
                    {
                        nbscanrightx = Parameters.XGateEnd;
                    }
                    if (ndscanlefty < Parameters.YGateBegin)
                    {
                        ndscanlefty = Parameters.YGateBegin;
                    }
                    if (ndscanrighty > Parameters.YGateEnd)
                    {
                        ndscanrighty = Parameters.YGateEnd;
                    }
                    if (nbscantopz < Parameters.ZGateBegin)
                    {
                        nbscantopz = Parameters.ZGateBegin;
                    }
                    if (nbscanbotz > Parameters.ZGateEnd)
                    {
                        nbscanbotz = Parameters.ZGateEnd;
                    }
                }
                for (int ix = nbscanleftx; ix <= nbscanrightx; ix++)
                {
                    for (int iy = ndscanlefty; iy <= ndscanrighty; iy++)
                    {
                        for (int iz = nbscantopz; iz <= nbscanbotz; iz++)
                        {
                            // The strict < keeps the first maximum in X, then Y, then Z order.
                            ushort ampl = _data[iy][iz * _dataWidth + ix];
                            if (maxAmpl < ampl)
                            {
                                maxAmpl = ampl;
                                bx = ix;
                                by = iy;
                                bz = iz;
                            }
                        }
                    }
                }
                // The winning voxel (bx, by, bz) is projected into each view's coordinates, so the
                // markers in all three views point at the same sample.
                Parameters.BscanFoundPosition_sample = new Point(bx, bz);
                Parameters.CscanFoundPosition_sample = new Point(bx, by);
                Parameters.DscanFoundPosition_sample = new Point(by, bz);
            }
            else // строб
            {
                // With no area, the reading is the single voxel at the cursor. With truncation it
                // is 0 unless the cursor lies inside all three gates.
                if (Parameters.IsTruncate)
                {
                    if (posX < Parameters.XGateBegin || posX > Parameters.XGateEnd || posY < Parameters.YGateBegin || posY > Parameters.YGateEnd || posZ < Parameters.ZGateBegin || posZ > Parameters.ZGateEnd)
                    {
                        maxAmpl = 0;
                    }
                    else
                    {
                        maxAmpl = _data[posY][posZ * _dataWidth + posX];
                    }
                }
                else
                {
                    maxAmpl = _data[posY][posZ * _dataWidth + posX];
                }
            }

            // Uses the same +1 decibel conversion as the other getters.
            float res = (float)(20 * Math.Log10(Math.Abs((int)maxAmpl) + 1));
            return res;
        }
    }
}
