/*
 * Draws dashed grid lines into a B,G,R,A byte buffer whose rows are packed with no padding. Column
 * and row positions come in through the setters, which store copies. CreateGrid draws the vertical
 * lines first and the horizontal lines after them, and every dash pixel is opaque in the grid
 * color. Along each line, runs of DotStep drawn pixels alternate with runs of DotStep skipped
 * pixels.
 */
using System;

namespace BitmapRenderer
{
    public class GridCreator
    {
        protected int[] _vertGrid=new int[0];
        protected int[] _horizGrid = new int[0];
        protected int _dotStep = 8;
        protected byte _gridR = 128;
        protected byte _gridG = 128;
        protected byte _gridB = 128;

        public int[] VerticalGrid
        {
            set
            {
                // A null array clears that set of lines.
                if (value == null)
                {
                    _vertGrid = new int[0];
                    return;
                }
                _vertGrid = new int[value.Length];
                // BlockCopy counts bytes, hence length times sizeof(Int32). The copy keeps the
                // grid unchanged if the caller later edits its array.
                System.Buffer.BlockCopy(value, 0, _vertGrid, 0, value.Length*sizeof(Int32));
            }
        }
        public int[] HorizontalGrid
        {
            set
            {
                if (value == null)
                {
                    _horizGrid = new int[0];
                    return;
                }
                _horizGrid = new int[value.Length];
                System.Buffer.BlockCopy(value, 0, _horizGrid, 0, value.Length*sizeof(Int32));
            }
        }
        public int DotStep{get{return _dotStep;} set {_dotStep=value;}}
        public void SetGridColor(byte r, byte g, byte b) { _gridR = r; _gridG = g; _gridB = b; }

        public void CreateGrid(byte[] image, int imWidth, int imHeight)
        {
            for (int k = 0; k < _vertGrid.Length; k++)
            {
                int iPos = _vertGrid[k];
                // Columns at or beyond the image width are skipped.
                if (iPos < imWidth)
                {
                    for (int i = 0; i < imHeight; i++)
                    {
                        // With DotStep 8, rows 0-7 are drawn, rows 8-15 are skipped, rows 16-23
                        // are drawn, and so on. A DotStep of zero makes this modulus divide by
                        // zero and throw.
                        if (i % (2 * _dotStep) < _dotStep)
                        {
                            // Byte offset is row*width*4 + column*4; with width 100, column 10 and
                            // row 2 it is 800 + 40 = 840.
                            int pos = i * imWidth * 4 + iPos * 4;
                            image[pos + 3] = 255;
                            image[pos + 2] = _gridR;
                            image[pos + 1] = _gridG;
                            image[pos + 0] = _gridB;
                        }
                    }
                }
            }
            for (int k = 0; k < _horizGrid.Length; k++)
            {
                int iPos = _horizGrid[k];
                // Rows at or beyond the image height are skipped.
                if (iPos < imHeight)
                {
                    for (int i = 0; i < imWidth; i++)
                    {
                        // Here the dash pattern runs along x, starting at column 0.
                        if (i % (2 * _dotStep) < _dotStep)
                        {
                            int pos = iPos * imWidth * 4 + i * 4;
                            image[pos + 3] = 255;
                            image[pos + 2] = _gridR;
                            image[pos + 1] = _gridG;
                            image[pos + 0] = _gridB;
                        }
                    }
                }
            }

        }
    }
}
