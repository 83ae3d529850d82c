/*
 * Fills in a coarse image grid in place. Given samples sit at every second (Interpolation2Math) or
 * fourth (Interpolation4Math) row from row 1, and at the same column spacing from column 0; the
 * samples between them are computed from neighbouring given ones. InterpolationNMath copies width,
 * height and count from the settings at construction, so an instance must be rebuilt when those
 * change. Data holds _iImageCount row-major images of height × width floats, back to back. Writes
 * land only on non-given positions, apart from the bottom-right corner rewriting a given sample
 * with its own value, so scan order does not affect the result. Row 0 is never touched.
 */
namespace MiraNeoMatrixCpuLibrary.Maths
{
    public abstract class InterpolationNMath
    {
        protected MiraNeoMatrixCpuConstants _pConstants;
        protected int _iImageWidth;
        protected int _iImageHeight;
        protected int _iImageCount;

        /// <summary>
        /// Works in place; data must hold at least _iImageCount × _iImageHeight × _iImageWidth
        /// floats.
        /// </summary>
        public abstract void Process(float[] data);

        public InterpolationNMath(MiraNeoMatrixCpuConstants constants, IMatrixCpuImageParameters settings)
        {
            _pConstants = constants;
            _iImageWidth = settings.ImageWidth;
            _iImageHeight = settings.ImageHeight;
            _iImageCount = settings.ImageCount;
        }
    }

    /// <summary>
    /// Given samples sit on odd rows and even columns; each one at (j,k) fills (j,k+1), (j+1,k) and
    /// (j+1,k+1).
    /// </summary>
    public class Interpolation2Math : InterpolationNMath
    {
        public Interpolation2Math(MiraNeoMatrixCpuConstants constants, IMatrixCpuImageParameters settings)
            : base(constants, settings)
        {
        }

        public override void Process(float[] data)
        {
            for (int i = 0; i < _iImageCount; i++)
            {
                for (int j = 1; j < _iImageHeight; j += 2)
                {
                    // These are the starts of row j, of the next given row j+2 and of row j+1
                    // within image i; pos2 is read only when j < height − 2.
                    int pos = i * _iImageHeight * _iImageWidth + j * _iImageWidth;
                    int pos2 = i * _iImageHeight * _iImageWidth + (j + 2) * _iImageWidth;
                    int pos_1 = i * _iImageHeight * _iImageWidth + (j + 1) * _iImageWidth;

                    for (int k = 0; k < _iImageWidth; k += 2)
                    {
                        int k2 = k + 2;
                        int k_1 = k + 1;

                        // Interior case, where both the next given row and the next given column
                        // exist. Example: with 10 at (j,k), 20 at (j,k+2), 30 at (j+2,k) and 40 at
                        // (j+2,k+2), this gives (j,k+1) = 15, (j+1,k) = 20 and (j+1,k+1) = 25.
                        if (j < _iImageHeight - 2)
                        {
                            if (k < _iImageWidth - 2)
                            {
                                float v_pos_k = data[pos + k];
                                float v_pos_k2 = data[pos + k2];
                                float v_pos2_k = data[pos2 + k];
                                float v_pos2_k2 = data[pos2 + k2];

                                data[pos + k_1] = (v_pos_k + v_pos_k2) / 2;
                                data[pos_1 + k] = (v_pos_k + v_pos2_k) / 2;
                                data[pos_1 + k_1] = (v_pos_k + v_pos_k2 + v_pos2_k + v_pos2_k2) / 4;
                            }
                            else
                            {
                                // Right edge: there is no given column at k+2, so only the
                                // vertical mean fills (j+1,k). When k = width − 2, the last column
                                // copies the anchor on row j and takes the vertical mean on row
                                // j+1. When k = width − 1 (odd width), column k+1 lies past the
                                // row end and is skipped.
                                float v_pos_k = data[pos + k];
                                float v_pos2_k = data[pos2 + k];

                                data[pos_1 + k] = (v_pos_k + v_pos2_k) / 2;

                                if (k == _iImageWidth - 2)
                                {
                                    data[pos + k_1] = v_pos_k;
                                    data[pos_1 + k_1] = (v_pos_k + v_pos2_k) / 2;
                                }
                            }
                        }
                        else
                        {
                            // Bottom band: there is no given row at j+2, so only the horizontal
                            // mean fills (j,k+1). When j = height − 2, the last row j+1 repeats
                            // row j's anchor and mean. When j = height − 1, there is no row below.
                            if (k < _iImageWidth - 2)
                            {
                                float v_pos_k = data[pos + k];
                                float v_pos_k2 = data[pos + k2];

                                data[pos + k_1] = (v_pos_k + v_pos_k2) / 2;

                                if (j == _iImageHeight - 2)
                                {
                                    data[pos_1 + k] = v_pos_k;
                                    data[pos_1 + k_1] = (v_pos_k + v_pos_k2) / 2;
                                }
                            }
                            else
                            {
                                // Bottom-right corner: the rectangle from (j,k) to the last row
                                // and column, anchor included, takes the anchor value.
                                float v_pos_k = data[pos + k];

                                for (int y = 0; y < (_iImageHeight - j); y++)
                                {
                                    for (int x = 0; x < (_iImageWidth - k); x++)
                                    {
                                        data[pos + y * _iImageWidth + k + x] = v_pos_k;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Given samples sit on rows 1, 5, 9, … and columns 0, 4, 8, …; each one at (j,k) fills the 4×4
    /// block of rows j..j+3 and columns k..k+3.
    /// </summary>
    public class Interpolation4Math : InterpolationNMath
    {
        public Interpolation4Math(MiraNeoMatrixCpuConstants constants, IMatrixCpuImageParameters settings)
            : base(constants, settings)
        {
        }

        public override void Process(float[] data)
        {
            for (int i = 0; i < _iImageCount; i++)
            {
                for (int j = 1; j < _iImageHeight; j += 4)
                {
                    // pos2 starts the next given row j+4, and pos_1 to pos_3 start rows j+1 to j+3
                    // of the block.
                    int pos = i * _iImageHeight * _iImageWidth + j * _iImageWidth;
                    int pos2 = i * _iImageHeight * _iImageWidth + (j + 4) * _iImageWidth;
                    int pos_1 = i * _iImageHeight * _iImageWidth + (j + 1) * _iImageWidth;
                    int pos_2 = i * _iImageHeight * _iImageWidth + (j + 2) * _iImageWidth;
                    int pos_3 = i * _iImageHeight * _iImageWidth + (j + 3) * _iImageWidth;

                    for (int k = 0; k < _iImageWidth; k += 4)
                    {
                        int k2 = k + 4;
                        int k_1 = k + 1;
                        int k_2 = k + 2;
                        int k_3 = k + 3;

                        // Interior case. dy_xx and dx_y2 are quarter steps down the left and right
                        // sides, and dx_xx and dy_x2 are quarter steps along the top and bottom.
                        // The left column and top row are linear ramps, and the inner nine points
                        // add multiples of these steps to the anchor as written per point.
                        // Example: with corners 0, 8, 16 and 24 (top-left, top-right, bottom-left,
                        // bottom-right), dy_xx = 4, dx_xx = 2, dy_x2 = 2 and dx_y2 = 4. The left
                        // column gets 4, 8, 12, the top row 2, 4, 6, and (j+3,k+3) gets 6 + 12 =
                        // 18.
                        if (j < _iImageHeight - 4)
                        {
                            if (k < _iImageWidth - 4)
                            {
                                float v_pos_k = data[pos + k];
                                float v_pos_k2 = data[pos + k2];
                                float v_pos2_k = data[pos2 + k];
                                float v_pos2_k2 = data[pos2 + k2];

                                float dy_xx = (v_pos2_k - v_pos_k) / 4;
                                float dy_x2 = (v_pos2_k2 - v_pos2_k) / 4;
                                float dx_xx = (v_pos_k2 - v_pos_k) / 4;
                                float dx_y2 = (v_pos2_k2 - v_pos_k2) / 4;

                                data[pos_1 + k] = v_pos_k + dy_xx;
                                data[pos_2 + k] = v_pos_k + dy_xx * 2;
                                data[pos_3 + k] = v_pos_k + dy_xx * 3;
                                data[pos + k_1] = v_pos_k + dx_xx;
                                data[pos + k_2] = v_pos_k + dx_xx * 2;
                                data[pos + k_3] = v_pos_k + dx_xx * 3;
                                data[pos_1 + k_1] = v_pos_k + dy_x2 + dy_xx * 2;
                                data[pos_2 + k_1] = v_pos_k + dy_x2 + dy_xx * 2;
                                data[pos_3 + k_1] = v_pos_k + dy_x2 + dy_xx * 3;
                                data[pos_1 + k_2] = v_pos_k + dx_xx * 2 + dx_y2;
                                data[pos_2 + k_2] = v_pos_k + dy_x2 * 2 + dy_xx * 2;
                                data[pos_3 + k_2] = v_pos_k + dy_x2 * 2 + dy_xx * 3;
                                data[pos_1 + k_3] = v_pos_k + dx_xx * 3 + dx_y2;
                                data[pos_2 + k_3] = v_pos_k + dx_xx * 3 + dx_y2 * 2;
                                data[pos_3 + k_3] = v_pos_k + dy_x2 * 3 + dy_xx * 3;
                            }
                            else
                            {
                                // Right edge: only the next given row exists, so the left column
                                // is a vertical ramp. Each of columns k+1 to k+3 that fits before
                                // the row end (k ≤ width − 2, − 3, − 4) repeats that ramp.
                                float v_pos_k = data[pos + k];
                                float dy_xx = (data[pos2 + k] - v_pos_k) / 4;

                                data[pos_1 + k] = v_pos_k + dy_xx;
                                data[pos_2 + k] = v_pos_k + dy_xx * 2;
                                data[pos_3 + k] = v_pos_k + dy_xx * 3;

                                if (k <= _iImageWidth - 2)
                                {
                                    data[pos + k_1] = v_pos_k;
                                    data[pos_1 + k_1] = v_pos_k + dy_xx;
                                    data[pos_2 + k_1] = v_pos_k + dy_xx * 2;
                                    data[pos_3 + k_1] = v_pos_k + dy_xx * 3;

                                    if (k <= _iImageWidth - 3)
                                    {
                                        data[pos + k_2] = v_pos_k;
                                        data[pos_1 + k_2] = v_pos_k + dy_xx;
                                        data[pos_2 + k_2] = v_pos_k + dy_xx * 2;
                                        data[pos_3 + k_2] = v_pos_k + dy_xx * 3;

                                        if (k <= _iImageWidth - 4)
                                        {
                                            data[pos + k_3] = v_pos_k;
                                            data[pos_1 + k_3] = v_pos_k + dy_xx;
                                            data[pos_2 + k_3] = v_pos_k + dy_xx * 2;
                                            data[pos_3 + k_3] = v_pos_k + dy_xx * 3;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Bottom band: only the next given column exists, so row j is always a
                            // horizontal ramp. Each of rows j+1 to j+3 that still lies inside the
                            // image repeats it.
                            if (k < _iImageWidth - 4)
                            {
                                float v_pos_k = data[pos + k];
                                float dx_xx = (data[pos + k2] - v_pos_k) / 4;

                                data[pos + k_1] = v_pos_k + dx_xx;
                                data[pos + k_2] = v_pos_k + dx_xx * 2;
                                data[pos + k_3] = v_pos_k + dx_xx * 3;

                                if (j <= _iImageHeight - 2)
                                {
                                    data[pos_1 + k] = v_pos_k;
                                    data[pos_1 + k_1] = v_pos_k + dx_xx;
                                    data[pos_1 + k_2] = v_pos_k + dx_xx * 2;
                                    data[pos_1 + k_3] = v_pos_k + dx_xx * 3;

                                    if (j <= _iImageHeight - 3)
                                    {
                                        data[pos_2 + k] = v_pos_k;
                                        data[pos_2 + k_1] = v_pos_k + dx_xx;
                                        data[pos_2 + k_2] = v_pos_k + dx_xx * 2;
                                        data[pos_2 + k_3] = v_pos_k + dx_xx * 3;

                                        if (j <= _iImageHeight - 4)
                                        {
                                            data[pos_3 + k] = v_pos_k;
                                            data[pos_3 + k_1] = v_pos_k + dx_xx;
                                            data[pos_3 + k_2] = v_pos_k + dx_xx * 2;
                                            data[pos_3 + k_3] = v_pos_k + dx_xx * 3;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Bottom-right corner: the remaining rectangle, anchor included,
                                // takes the anchor value.
                                float v_pos_k = data[pos + k];

                                for (int y = 0; y < (_iImageHeight - j); y++)
                                {
                                    for (int x = 0; x < (_iImageWidth - k); x++)
                                    {
                                        data[pos + y * _iImageWidth + k + x] = v_pos_k;
                                    }

                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
