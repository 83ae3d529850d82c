/*
 * Resamples a window of a 2-D ushort grid into an output grid of another size, optionally reading
 * the input transposed and writing the output mirrored in x, y or both. IndexCalculator subclasses
 * carry that choice: SIZEX and SIZEY are the input strides GETDATA uses, and INDEX maps an output
 * coordinate to a row-major output index with any mirroring applied. IndexCalculatorCreator picks
 * one of eight subclasses from three flags. Interpolation2D.Interpolate then chooses, per axis,
 * bilinear enlargement or maximum-keeping reduction, and goes through a temporary grid when one
 * axis grows while the other shrinks.
 */
using System;

namespace InterpolationAlgorithms
{
    /// <summary>
    /// Base for the layout variants. The dataSize fields describe the input buffer, and the
    /// resultSize fields describe the buffer that INDEX results point into.
    /// </summary>
    public abstract class IndexCalculator
    {
        protected int dataSizeX, dataSizeY;
        protected int resultSizeX, resultSizeY;

        public abstract int SIZEX();
        public abstract int SIZEY();
        public abstract int INDEX(int x, int y);

        public IndexCalculator(int dataSizeX, int dataSizeY, int resultSizeX, int resultSizeY)
        {
            this.dataSizeX = dataSizeX;
            this.dataSizeY = dataSizeY;
            this.resultSizeX = resultSizeX;
            this.resultSizeY = resultSizeY;
        }
    }

    /// <summary>
    /// Reads the input row by row with x contiguous (strides 1 and dataSizeX) and writes the output
    /// row-major without mirroring.
    /// </summary>
    public class IndexCalculatorNone : IndexCalculator
    {
        public IndexCalculatorNone(int dataSizeX, int dataSizeY,int resultSizeX, int resultSizeY) :base(dataSizeX,dataSizeY,resultSizeX,resultSizeY)
        {
        }

        public override int SIZEX()
        {
            return 1;
        }

        public override int SIZEY()
        {
            return this.dataSizeX;
        }

        public override int INDEX(int x, int y)
        {
            return y * this.resultSizeX + x;
        }
    }

    /// <summary>
    /// Same input strides as IndexCalculatorNone, but x is mirrored, so x = 0 lands at the end of
    /// its output row.
    /// </summary>
    public class IndexCalculatorFlipX : IndexCalculator
    {
        public IndexCalculatorFlipX(int dataSizeX, int dataSizeY, int resultSizeX, int resultSizeY)
            : base(dataSizeX, dataSizeY, resultSizeX, resultSizeY)
        {
        }

        public override int SIZEX()
        {
            return 1;
        }

        public override int SIZEY()
        {
            return this.dataSizeX;
        }

        public override int INDEX(int x, int y)
        {
            return y * this.resultSizeX + this.resultSizeX - x - 1;
        }
    }

    /// <summary>
    /// Same input strides as IndexCalculatorNone, but rows are mirrored, so y = 0 lands in the last
    /// output row.
    /// </summary>
    public class IndexCalculatorFlipY : IndexCalculator
    {
        public IndexCalculatorFlipY(int dataSizeX, int dataSizeY, int resultSizeX, int resultSizeY)
            : base(dataSizeX, dataSizeY, resultSizeX, resultSizeY)
        {
        }

        public override int SIZEX()
        {
            return 1;
        }

        public override int SIZEY()
        {
            return this.dataSizeX;
        }

        public override int INDEX(int x, int y)
        {
            return (this.resultSizeY - y - 1) * this.resultSizeX + x;
        }
    }

    public class IndexCalculatorFlipXFlipY : IndexCalculator
    {
        public IndexCalculatorFlipXFlipY(int dataSizeX, int dataSizeY, int resultSizeX, int resultSizeY)
            : base(dataSizeX, dataSizeY, resultSizeX, resultSizeY)
        {
        }

        public override int SIZEX()
        {
            return 1;
        }

        public override int SIZEY()
        {
            return this.dataSizeX;
        }

        /// <summary>
        /// (resultSizeY - y) * resultSizeX - x - 1 equals (resultSizeY - y - 1) * resultSizeX +
        /// (resultSizeX - x - 1), so both axes are mirrored.
        /// </summary>
        public override int INDEX(int x, int y)
        {
            return (this.resultSizeY - y) * this.resultSizeX - x - 1;
        }
    }

    /// <summary>
    /// Transposed reading: strides dataSizeY and 1 make y contiguous in the input. INDEX matches
    /// IndexCalculatorNone's.
    /// </summary>
    public class IndexCalculatorTrans : IndexCalculator
    {
        public IndexCalculatorTrans(int dataSizeX, int dataSizeY, int resultSizeX, int resultSizeY)
            : base(dataSizeX, dataSizeY, resultSizeX, resultSizeY)
        {
        }

        public override int SIZEX()
        {
            return this.dataSizeY;
        }

        public override int SIZEY()
        {
            return 1;
        }

        public override int INDEX(int x, int y)
        {
            return y * this.resultSizeX + x;
        }
    }

    /// <summary>
    /// Transposed input strides combined with IndexCalculatorFlipX's output mapping.
    /// </summary>
    public class IndexCalculatorTransFlipX : IndexCalculator
    {
        public IndexCalculatorTransFlipX(int dataSizeX, int dataSizeY, int resultSizeX, int resultSizeY)
            : base(dataSizeX, dataSizeY, resultSizeX, resultSizeY)
        {
        }

        public override int SIZEX()
        {
            return this.dataSizeY;
        }

        public override int SIZEY()
        {
            return 1;
        }

        public override int INDEX(int x, int y)
        {
            return y * this.resultSizeX + this.resultSizeX - x - 1;
        }
    }

    /// <summary>
    /// Transposed input strides combined with IndexCalculatorFlipY's output mapping.
    /// </summary>
    public class IndexCalculatorTransFlipY : IndexCalculator
    {
        public IndexCalculatorTransFlipY(int dataSizeX, int dataSizeY, int resultSizeX, int resultSizeY)
            : base(dataSizeX, dataSizeY, resultSizeX, resultSizeY)
        {
        }

        public override int SIZEX()
        {
            return this.dataSizeY;
        }

        public override int SIZEY()
        {
            return 1;
        }

        public override int INDEX(int x, int y)
        {
            return (this.resultSizeY - y - 1) * this.resultSizeX + x;
        }
    }

    /// <summary>
    /// Transposed input strides combined with mirroring of both output axes, using the same formula
    /// as IndexCalculatorFlipXFlipY.
    /// </summary>
    public class IndexCalculatorTransFlipXFlipY : IndexCalculator
    {
        public IndexCalculatorTransFlipXFlipY(int dataSizeX, int dataSizeY, int resultSizeX, int resultSizeY)
            : base(dataSizeX, dataSizeY, resultSizeX, resultSizeY)
        {
        }

        public override int SIZEX()
        {
            return this.dataSizeY;
        }

        public override int SIZEY()
        {
            return 1;
        }

        public override int INDEX(int x, int y)
        {
            return (this.resultSizeY - y) * this.resultSizeX - x - 1;
        }
    }

    public static class IndexCalculatorCreator
    {
        /// <summary>
        /// Covers all eight combinations of the three flags and passes the data and result sizes
        /// through unchanged.
        /// </summary>
        public static IndexCalculator CreateIndexCalculator(int dataSizeX, int dataSizeY, int resultSizeX, int resultSizeY, bool isTrans, bool isFlipX, bool isFlipY)
        {
            if (isTrans)
                if (isFlipX)
                    if (isFlipY)
                        return new IndexCalculatorTransFlipXFlipY(dataSizeX,dataSizeY,resultSizeX,resultSizeY);
                    else
                        return new IndexCalculatorTransFlipX(dataSizeX, dataSizeY, resultSizeX, resultSizeY);
                else
                    if (isFlipY)
                        return new IndexCalculatorTransFlipY(dataSizeX, dataSizeY, resultSizeX, resultSizeY);
                    else
                        return new IndexCalculatorTrans(dataSizeX, dataSizeY, resultSizeX, resultSizeY);
            else
                if (isFlipX)
                    if (isFlipY)
                        return new IndexCalculatorFlipXFlipY(dataSizeX, dataSizeY, resultSizeX, resultSizeY);
                    else
                        return new IndexCalculatorFlipX(dataSizeX, dataSizeY, resultSizeX, resultSizeY);
                else
                    if (isFlipY)
                        return new IndexCalculatorFlipY(dataSizeX, dataSizeY, resultSizeX, resultSizeY);
                    else
                        return new IndexCalculatorNone(dataSizeX, dataSizeY, resultSizeX, resultSizeY);
        }

    }

    public static class Interpolation2D
    {
        public static void Interpolate(ushort[] dataIn, int dataSizeX, int dataSizeY, int offX, int lenX, int offY, int lenY,
                                ushort[] dataOut, int resultSizeX, int resultSizeY, bool isTrans, bool isFlipX, bool isFlipY)
        {
            // The four conditions are separate if statements that overlap on equality. When a
            // result size equals its window length, more than one path runs and writes into
            // dataOut.
            if (resultSizeX >= lenX && resultSizeY >= lenY)
            {
                IndexCalculator indexCalculator = IndexCalculatorCreator.CreateIndexCalculator(dataSizeX, dataSizeY, resultSizeX, resultSizeY, isTrans, isFlipX, isFlipY);
                INTERPOLATESCALEUPXSCALEUPY(
                                            dataIn, dataSizeX, dataSizeY, offX, lenX, offY, lenY,
                                            dataOut, resultSizeX, resultSizeY, indexCalculator);
            }
            if (resultSizeX <= lenX && resultSizeY <= lenY)
            {
                IndexCalculator indexCalculator = IndexCalculatorCreator.CreateIndexCalculator(dataSizeX, dataSizeY, resultSizeX, resultSizeY, isTrans, isFlipX, isFlipY);
                INTERPOLATESCALEDOWNXSCALEDOWNY(
                                                dataIn, dataSizeX, dataSizeY, offX, lenX, offY, lenY,
                                                dataOut, resultSizeX, resultSizeY, indexCalculator);
            }
            // x grows while y shrinks. y is first reduced into a lenX × resultSizeY temporary,
            // with transposition and mirroring applied in that pass. x is then enlarged row-major
            // from the temporary into dataOut.
            if (resultSizeX >= lenX && resultSizeY <= lenY)
            {
                ushort[] dataTemp = new ushort[lenX * resultSizeY];
                IndexCalculator indexCalculatorDown = IndexCalculatorCreator.CreateIndexCalculator(dataSizeX, dataSizeY, lenX, resultSizeY, isTrans, isFlipX, isFlipY);
                INTERPOLATESCALEDOWNY(
                                    dataIn, dataSizeX, dataSizeY, offX, offY, lenY,
                                    dataTemp, lenX, resultSizeY, indexCalculatorDown);
                INTERPOLATESCALEUPX(
                                    dataTemp, lenX,
                                    dataOut, resultSizeX, resultSizeY);
            }
            // x shrinks while y grows. x is first reduced into a resultSizeX × lenY temporary with
            // the layout applied. y is then enlarged row-major into dataOut.
            if (resultSizeX <= lenX && resultSizeY >= lenY)
            {
                ushort[] dataTemp = new ushort[resultSizeX * lenY];
                IndexCalculator indexCalculatorDown = IndexCalculatorCreator.CreateIndexCalculator(dataSizeX, dataSizeY, resultSizeX, lenY, isTrans, isFlipX, isFlipY);
                INTERPOLATESCALEDOWNX(
                                    dataIn, dataSizeX, dataSizeY, offX, lenX, offY,
                                    dataTemp, resultSizeX, lenY, indexCalculatorDown);
                INTERPOLATESCALEUPY(
                                    dataTemp, lenY,
                                    dataOut, resultSizeX, resultSizeY);
            }
        }

        /// <summary>
        /// Bilinear enlargement: each output cell blends the four input cells around its position
        /// in the window. x1 is Ceiling minus one, so an exact integer position is reached with rx
        /// = 1 from the cell before, which keeps x1 + 1 inside the window. Example: lenX 3 and
        /// resultSizeX 5 give scale 0.5, and i = 2 gives valX 1.0, x1 0 and rx 1.0, so sample 1 is
        /// taken whole.
        /// </summary>
        private static void INTERPOLATESCALEUPXSCALEUPY(
            ushort[] dataIn, int dataSizeX, int dataSizeY, int offX, int lenX, int offY, int lenY,
            ushort[] dataOut, int resultSizeX, int resultSizeY, IndexCalculator indexCalculator)
        {
            float scaleX = (float)(lenX - 1) / (float)(resultSizeX - 1);
            float scaleY = (float)(lenY - 1) / (float)(resultSizeY - 1);
            for (int i = 0; i < resultSizeX; i++)
            {
                float valX = i * scaleX;
                int x1 = (i == 0) ? 0 : (int)System.Math.Ceiling(valX) - 1;
                float rx = valX - x1;
                for (int j = 0; j < resultSizeY; j++)
                {
                    float valY = j * scaleY;
                    int y1 = (j == 0) ? 0 : (int)System.Math.Ceiling(valY) - 1;
                    float ry = valY - y1;
                    // Neighbours beyond the data edge read as 0 through GETDATA.
                    float a1 = GETDATA(dataIn, dataSizeX, dataSizeY, offX, offY, x1, y1, indexCalculator.SIZEX(), indexCalculator.SIZEY());
                    float a2 = GETDATA(dataIn, dataSizeX, dataSizeY, offX, offY, x1 + 1, y1, indexCalculator.SIZEX(), indexCalculator.SIZEY());
                    float a3 = GETDATA(dataIn, dataSizeX, dataSizeY, offX, offY, x1, y1 + 1, indexCalculator.SIZEX(), indexCalculator.SIZEY());
                    float a4 = GETDATA(dataIn, dataSizeX, dataSizeY, offX, offY, x1 + 1, y1 + 1, indexCalculator.SIZEX(), indexCalculator.SIZEY());
                    dataOut[indexCalculator.INDEX(i, j)] = (ushort)(a1 * (1 - rx) * (1 - ry) + a2 * rx * (1 - ry) + a3 * (1 - rx) * ry + a4 * rx * ry);
                }
            }
        }

        /// <summary>
        /// Reduction keeps the largest input value that maps to each output cell, so narrow peaks
        /// survive. It only ever raises a cell, so the result depends on what dataOut already
        /// holds. Example: lenX 5 to resultSizeX 3 gives scale 0.5, and inputs 0 to 4 land in cells
        /// 0, 0, 1, 1, 2.
        /// </summary>
        private static void INTERPOLATESCALEDOWNXSCALEDOWNY(
            ushort[] dataIn, int dataSizeX, int dataSizeY, int offX, int lenX, int offY, int lenY,
            ushort[] dataOut, int resultSizeX, int resultSizeY, IndexCalculator indexCalculator)
        {
            float scaleX = (float)(resultSizeX - 1) / (float)(lenX - 1);
            float scaleY = (float)(resultSizeY - 1) / (float)(lenY - 1);
            for (int i = 0; i < lenX; i++)
            {
                int valX = (int)(i * scaleX);
                for (int j = 0; j < lenY; j++)
                {
                    int valY = (int)(j * scaleY);
                    ushort val = GETDATA(dataIn, dataSizeX, dataSizeY, offX, offY, i, j, indexCalculator.SIZEX(), indexCalculator.SIZEY());
                    int idx = indexCalculator.INDEX(valX, valY);
                    if (dataOut[idx] < val)
                        dataOut[idx] = val;
                }
            }
        }

        /// <summary>
        /// Reduces along y only. Columns are read and written one to one for resultSizeX columns,
        /// which the caller sets to lenX.
        /// </summary>
        private static void INTERPOLATESCALEDOWNY(
            ushort[] dataIn, int dataSizeX, int dataSizeY, int offX, int offY, int lenY,
            ushort[] dataOut, int resultSizeX, int resultSizeY, IndexCalculator indexCalculator)
        {
            float scaleY = (float)(resultSizeY - 1) / (float)(lenY - 1);
            for (int j = 0; j < lenY; j++)
            {
                int valY = (int)(j * scaleY);
                for (int i = 0; i < resultSizeX; i++)
                {
                    ushort val = GETDATA(dataIn, dataSizeX, dataSizeY, offX, offY, i, j, indexCalculator.SIZEX(), indexCalculator.SIZEY());
                    int idx = indexCalculator.INDEX(i, valY);
                    if (dataOut[idx] < val)
                        dataOut[idx] = val;
                }
            }
        }

        /// <summary>
        /// Reduces along x only. Rows are read and written one to one for resultSizeY rows, which
        /// the caller sets to lenY.
        /// </summary>
        private static void INTERPOLATESCALEDOWNX(
            ushort[] dataIn, int dataSizeX, int dataSizeY, int offX, int lenX, int offY,
            ushort[] dataOut, int resultSizeX, int resultSizeY, IndexCalculator indexCalculator)
        {
            float scaleX = (float)(resultSizeX - 1) / (float)(lenX - 1);
            for (int i = 0; i < lenX; i++)
            {
                int valX = (int)(i * scaleX);
                for (int j = 0; j < resultSizeY; j++)
                {
                    ushort val = GETDATA(dataIn, dataSizeX, dataSizeY, offX, offY, i, j, indexCalculator.SIZEX(), indexCalculator.SIZEY());
                    int idx = indexCalculator.INDEX(valX, j);
                    if (dataOut[idx] < val)
                        dataOut[idx] = val;
                }
            }
        }

        /// <summary>
        /// Linear enlargement along x of a row-major temporary lenX wide, written row-major into
        /// dataOut with no further mirroring.
        /// </summary>
        private static void INTERPOLATESCALEUPX(
            ushort[] dataIn, int lenX,
            ushort[] dataOut, int resultSizeX, int resultSizeY)
        {
            float scaleX = (float)(lenX - 1) / (float)(resultSizeX - 1);
            for (int i = 0; i < resultSizeX; i++)
            {
                float valX = i * scaleX;
                int x1 = (i == 0) ? 0 : (int)System.Math.Ceiling(valX) - 1;
                // Pulls x1 back from the last column so that x1 + 1 stays inside the row of lenX
                // values.
                if (x1 == lenX - 1)
                    x1 = x1 - 1;
                float rx = valX - x1;
                for (int j = 0; j < resultSizeY; j++)
                {
                    dataOut[j * resultSizeX + i] = (ushort)((float)dataIn[j * lenX + x1] * (1 - rx) + dataIn[j * lenX + x1 + 1] * rx);
                }
            }
        }

        /// <summary>
        /// Linear enlargement along y of a row-major temporary resultSizeX wide and lenY tall,
        /// written row-major into dataOut.
        /// </summary>
        private static void INTERPOLATESCALEUPY(
            ushort[] dataIn, int lenY,
            ushort[] dataOut, int resultSizeX, int resultSizeY)
        {
            float scaleY = (float)(lenY - 1) / (float)(resultSizeY - 1);
            for (int j = 0; j < resultSizeY; j++)
            {
                float valY = j * scaleY;
                int y1 = (j == 0) ? 0 : (int)System.Math.Ceiling(valY) - 1;
                // Keeps y1 + 1 within the lenY rows of the temporary.
                if (y1 >= lenY - 1)
                    y1 = lenY - 2;
                float ry = valY - y1;
                for (int i = 0; i < resultSizeX; i++)
                {
                    dataOut[j * resultSizeX + i] = (ushort)((float)dataIn[y1 * resultSizeX + i] * (1 - ry) + (float)dataIn[(y1 + 1) * resultSizeX + i] * ry);
                }
            }
        }

        /// <summary>
        /// Reads the cell at window coordinate (X, Y) using the strides supplied by the
        /// IndexCalculator. Positions at or beyond dataSizeX or dataSizeY return 0 without reading.
        /// </summary>
        private static ushort GETDATA(ushort[] dataIn, int dataSizeX, int dataSizeY, int offX, int offY, int X, int Y, int SIZEX, int SIZEY)
        {
            if (offX + X >= dataSizeX || offY + Y >= dataSizeY)
                return 0;
            return dataIn[(offX + X) * SIZEX + (offY + Y) * SIZEY];
        }
    }
}
