// Sample standard deviation of samples START_INDEX .. START_INDEX + RANGE - 1 of each vector.
// Twin of NormalizationMath (BasicMathFunctions.GetSTD_BE) in MiraNeoMatrixCpuLibrary.

layout(std430, binding = 0) readonly buffer Data { float data[]; };
layout(std430, binding = 1) writeonly buffer StdData { float stdData[]; };

void main()
{
    uint vector = gl_GlobalInvocationID.x;
    uint offset = vector * VECTOR_LENGTH + START_INDEX;

    float mean = 0.0;
    for (int i = 0; i < RANGE; i++)
    {
        mean += data[offset + i];
    }
    mean /= float(RANGE);

    float std = 0.0;
    for (int i = 0; i < RANGE; i++)
    {
        float value = data[offset + i] - mean;
        std += value * value;
    }
    std /= float(RANGE > 1 ? RANGE - 1 : RANGE);

    stdData[vector] = sqrt(std);
}
