// Fills the pixels between the SAFT samples of quality 2 (columns 0, 2, ..., rows 1, 3, ...)
// bilinearly, one invocation per sample. Twin of Interpolation2Math in MiraNeoMatrixCpuLibrary.

layout(std430, binding = 0) buffer Data { float data[]; };

void main()
{
    int k = int(gl_GlobalInvocationID.x) * 2;
    int j = 1 + int(gl_GlobalInvocationID.y) * 2;
    int image = int(gl_GlobalInvocationID.z);

    if (k >= IMAGE_WIDTH || j >= IMAGE_HEIGHT)
    {
        return;
    }

    int pos = image * IMAGE_SIZE + j * IMAGE_WIDTH;
    int pos2 = image * IMAGE_SIZE + (j + 2) * IMAGE_WIDTH;
    int pos_1 = image * IMAGE_SIZE + (j + 1) * IMAGE_WIDTH;
    int k2 = k + 2;
    int k_1 = k + 1;

    if (j < IMAGE_HEIGHT - 2)
    {
        if (k < IMAGE_WIDTH - 2)
        {
            float v_pos_k = data[pos + k];
            float v_pos_k2 = data[pos + k2];
            float v_pos2_k = data[pos2 + k];
            float v_pos2_k2 = data[pos2 + k2];

            data[pos + k_1] = (v_pos_k + v_pos_k2) / 2.0;
            data[pos_1 + k] = (v_pos_k + v_pos2_k) / 2.0;
            data[pos_1 + k_1] = (v_pos_k + v_pos_k2 + v_pos2_k + v_pos2_k2) / 4.0;
        }
        else
        {
            float v_pos_k = data[pos + k];
            float v_pos2_k = data[pos2 + k];

            data[pos_1 + k] = (v_pos_k + v_pos2_k) / 2.0;

            if (k == IMAGE_WIDTH - 2)
            {
                data[pos + k_1] = v_pos_k;
                data[pos_1 + k_1] = (v_pos_k + v_pos2_k) / 2.0;
            }
        }
    }
    else
    {
        if (k < IMAGE_WIDTH - 2)
        {
            float v_pos_k = data[pos + k];
            float v_pos_k2 = data[pos + k2];

            data[pos + k_1] = (v_pos_k + v_pos_k2) / 2.0;

            if (j == IMAGE_HEIGHT - 2)
            {
                data[pos_1 + k] = v_pos_k;
                data[pos_1 + k_1] = (v_pos_k + v_pos_k2) / 2.0;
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
