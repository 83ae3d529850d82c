/*
 * Rasterises a series of 16-bit samples into a coverage grid as a chain of anti-aliased line
 * segments, one between each pair of consecutive samples in the visible window. Both public
 * overloads clamp the pan window to the input, map sample indices onto the grid's length axis and
 * sample values onto its value axis, and hand each segment to InterpolateLineWu. The signed
 * overload centres zero in the middle of each run, and the unsigned one places zero at the run's
 * last cell. The grid holds lenOut runs of valOut cells and is written by assignment, so a later
 * segment overwrites cells it shares with an earlier one.
 */
using System;

namespace InterpolationAlgorithms
{
    public static class Interpolation1D
    {
        public static void Interpolate(Int16[] dataIn, int lenIn, int valIn, int offsetP, int lengthP, int offsetV, int lengthV, ushort[] dataOut, int lenOut, int valOut, float gain)
        {
            // A pan window that runs past the end of the input is shortened to stop at the last
            // sample.
            if (offsetP + lengthP > lenIn)
                lengthP = lenIn - offsetP;
            // Example for valOut 200 and valIn 1000: medVal is 100 and scaleMed2Max is 0.099, so
            // +1000 maps to cell 1, 0 to cell 100 and −1000 to cell 199. Larger values land on
            // smaller cell numbers.
            int medVal = valOut / 2;
            float scaleMed2Max = (medVal - 1) / (float)valIn;
            // Spreads the pan window evenly over the length axis, with its first sample at 0 and
            // its last at lenOut - 1. For lenOut 101 and lengthP 11, each sample step is 10 cells.
            float scaleLen2Len = (float)((lenOut - 1.0) / (lengthP - 1.0));
            // offsetVis and lengthVis are the first and last sample indices, relative to offsetP,
            // whose segments are drawn. Positions still come from the pan window, so the visible
            // window clips without rescaling. Example: offsetP 0, lengthP 100, offsetV 20 and
            // lengthV 30 give 20 and 49, drawing segments 20→21 through 48→49.
            int offsetVis = (offsetV > offsetP) ? offsetV - offsetP : 0;
            int lengthVis = (offsetV + lengthV < offsetP + lengthP) ? offsetV + lengthV - offsetP - 1 : lengthP - 1;
            // Gain is applied before clamping, so a scaled sample beyond ±valIn is drawn at the
            // edge of the value range.
            float valPrev = dataIn[offsetP + offsetVis] * gain;
            if (valPrev > valIn)
                valPrev = valIn;
            if (valPrev < -valIn)
                valPrev = -valIn;
            valPrev = medVal - valPrev * scaleMed2Max;
            for (int i = offsetVis; i < lengthVis; i++)
            {
                float val1 = i * scaleLen2Len;
                float val2 = (i + 1) * scaleLen2Len;
                float valNext = dataIn[offsetP + i + 1] * gain;
                if (valNext > valIn)
                    valNext = valIn;
                if (valNext < -valIn)
                    valNext = -valIn;
                valNext = medVal - valNext * scaleMed2Max;
                InterpolateLineWu(dataOut, lenOut, valOut, val1, valPrev, val2, valNext);
                // The end point becomes the next segment's start, so each sample is read and
                // mapped only once.
                valPrev = valNext;
            }
        }

        public static void Interpolate(UInt16[] dataIn, int lenIn, int valIn, int offsetP, int lengthP, int offsetV, int lengthV, UInt16[] dataOut, int lenOut, int valOut, float gain)
        {
            if (offsetP + lengthP > lenIn)
                lengthP = lenIn - offsetP;
            // Example for valOut 200 and valIn 1000: 1000 maps to cell 0, 500 to cell 100, and 0
            // to 200, which the clamp below pulls back to the last cell, 199.
            float scaleMax = valOut / (float)valIn;
            float scaleLen2Len = (float)((lenOut - 1.0) / (lengthP - 1.0));
            int offsetVis = (offsetV > offsetP) ? offsetV - offsetP : 0;
            int lengthVis = (offsetV + lengthV < offsetP + lengthP) ? offsetV + lengthV - offsetP - 1 : lengthP - 1;
            float valPrev = dataIn[offsetP + offsetVis] * gain;
            if (valPrev > valIn)
                valPrev = valIn;
            valPrev = valOut - valPrev * scaleMax;
            if (valPrev > valOut - 1)
                valPrev = valOut - 1;
            for (int i = offsetVis; i < lengthVis; i++)
            {
                float val1 = i * scaleLen2Len;
                float val2 = (i + 1) * scaleLen2Len;
                float valNext = dataIn[offsetP + i + 1] * gain;
                if (valNext > valIn)
                    valNext = valIn;
                valNext = valOut - valNext * scaleMax;
                if (valNext > valOut - 1)
                    valNext = valOut - 1;
                InterpolateLineWu(dataOut, lenOut, valOut, val1, valPrev, val2, valNext);
                valPrev = valNext;
            }
        }

        /// <summary>
        /// Draws one segment in the manner of Xiaolin Wu's line algorithm. Each column along the
        /// major axis gets two adjacent cells whose values split 255 by the fractional part of y,
        /// so a fraction of 0.25 writes 191 and 63. The endpoints are drawn at rounded x, and the
        /// loop fills the columns strictly between them.
        /// </summary>
        private static void InterpolateLineWu(ushort[] data, int sizeX, int sizeY, float x1, float y1, float x2, float y2)
        {
            // Steep segments are walked with x and y swapped so that y changes by at most one cell
            // per column. The steep branches below swap the index roles back when writing.
            bool steep = Math.Abs(y2 - y1) > Math.Abs(x2 - x1);
            if (steep)
            {
                float l = x1; x1 = y1; y1 = l;
                l = x2; x2 = y2; y2 = l;
            }
            // Ordering the endpoints lets every loop walk forward in x.
            if (x1 > x2)
            {
                float l = x1; x1 = x2; x2 = l;
                l = y1; y1 = y2; y2 = l;
            }
            float dx = x2 - x1, dy = y2 - y1;
            float gradient = dy / dx;

            // Start
            float x = (int)(x1 + 0.5);
            float y = y1 + gradient * (x - x1);
            int ix = (int)x;
            int iy = (int)y;
            float val = y - (int)y;
            // The start point is written only when its y is non-negative.
            if (y >= 0)
            {
                if (steep)
                {
                    // Indices follow the grid's runs of sizeY cells. In the steep case iy is the
                    // length-axis position and ix the value-axis position.
                    if (iy < sizeX && ix < sizeY) data[iy * sizeY + ix] = (UInt16)((1.0 - val) * 255.0);
                    if (iy + 1 < sizeX && ix < sizeY) data[(iy + 1) * sizeY + ix] = (UInt16)(val * 255);
                }
                else
                {
                    if (iy < sizeY && ix < sizeX) data[ix * sizeY + iy] = (UInt16)((1.0 - val) * 255.0);
                    if (iy + 1 < sizeY && ix < sizeX) data[ix * sizeY + iy + 1] = (UInt16)(val * 255);
                }
            }

            // Main loop
            float yi = y + gradient;
            int xStart = ix;

            // End
            x = (int)(x2 + 0.5);
            y = y2 + gradient * (x - x2);
            ix = (int)x;
            iy = (int)y;
            val = y - (int)y;
            if (steep)
            {
                if (iy < sizeX && ix < sizeY) data[iy * sizeY + ix] = (UInt16)((1.0 - val) * 255.0);
                if (iy + 1 < sizeX && ix < sizeY) data[(iy + 1) * sizeY + ix] = (UInt16)(val * 255);
            }
            else
            {
                if (iy < sizeY && ix < sizeX) data[ix * sizeY + iy] = (UInt16)((1.0 - val) * 255.0);
                if (iy + 1 < sizeY && ix < sizeX) data[ix * sizeY + iy + 1] = (UInt16)(val * 255);
            }

            // Main loop
            for (int corx = xStart + 1; corx <= ix - 1; corx++)
            {
                // val is the fraction of the running y, which starts one gradient step past the
                // start point and advances by gradient each column.
                val = yi - (int)yi;
                if (steep)
                {
                    data[(int)yi * sizeY + corx] = (UInt16)((1.0 - val) * 255.0);
                    if ((int)yi + 1 < sizeX) data[((int)yi + 1) * sizeY + corx] = (UInt16)(val * 255);
                }
                else
                {
                    data[corx * sizeY + (int)yi] = (UInt16)((1.0 - val) * 255.0);
                    if ((int)yi + 1 < sizeY) data[corx * sizeY + (int)yi + 1] = (UInt16)(val * 255);
                }
                yi += gradient;
            }
        }
    }
}
