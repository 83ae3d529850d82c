// Convolution of each real vector with the complex Gauss pulse transfer function; writes
// interleaved complex samples (re, im). Twin of FiltrationMath (BasicMathFunctions.Convcs1D):
// taps falling outside the vector are left out. The samples a work group needs are read once
// into shared memory.

layout(std430, binding = 0) readonly buffer InputData { float inputData[]; };
layout(std430, binding = 1) readonly buffer Filter { vec2 gptf[]; };
layout(std430, binding = 3) writeonly buffer OutputData { vec2 outputData[]; };

#define WINDOW_LENGTH (gl_WorkGroupSize.x + FILTER_LENGTH)

shared vec2 taps[FILTER_LENGTH];
shared float window[gl_WorkGroupSize.y][WINDOW_LENGTH];

void main()
{
    uint lx = gl_LocalInvocationID.x;
    uint ly = gl_LocalInvocationID.y;
    int offset = int(gl_GlobalInvocationID.y) * VECTOR_LENGTH;
    int windowStart = int(gl_WorkGroupID.x * gl_WorkGroupSize.x) + FILTER_SHIFT;

    for (uint m = gl_LocalInvocationIndex; m < FILTER_LENGTH; m += gl_WorkGroupSize.x * gl_WorkGroupSize.y)
    {
        taps[m] = gptf[m];
    }
    for (uint i = lx; i < WINDOW_LENGTH; i += gl_WorkGroupSize.x)
    {
        int j = windowStart + int(i);
        window[ly][i] = (j >= 0 && j < VECTOR_LENGTH) ? inputData[offset + j] : 0.0;
    }
    barrier();

    int sample_ = int(gl_GlobalInvocationID.x);
    int first = max(0, -(FILTER_SHIFT + sample_));
    int last = min(FILTER_LENGTH, VECTOR_LENGTH - (FILTER_SHIFT + sample_));

    vec2 sum = vec2(0.0);
    for (int m = first; m < last; m++)
    {
        sum += window[ly][lx + m] * taps[m];
    }

    outputData[offset + sample_] = sum;
}
