// Divides every sample of a vector by its standard deviation; a flat vector stays unscaled.

layout(std430, binding = 0) readonly buffer StdData { float stdData[]; };
layout(std430, binding = 1) buffer Data { float data[]; };

void main()
{
    uint sample_ = gl_GlobalInvocationID.x;
    uint vector = gl_GlobalInvocationID.y;

    float std = stdData[vector];
    if (std != 0.0)
    {
        uint pos = vector * VECTOR_LENGTH + sample_;
        data[pos] = data[pos] / std;
    }
}
