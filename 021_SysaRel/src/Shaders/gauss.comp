// Convolution of each real vector with the complex Gauss pulse transfer function; writes
// interleaved complex samples (re, im). Twin of FiltrationMath (BasicMathFunctions.Convcs1D).

layout(std430, binding = 0) readonly buffer InputData { float inputData[]; };
layout(std430, binding = 1) readonly buffer Filter { float gptf[]; };
layout(std430, binding = 2) writeonly buffer OutputData { float outputData[]; };

void main()
{
    int sample_ = int(gl_GlobalInvocationID.x);
    uint vector = gl_GlobalInvocationID.y;
    uint offset = vector * VECTOR_LENGTH;

    float re = 0.0;
    float im = 0.0;
    for (int m = 0; m < FILTER_LENGTH; m++)
    {
        int j = FILTER_SHIFT + sample_ + m;
        if (j >= 0 && j < VECTOR_LENGTH)
        {
            float value = inputData[offset + j];
            re += value * gptf[2 * m];
            im += value * gptf[2 * m + 1];
        }
    }

    uint pos = offset + uint(sample_);
    outputData[2 * pos] = re;
    outputData[2 * pos + 1] = im;
}
