// Fills the pixels between the SAFT samples of quality 4 (columns 0, 4, ..., rows 1, 5, ...),
// one invocation per sample. Twin of Interpolation4Math in MiraNeoMatrixCpuLibrary.

layout(std430, binding = 0) buffer Data { float data[]; };

void main()
{
    int k = int(gl_GlobalInvocationID.x) * 4;
    int j = 1 + int(gl_GlobalInvocationID.y) * 4;
    int image = int(gl_GlobalInvocationID.z);

    if (k >= IMAGE_WIDTH || j >= IMAGE_HEIGHT)
    {
        return;
    }

    int pos = image * IMAGE_SIZE + j * IMAGE_WIDTH;
    int pos2 = image * IMAGE_SIZE + (j + 4) * IMAGE_WIDTH;
    int pos_1 = image * IMAGE_SIZE + (j + 1) * IMAGE_WIDTH;
    int pos_2 = image * IMAGE_SIZE + (j + 2) * IMAGE_WIDTH;
    int pos_3 = image * IMAGE_SIZE + (j + 3) * IMAGE_WIDTH;
    int k2 = k + 4;
    int k_1 = k + 1;
    int k_2 = k + 2;
    int k_3 = k + 3;

    if (j < IMAGE_HEIGHT - 4)
    {
        if (k < IMAGE_WIDTH - 4)
        {
            float v_pos_k = data[pos + k];
            float v_pos_k2 = data[pos + k2];
            float v_pos2_k = data[pos2 + k];
            float v_pos2_k2 = data[pos2 + k2];

            float dy_xx = (v_pos2_k - v_pos_k) / 4.0;
            float dy_x2 = (v_pos2_k2 - v_pos2_k) / 4.0;
            float dx_xx = (v_pos_k2 - v_pos_k) / 4.0;
            float dx_y2 = (v_pos2_k2 - v_pos_k2) / 4.0;

            data[pos_1 + k] = v_pos_k + dy_xx;
            data[pos_2 + k] = v_pos_k + dy_xx * 2.0;
            data[pos_3 + k] = v_pos_k + dy_xx * 3.0;
            data[pos + k_1] = v_pos_k + dx_xx;
            data[pos + k_2] = v_pos_k + dx_xx * 2.0;
            data[pos + k_3] = v_pos_k + dx_xx * 3.0;
            data[pos_1 + k_1] = v_pos_k + dy_x2 + dy_xx * 2.0;
            data[pos_2 + k_1] = v_pos_k + dy_x2 + dy_xx * 2.0;
            data[pos_3 + k_1] = v_pos_k + dy_x2 + dy_xx * 3.0;
            data[pos_1 + k_2] = v_pos_k + dx_xx * 2.0 + dx_y2;
            data[pos_2 + k_2] = v_pos_k + dy_x2 * 2.0 + dy_xx * 2.0;
            data[pos_3 + k_2] = v_pos_k + dy_x2 * 2.0 + dy_xx * 3.0;
            data[pos_1 + k_3] = v_pos_k + dx_xx * 3.0 + dx_y2;
            data[pos_2 + k_3] = v_pos_k + dx_xx * 3.0 + dx_y2 * 2.0;
            data[pos_3 + k_3] = v_pos_k + dy_x2 * 3.0 + dy_xx * 3.0;
        }
        else
        {
            float v_pos_k = data[pos + k];
            float dy_xx = (data[pos2 + k] - v_pos_k) / 4.0;

            data[pos_1 + k] = v_pos_k + dy_xx;
            data[pos_2 + k] = v_pos_k + dy_xx * 2.0;
            data[pos_3 + k] = v_pos_k + dy_xx * 3.0;

            if (k <= IMAGE_WIDTH - 2)
            {
                data[pos + k_1] = v_pos_k;
                data[pos_1 + k_1] = v_pos_k + dy_xx;
                data[pos_2 + k_1] = v_pos_k + dy_xx * 2.0;
                data[pos_3 + k_1] = v_pos_k + dy_xx * 3.0;

                if (k <= IMAGE_WIDTH - 3)
                {
                    data[pos + k_2] = v_pos_k;
                    data[pos_1 + k_2] = v_pos_k + dy_xx;
                    data[pos_2 + k_2] = v_pos_k + dy_xx * 2.0;
                    data[pos_3 + k_2] = v_pos_k + dy_xx * 3.0;

                    if (k <= IMAGE_WIDTH - 4)
                    {
                        data[pos + k_3] = v_pos_k;
                        data[pos_1 + k_3] = v_pos_k + dy_xx;
                        data[pos_2 + k_3] = v_pos_k + dy_xx * 2.0;
                        data[pos_3 + k_3] = v_pos_k + dy_xx * 3.0;
                    }
                }
            }
        }
    }
    else
    {
        if (k < IMAGE_WIDTH - 4)
        {
            float v_pos_k = data[pos + k];
            float dx_xx = (data[pos + k2] - v_pos_k) / 4.0;

            data[pos + k_1] = v_pos_k + dx_xx;
            data[pos + k_2] = v_pos_k + dx_xx * 2.0;
            data[pos + k_3] = v_pos_k + dx_xx * 3.0;

            if (j <= IMAGE_HEIGHT - 2)
            {
                data[pos_1 + k] = v_pos_k;
                data[pos_1 + k_1] = v_pos_k + dx_xx;
                data[pos_1 + k_2] = v_pos_k + dx_xx * 2.0;
                data[pos_1 + k_3] = v_pos_k + dx_xx * 3.0;

                if (j <= IMAGE_HEIGHT - 3)
                {
                    data[pos_2 + k] = v_pos_k;
                    data[pos_2 + k_1] = v_pos_k + dx_xx;
                    data[pos_2 + k_2] = v_pos_k + dx_xx * 2.0;
                    data[pos_2 + k_3] = v_pos_k + dx_xx * 3.0;

                    if (j <= IMAGE_HEIGHT - 4)
                    {
                        data[pos_3 + k] = v_pos_k;
                        data[pos_3 + k_1] = v_pos_k + dx_xx;
                        data[pos_3 + k_2] = v_pos_k + dx_xx * 2.0;
                        data[pos_3 + k_3] = v_pos_k + dx_xx * 3.0;
                    }
                }
            }
        }
        else
        {
            float v_pos_k = data[pos + k];

            for (int y = 0; y < IMAGE_HEIGHT - j; y++)
            {
                for (int x = 0; x < IMAGE_WIDTH - k; x++)
                {
                    data[pos + y * IMAGE_WIDTH + k + x] = v_pos_k;
                }
            }
        }
    }
}
